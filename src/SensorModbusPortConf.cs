/*
 * Holds a sensor's serial settings (slave id, Modbus mode, parity, and a baud rate kept as an
 * index into SupportedBaudRate) and packs them into one 16-bit register. ConfigureSerialPort
 * applies them to a SerialPort. In XML the rate is written as BaudRate in baud, and that
 * property's setter turns it back into the index.
 */
using System;
using System.IO.Ports;
using System.Xml.Serialization;

namespace Oblador.BusSens
{
    [XmlType("ModbusMspSensorMode")]
    public struct SensorModbusPortConf : IRegister
    {
        [XmlAttribute("Mode")]
        public ModbusMode Mode;

        [XmlAttribute("Parity")]
        public ModbusParity Parity;

        /// <summary>
        /// This field always holds 0–6: it is set to 5 by the defaults and by the constructor, and
        /// both setters reject indexes outside SupportedBaudRate.
        /// </summary>
        private byte baudRateIndex;

        [XmlAttribute("Id")]
        public byte SlaveId;

        /// <summary>
        /// Defaults are index 5 (19200 baud), RTU, even parity and slave 1.
        /// </summary>
        public static SensorModbusPortConf GetDefault()
        {
            return new SensorModbusPortConf
            {
                baudRateIndex = 5,
                Mode = ModbusMode.RTU,
                Parity = ModbusParity.Even,
                SlaveId = 1
            };
        }

        public SensorModbusPortConf(ushort register)
        {
            // A struct constructor must assign every field before it can use the Register
            // property, so the defaults are set first and then overwritten.
            baudRateIndex = 5;
            Mode = ModbusMode.RTU;
            Parity = ModbusParity.Even;
            SlaveId = 1;

            Register = register;
        }

        public static int[] SupportedBaudRate
        {
            // A new array is built on each call, so changing a returned array does not affect the
            // list. Indexes 0–6 map to 1200 through 28800.
            get { return new[] { 1200, 2400, 4800, 9600, 14400, 19200, 28800 }; }
        }

        public void ConfigureSerialPort(SerialPort port)
        {
            port.Parity = GetSerialPortParity();
            port.BaudRate = BaudRate;
            // RTU uses 8 data bits and any other mode uses 7. No parity gets two stop bits, while
            // odd or even parity gets one.
            port.DataBits = Mode == ModbusMode.RTU ? 8 : 7;
            port.StopBits = Parity == ModbusParity.None ? StopBits.Two : StopBits.One;
        }

        public System.IO.Ports.Parity GetSerialPortParity()
        {
            switch (Parity)
            {
                case ModbusParity.Odd:
                    return System.IO.Ports.Parity.Odd;
                case ModbusParity.Even:
                    return System.IO.Ports.Parity.Even;
                case ModbusParity.None:
                    return System.IO.Ports.Parity.None;
                default:
                    // Only the three listed parity values are mapped, and any other value throws.
                    throw new Exception("Недопустимое значение четности");
            }
        }

        /// <summary>
        /// Хранит индекс baudrate'а, доз читывать из датчика реальное значение.
        /// </summary>
        [XmlIgnore]
        public byte BaudRateIndex
        {
            get { return baudRateIndex; }
            set
            {
                if (value >= SupportedBaudRate.Length)
                {
                    throw new ArgumentOutOfRangeException("BaudRateIndex",
                        "Слишком большое значение BaudRateIndex");
                }
                baudRateIndex = value;
            }
        }

        [XmlAttribute("BaudRate")]
        public int BaudRate
        {
            get { return SupportedBaudRate[BaudRateIndex]; }
            set
            {
                //получить индекс в массиве поддерживаемых значений
                // для заданного
                int index = IndexOf(SupportedBaudRate, i => i == value);
                if (index >= 0)
                {
                    baudRateIndex = (byte)index;
                }
                else
                {
                    throw new ArgumentException("Неподдерживаемое значение скорости");
                }
            }
        }

        static int IndexOf<T>(T[] array, Func<T, bool> predicate)
        {
            for (int i = 0; i < array.Length; i++)
            {
                if (predicate(array[i]))
                {
                    return i;
                }
            }
            return -1;
        }
        
        [XmlIgnore]
        public ushort Register
        {
            // Bits 0–7 hold SlaveId, bits 8–9 Mode, bits 10–12 BaudRateIndex and bits 14–15
            // Parity. Index 5 alone contributes 5 << 10 = 0x1400.
            get { return (ushort)(SlaveId | ((ushort)Mode << 8) | (BaudRateIndex << 10) | ((ushort)Parity << 14)); }
            set
            {
                SlaveId = (byte)(value & 0xFF);
                Mode = (ModbusMode)((value >> 8) & 3);
                // Three bits allow the value 7, which BaudRateIndex rejects. SlaveId and Mode have
                // already changed by the time that exception is thrown.
                BaudRateIndex = (byte)((value >> 10) & 7);
                Parity = (ModbusParity)((value >> 14) & 3);
            }
        }

        public override bool Equals(object obj)
        {
            // Two settings count as equal when their packed registers match.
            return Register == ((SensorModbusPortConf)obj).Register;
        }
    }
}
