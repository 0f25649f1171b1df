/*
 * Packs the ADC settings (a mode bit, a gain code and a filter) into one 16-bit register value and
 * unpacks it again, while XML keeps them as separate attributes.
 */
using System;
using System.Xml.Serialization;

namespace Oblador.BusSens
{
    
    /// <summary> 
    /// Регистр настройки АЦП: режим, код усиления и фильтр.
    /// </summary>
    [Serializable]
    public struct Adc: IRegister
    {
        [XmlAttribute("Mode")]
        public AdcMode Mode;

        [XmlAttribute("GainCode")]
        public byte GainCode;

        [XmlAttribute("Filter")]
        public AdcFilter Filter;

        public Adc(AdcMode mode, byte gainCode, AdcFilter filter)
        {
            Mode = mode;
            GainCode = gainCode;
            Filter = filter;
        }

        public int GetGain()
        {
            return (int) Math.Pow(2, GainCode);
        }

        [XmlIgnore]
        public ushort Register
        {
            // Bit 0 is Mode, bits 1–3 GainCode and bits 4–5 Filter, so GainCode 3 with the other
            // two at zero gives 6. The setter's masks ignore bits 6–15, and GetGain turns code 3
            // into 2^3 = 8.
            get { return (ushort)((int)Mode | (GainCode << 1) | (int)Filter << 4); }
            set
            {
                Mode = (AdcMode)(value & 0x1);
                GainCode = (byte)((value >> 1) & 0x7);
                Filter = (AdcFilter)(value >> 4 & 0x3);
            }
        }
    }
}
