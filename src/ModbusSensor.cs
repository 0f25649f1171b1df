/*
 * Maps sensor registers onto properties through Register attributes and hands property names to a
 * ModbusReader to read or write them, while XML attributes decide which values are saved. Several
 * properties are views onto shared state: the range registers and Units are encoded from the Range
 * and RangeT structs, the filter properties edit bits of the channel setup words, and SlaveId
 * lives inside ModbusPortConf. SetShift reads the range, the units and the current shift, and
 * checks the given pressure against the range. It then reads a measurement, computes a new zero
 * shift and writes it only after the shift passes its limit.
 */
using System;
using System.Xml.Serialization;
using System.Windows.Forms;

namespace Oblador.BusSens
{
    /// <summary>
    /// Соответствует регистрам датчика и их назначению.
    /// </summary>

    public class ModbusSensor : IModusSlave
    {
        /// <summary>
        /// The top byte is the major number and the lower bits hold the rest, so 01.00.03 is
        /// 0x01000003. WModeInt32 compares versionWMode with LiteFirmVersion, not with FirmVersion.
        /// </summary>
        public static int versionWMode = (1 << 24) + 3;      // 01.00.03
        public static int versionTMode = (1 << 24) + 0x10; // 01.00.10
        private uint firmVersion; // РАБОТА С ДАННОЙ ПЕРЕМЕННОЙ НУЖНО ПРОИЗВОДИТЬ ТОЛЬКО НЕПОСРЕДСТВЕННО ЧЕРЕЗ СВОЙСТВО FirmVersion

        public ModbusSensor()
        {
            SlaveId = 0;
            this.ModbusPortConf = SensorModbusPortConf.GetDefault();
            this.Start = 0xFF00;
            this.DefSetting = 0x2405;
        }

        /// <summary>
        /// The measurement properties are Input registers marked XmlIgnore, so they are read from
        /// the device but never saved.
        /// </summary>
        [Register(2, type = RegisterType.Input, password = false), XmlIgnore]
        public ushort CurrentAdcTempLow { get; set; }

        [Register(1, type = RegisterType.Input, password = false), XmlIgnore]
        public ushort CurrentAdcPreasureLow { get; set; }

        [Register(8, type = RegisterType.Input), XmlIgnore]
        public ushort CurrentAdcTempHi { get; set; }

        [Register(7, type = RegisterType.Input), XmlIgnore]
        public ushort CurrentAdcPreasureHi { get; set; }

        [Register(3, type = RegisterType.Input), XmlIgnore]
        public float CurrentPreasure { get; set; }

        [Register(5, type = RegisterType.Input), XmlIgnore]
        public float CurrentTemperature { get; set; }

        [Register(1), XmlAttribute("Serial")]
        public uint Serial { get; set; }

        [Register(248, password = true), XmlElement("DefSetting")]
        public ushort DefSetting { get; set; }

        [Register(249), XmlElement("ZCnt")]
        public ushort ZCnt { get; set; }

        [Register(250, password = false), XmlElement("WMode")]
        public ushort WMode { get; set; }

        [Register(252), XmlIgnore]
        public ushort Password { get { return 0x2131; } }

        public int WModeInt32
        {
            get
            {
                // Firmware older than 01.00.03 has no WMode register, and -1 is reported instead.
                if (LiteFirmVersion < versionWMode)
                {
                    return -1;
                }
                return this.WMode;
            }
            set
            {
                this.WMode = (ushort)value;
            }
        }

        [XmlIgnore]
        public String wModeText { get; set; }

        [Register(251), XmlIgnore]
        public ushort Start { get; set; }

        [Register(253), XmlElement("FirmVersion")]
        public uint FirmVersion
        {
            get
            {
                return firmVersion;
            }
            set
            {
                firmVersion = value;
            }
        }

        /// <summary>
        /// Masking with 0xff000fff drops bits 12–23, so 0x01123010 becomes 0x01000010 before any
        /// version comparison.
        /// </summary>
        public uint LiteFirmVersion //делим версию на лите и серьезную (первый байт - серьезная, осталось - лите)
        {
            get { return firmVersion & 0xff000fff; }
        }

        [Register(255), XmlIgnore]
        public uint FirmID { get; set; }

        /// <summary>
        /// Range and RangeT are fields, not properties, so assigning Range.Down changes the stored
        /// struct. If they were properties, these assignments would not compile because they would
        /// target a copy.
        /// </summary>
        [Register(4),XmlIgnore]
        public uint RangeDown
        {
            get { return BcdConverter.ToBcd(Range.Down); }
            set { Range.Down = BcdConverter.FromBcd(value); }
        }

