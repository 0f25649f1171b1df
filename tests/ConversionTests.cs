/*
 * Checks the library's conversions without a device: BCD numbers, pressure units, ADC and channel
 * setup registers, the serial line register and its SerialPort settings, localized names, and XML
 * round trips of a FullModBusSensor. Several tests use the static Lang state, so the language one
 * test selects carries into the next.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Xml.Serialization;
using Oblador.BusSens;
using Xunit;

namespace Tests
{
    public class ConversionTests
    {
        [Fact]
        public void BcdNumbersRoundTrip()
        {
            // Each BCD form is checked in both directions, including zero and a negative fraction.
            Assert.Equal(new byte[] { 0x09, 0x00, 0x50, 0x01 }, BcdConverter.ToByteArrayBcd(15));
            Assert.Equal(15, BcdConverter.FromBcd(new byte[] { 0x09, 0x00, 0x50, 0x01 }));
            Assert.Equal(0x84050007u, BcdConverter.ToBcd(-0.405));
            Assert.Equal(-0.405, BcdConverter.FromBcd(0x84050007u), 12);
            Assert.Equal(8u, BcdConverter.ToBcd(0));
            Assert.Equal(0, BcdConverter.FromBcd(8u));
        }

        [Fact]
        public void PressureUnitsConvert()
        {
            PressureRange range = new PressureRange(100, 300, PressureUnit.kPa);
            // 1.5 bar is 150 kPa, and 25 percent matches 150 kPa lying a quarter of the way from
            // 100 to 300 kPa.
            Assert.Equal(150, UnitConverter.Convert(PressureUnit.bar, PressureUnit.kPa, 1.5, range), 9);
            Assert.Equal(25, UnitConverter.Convert(PressureUnit.bar, PressureUnit.percent, 1.5, range), 9);
            Assert.Equal(100, UnitConverter.GetConvertK(PressureUnit.bar, PressureUnit.kPa), 9);
            // Assert.Throws needs the exact type, so converting from percent must throw a plain
            // Exception.
            Assert.Throws<Exception>(() => UnitConverter.Convert(PressureUnit.percent, PressureUnit.kPa, 1, range));

            ModbusSensor sensor = new ModbusSensor();
            sensor.OutputUnit = PressureUnit.percent;
            sensor.Range.Unit = PressureUnit.mmHg;
            Assert.Equal(0x67, sensor.Units);
        }

        [Fact]
        public void AdcSetup()
        {
            Assert.Equal(0x26, new Adc(AdcMode.Bipolar, 3, AdcFilter.Hz60).Register);
            Adc adc = new Adc { Register = 0x17 };
            // Setting Register must rebuild the same mode, gain and filter that the constructor
            // takes, compared by Equals. GetGain then reports 8 for it.
            Assert.Equal(new Adc(AdcMode.Unipolar, 3, AdcFilter.Hz50), adc);
            Assert.Equal(8, adc.GetGain());
            Assert.Equal(6, FullModBusSensor.DetectGain(1000, 100000));
            // A zero or tiny first argument is expected to give the largest gain code rather than
            // fail.
            Assert.Equal(FullModBusSensor.MaxAdcGainCode, FullModBusSensor.DetectGain(1, 1000000));
            Assert.Equal(FullModBusSensor.MaxAdcGainCode, FullModBusSensor.DetectGain(0, 1000000));

            ModbusSensor sensor = new ModbusSensor { PChSetup = 0xFFFF, TChSetup = 0 };
            sensor.PFilter = 1;
            sensor.TFilter = 2;
            // PFilter = 1 on 0xFFFF clears only bit 0x20 of PChSetup. Filter values 3 and -1 are
            // rejected with ApplicationException.
            Assert.Equal(0xFFDF, sensor.PChSetup);
            Assert.Equal(2, sensor.TFilter);
            Assert.Throws<ApplicationException>(() => sensor.PFilter = 3);
            Assert.Throws<ApplicationException>(() => sensor.TFilter = -1);
        }

        [Fact]
        public void SerialLineSettings()
        {
            SensorModbusPortConf conf = new SensorModbusPortConf { BaudRate = 9600, Mode = ModbusMode.ASCII, Parity = ModbusParity.None, SlaveId = 7 };
            // The low byte holds SlaveId, as 0x0D05 for SlaveId 5 shows further down.
            Assert.Equal(0x0D07, conf.Register);
            Assert.Equal(conf, new SensorModbusPortConf(conf.Register));
            Assert.Throws<ArgumentException>(() => conf.BaudRate = 1000);
            Assert.Throws<ArgumentOutOfRangeException>(() => new SensorModbusPortConf(7 << 10));

            SerialPort port = new SerialPort();
            conf.ConfigureSerialPort(port);
            // ASCII without parity is expected to give 7 data bits and two stop bits; RTU with
            // even parity gives 8 data bits and one stop bit.
            Assert.Equal(new object[] { 9600, Parity.None, 7, StopBits.Two }, new object[] { port.BaudRate, port.Parity, port.DataBits, port.StopBits });
            new SensorModbusPortConf { BaudRate = 19200, Mode = ModbusMode.RTU, Parity = ModbusParity.Even }.ConfigureSerialPort(port);
            Assert.Equal(new object[] { 19200, Parity.Even, 8, StopBits.One }, new object[] { port.BaudRate, port.Parity, port.DataBits, port.StopBits });

            // Setting SlaveId after ModbusPortConf must update the low byte of the port register.
            ModbusSensor sensor = new ModbusSensor { ModbusPortConf = conf, SlaveId = 5 };
            Assert.Equal(0x0D05, sensor.ModbusPortConf.Register);
            Assert.Equal(19200, SensorModbusPortConf.GetDefault().BaudRate);
        }

        [Fact]
        public void NamesInChosenLanguage()
        {
            // The assertions expect GetItems with a language index to switch Lang.errorMessage as
            // well: index 1 gives English, and index 0 gives Russian.
            Assert.Equal("kPa", TextItem<PressureUnit>.GetItems(1)[1].Name);
            Assert.Equal(new[] { "None", "Odd", "Even" }, TextItem<ModbusParity>.GetItems(1).Select(i => i.Name));
            Assert.Equal("Error!", Lang.errorMessage);
            Assert.Equal("кПа", TextItem<PressureUnit>.GetItems(0)[1].Name);
            Assert.Equal("kПа", TextItem<PressureUnit>.GetItems()[1].Name);
            Assert.Equal("Ошибка!", Lang.errorMessage);
            Assert.Equal("Четности (Even)", TextItem<ModbusParity>.GetItems()[TextItem<ModbusParity>.IndexOf(ModbusParity.Even)].ToString());
        }

        [Fact]
        public void SettingsSaveAsXml()
        {
            FullModBusSensor sensor = new FullModBusSensor(true);
            sensor.Range = new PressureRange(-1, 6, PressureUnit.bar);
            sensor.OutputUnit = PressureUnit.MPa;
            sensor.ZeroShift = 0.125f;
            sensor.SlaveId = 9;
            sensor.FirmVersion = (1 << 24) + 5;
            sensor.WMode = 3;
            XmlSerializer xml = new XmlSerializer(typeof(FullModBusSensor));
            StringWriter text = new StringWriter();
            xml.Serialize(text, sensor);

            // The round trip is checked on range, units, zero shift, address and WMode.
            FullModBusSensor read = (FullModBusSensor)xml.Deserialize(new StringReader(text.ToString()));
            Assert.Equal(sensor.Range, read.Range);
            Assert.Equal(PressureUnit.MPa, read.OutputUnit);
            Assert.Equal(0.125f, read.ZeroShift);
            Assert.Equal(9, read.SlaveId);
            Assert.Equal(3, read.WMode);
        }
    }
}
