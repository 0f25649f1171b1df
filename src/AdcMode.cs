/*
 * Declares ADC mode and mains-filter choices, each member carrying a Description text for display
 * through TextItem.
 */
using System.ComponentModel;

namespace Oblador.BusSens
{
    public enum AdcMode
    {
        [Description("Униполярный")]
        Unipolar = 1,
        [Description("Биполярный")]
        Bipolar = 0
    }

	public enum AdcFilter
	{
		[Description("Нет")]
		None = 0,
		[Description("50 Гц")]
		Hz50 = 1,
		[Description("60 Гц")]
		Hz60 = 2
	}
}
