/*
 * Describes a Modbus pressure sensor whose ADC settings and calibration arrays are tagged with
 * register numbers and counts. Coefficients uses nine floats from register 16. CoefficientsT uses
 * three floats from register 38 and is only created in TMode. DetectGain picks an ADC gain code
 * from a raw reading. WriteAttr and ReadAttr both hand one shared list of property names to a
 * ModbusReader.
 */
using System;
using System.Xml.Serialization;

namespace Oblador.BusSens
{
    [Serializable]
    public class FullModBusSensor: ModbusSensor, IModusSlave
    {
        public bool TMode
        {
            get;
            set;
        }

        /// <summary>
        /// An empty call binds here rather than to the optional-parameter constructor, so the ADCs
        /// and coefficient arrays stay null and TMode stays false.
        /// </summary>
        public FullModBusSensor()
        {

        }

        /// <summary>
        /// NaN marks each coefficient as not yet set. Without TMode, CoefficientsT stays null.
        /// </summary>
        public FullModBusSensor(bool TMode = false)
        {
            Serial = 1;
            this.TMode = TMode;
            Coefficients = new float[9];
            for (int i = 0; i < Coefficients.Length; i++)
                Coefficients[i] = float.NaN;
            if (TMode)
            {
                CoefficientsT = new float[3];
                for (int i = 0; i < CoefficientsT.Length; i++)
                    CoefficientsT[i] = float.NaN;
            }
            PreasureAdc = new Adc(AdcMode.Unipolar, 0, AdcFilter.None);
            TemperatureAdc = new Adc(AdcMode.Unipolar, 0, AdcFilter.None);
        }

        [Register(9)]
        [XmlElementAttribute("PreasureAdc")]
        public Adc PreasureAdc
        {
            get;
            set;
        }

        [Register(10)]
        [XmlElementAttribute("TemperatureAdc")]
        public Adc TemperatureAdc
        {
            get;
            set;
        }

        [Register(16, count = 9)]
        public float[] Coefficients
        {
            get;
            set;
        }

        [Register(38, count = 3)]
        public float[] CoefficientsT
        {
            get;
            set;
        }

        [XmlAttribute("MaxAdcGainCode")]
        public const byte MaxAdcGainCode = 7;

        /// <summary>
        /// Largest power of two that fits in maxCode / adcCode, capped at MaxAdcGainCode. The
        /// division is integer before the log. Example: 100000 / 1000 = 100, log2 ≈ 6.64 → 6.
        /// A zero code leaves no limit, so it gets MaxAdcGainCode.
        /// </summary>
        public static byte DetectGain(uint adcCode, uint maxCode)
        {
            if (adcCode == 0)
                return MaxAdcGainCode;
            int i = (int)Math.Floor(Math.Log(maxCode / adcCode, 2));
            if (i > MaxAdcGainCode)
                i = MaxAdcGainCode;
            return (byte)i;
        }

        /// <summary>
        /// Writing and reading share this one list, so a property must be named here to be
        /// exchanged in either direction.
        /// </summary>
        private static string[] attrs = {"TemperatureAdc", "PreasureAdc", "Units", "RangeUp", "RangeDown", "RangeTUp", "RangeTDown", "Serial", "ZeroShift",
            "DFOrder", "RngCheck", "ZCnt", "FirmVersion", "FirmID", "WMode"};

        public void WriteAttr(ModbusReader reader)
        {
            reader.WriteAndCheck(this, attrs);
        }

        public void ReadAttr(ModbusReader reader)
        {
            reader.Read(this, attrs);
        }

    }
}
