/*
 * Converts pressure values between units using per-unit factors relative to pascals, or the sensor
 * range for percent.
 */
namespace Oblador.BusSens
{
	public static class UnitConverter
	{
		/// <summary>
		/// Indexed by PressureUnit value; each entry is units per pascal, with NaN for percent.
		/// </summary>
		private static double[] k = { 1, 1e-3, 1e-6, 1e-5, 1.450377e-4, 1.019716e-5, 0.00750064, double.NaN };

		public static double Convert(PressureUnit from, PressureUnit to, double value, PressureRange range)
		{
			if (from == PressureUnit.percent)
			{
				if (to == PressureUnit.percent)
				{
					return value;
				}
				else
				{
					throw new System.Exception("Диапазон датчика в %, не должно такого быть.");
				}
			}
			if (to == PressureUnit.percent)
			{
				value = Convert(from, range.Unit, value, range);
				// 5 bar in a range with Down 0 and Span 10 bar gives 50.
				return (value - range.Down) / range.Span * 100;
			}
			// Divides into pascals, then scales: 2 kPa to Pa is 2 / 1e-3 * 1 = 2000.
			return value / k[(byte)from] * k[(byte)to];
		}

		public static double GetConvertK(PressureUnit from, PressureUnit to)
		{
			// Returns the multiplier Convert applies between two non-percent units.
			return k[(byte)to] / k[(byte)from];
		}
	}
}