        [Register(34), XmlIgnore]
        public uint RangeTDown
        {
            get { return BcdConverter.ToBcd(RangeT.Down); }
            set { RangeT.Down = BcdConverter.FromBcd(value); }
        }

        [Register(6), XmlIgnore]
        public uint RangeUp
        {
            get { return BcdConverter.ToBcd(Range.Up); }
            set { Range.Up = BcdConverter.FromBcd(value); }
        }
        [Register(36), XmlIgnore]
        public uint RangeTUp
        {
            get { return BcdConverter.ToBcd(RangeT.Up); }
            set { RangeT.Up = BcdConverter.FromBcd(value); }
        }
        [Register(8)]
        public ushort Units
        {
            // The low nibble is OutputUnit and the high nibble is Range.Unit, so units 2 and 3
            // give 0x32. The setter casts to byte first, so bits 8–15 of the register are ignored.
            get { return (ushort)((byte)OutputUnit | ((byte)Range.Unit) << 4); }
            set { OutputUnit = (PressureUnit)((byte)value & 0x0f); Range.Unit = (PressureUnit)(((byte)value >> 4) & 0x0f); }
        }

        [Register(9)]
        public ushort PChSetup { get; set; }

        [Register(10)]
        public ushort TChSetup { get; set; }

        [XmlAttribute("OutputUnit")]
        public PressureUnit OutputUnit { get; set; }

        [XmlElement("Range")]
        public PressureRange Range = new PressureRange(0, 1, PressureUnit.Pa);

        [XmlElement("RangeT"), Register(34, type = RegisterType.Holding, password = true)]
        public TemperatureRange RangeT = new TemperatureRange(20, 70);

        public int PFilter
        {
            // Bits 4–5 of PChSetup select the pressure filter. The getter can report 3 if the
            // device sets both bits, although the setter accepts only 0–2.
            get { return (PChSetup & 0b0000000000110000) >> 4; }
            set
            {
                if (value < 0 || value > 2)
                {
                    throw new ApplicationException("Нет такого фильтра");
                }
                // 65487 is 0xFFCF, which clears bits 4 and 5 before the new code is ORed in. With
                // PChSetup 0x0035 and value 2, the result is 0x0025.
                PChSetup &= 65487;
                switch (value)
                {
                    case 0:
                        PChSetup |= 0b0000000000000000;//0000000000000000  = 0
                        break;
                    case 1:
                        PChSetup |= 0b0000000000010000;//0000000000010000  = 16
                        break;
                    case 2:
                        PChSetup |= 0b0000000000100000;//0000000000100000 = 32
                        break;
                }

            }
        }

        public int TFilter
        {
            // Uses the same layout and the same checks as PFilter, applied to bits 4–5 of
            // TChSetup.
            get { return (TChSetup & 0b0000000000110000) >> 4; }
            set
            {
                if (value < 0 || value > 2)
                {
                    throw new ApplicationException("Нет такого фильтра");
                }
                TChSetup &= 65487;
                switch (value)
                {
                    case 0:
                        TChSetup |= 0b0000000000000000;//0000000000000000  = 0
                        break;
                    case 1:
                        TChSetup |= 0b0000000000010000;//0000000000010000  = 16
                        break;
                    case 2:
                        TChSetup |= 0b0000000000100000;//0000000000100000 = 32
                        break;
                }

            }
        }

        [Register(14, password = false), XmlAttribute("ZeroShift")]
        public float ZeroShift { get; set; }

        [Register(11, password = false)]
        public ushort DFOrder { get; set; }

        [Register(12, password = false)]
        public ushort RngCheck { get; set; }

        [Register(3, password = false)]
        public SensorModbusPortConf ModbusPortConf { get; set; }

        public void ReadMeasurementsP(ModbusReader master)
        {
            // Properties are named by string here, so renaming one of them needs the same change
            // in these lists.
            master.Read(this, "CurrentAdcPreasureLow", "CurrentAdcTempLow", "CurrentPreasure");
        }

        public void ReadMeasurementsPT(ModbusReader master)
        {
            master.Read(this, "CurrentAdcPreasureLow", "CurrentAdcTempLow", "CurrentPreasure", "CurrentTemperature");
        }

        public void ReadRange(ModbusReader master)
        {
            master.Read(this, "RangeDown", "RangeUp", "Units");
        }

        public void ReadRangeT(ModbusReader master)
        {
            master.Read(this, "RangeTDown", "RangeTUp");
        }

        public void ReadRangePT(ModbusReader master)
        {
            master.Read(this, "RangeDown", "RangeUp", "Units", "RangeTDown", "RangeTUp");
        }

        [XmlIgnore]
        public byte SlaveId
        {
            get
            {
                return ModbusPortConf.SlaveId;
            }
            set
            {
                // ModbusPortConf is a struct property, so its SlaveId cannot be assigned in place.
                // A new value is built with the other three settings copied, and BaudRateIndex
                // passes its range check again.
                ModbusPortConf = new SensorModbusPortConf
                {
                    BaudRateIndex = ModbusPortConf.BaudRateIndex,
                    Mode = ModbusPortConf.Mode,
                    Parity = ModbusPortConf.Parity,
                    SlaveId = value
                };
            }
        }

        //ноль
        public void SetShift(ModbusReader master) //выставление нуля в 0
        {
            // Overwrites the zero shift held by the device with 0.
            ZeroShift = 0;
            master.Write(this, "ZeroShift");
        }

        /// <summary>
        /// Returns false and shows an error box when the pressure or the resulting shift is out of
        /// bounds. ZeroRange is a percentage of the span.
        /// </summary>
        public bool SetShift(ModbusReader master, float pressure, double ZeroRange) //выставление нуля
        {                                                         //Получаем RangeDown, RangeUp, Units, ZeroShift
            master.Read(this, "RangeDown", "RangeUp", "Units", "ZeroShift");
            if (Range.Span < 0)
            {
                if ((pressure > Range.Down - (Range.Span * 0.1))|| (pressure < Range.Up + (Range.Span * 0.1)))
                {
                    new System.Threading.Thread(delegate()
                    {
                        MessageBox.Show(Lang.outsideBorders, Lang.errorMessage, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }).Start();
                    return false;
                }
                ReadMeasurementsP(master);
                double reading = UnitConverter.Convert(OutputUnit, Range.Unit, CurrentPreasure, Range);
                double zeroSpanFraction = ZeroRange / 100;
                ZeroShift = pressure - (float)(reading - ZeroShift);
                if (ZeroShift > -Range.Span*zeroSpanFraction || ZeroShift < Range.Span*zeroSpanFraction)
                {
                    new System.Threading.Thread(delegate()
                    {
                        MessageBox.Show(Lang.outsideThreshold, Lang.errorMessage, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }).Start();
                    return false;
                }
            }
            else
            {
                // For a rising range, the reference pressure may lie up to 10% of the span outside
                // it, so Down 0 and Up 10 accept −1 to 11.
                if ((pressure < Range.Down - (Range.Span * 0.1)) || (pressure > Range.Up + (Range.Span * 0.1)))
                {
                    // The message box runs on its own thread, so the method returns false at once
                    // without waiting for the user to close it.
                    new System.Threading.Thread(delegate()
                    {
                        MessageBox.Show(Lang.outsideBorders, Lang.errorMessage, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }).Start();
                    return false;
                }
                // This takes a fresh pressure reading, while ZeroShift in this object still holds
                // the value read at the start.
                ReadMeasurementsP(master);
                double reading = UnitConverter.Convert(OutputUnit, Range.Unit, CurrentPreasure, Range);
                // A ZeroRange of 5 gives 0.05, so with a span of 10 the new shift must stay within
                // ±0.5.
                double zeroSpanFraction = ZeroRange / 100;
                // The shift is measured in range units, because reading is converted from
                // OutputUnit to Range.Unit.
                ZeroShift = pressure - (float)(reading - ZeroShift);
                // The new shift is the old shift plus pressure minus reading, so pressure 0,
                // reading 0.3 and old shift 0.1 give −0.2. When this check fails, the object keeps
                // the rejected shift although it is not written.
                if (ZeroShift < -Range.Span*zeroSpanFraction || ZeroShift > Range.Span*zeroSpanFraction)
                {
                    new System.Threading.Thread(delegate()
                    {
                        MessageBox.Show(Lang.outsideThreshold, Lang.errorMessage, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }).Start();
                    return false;
                }
            }
            // This line is reached only when neither the border check nor the threshold check
            // returned false.
            master.WriteAndCheck(this, "ZeroShift");
            return true;
        }
    }
}
