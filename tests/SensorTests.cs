/*
 * Runs sensor operations through ModbusReader against the in-memory SensorStandIn, and against a
 * master that keeps nothing. The Reader property builds a new ModbusReader on each use, so all
 * register state lives in the device. Parallel tests are switched off for the assembly because the
 * tests share the static Lang.Language and look for message boxes among the process's open forms.
 * ForgetfulMaster records where each write lands, which lets one test check that the password goes
 * first and that a lost value makes WriteAndCheck throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Modbus.Device;
using Oblador.BusSens;
using Oblador.BusSens.Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class SensorTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test starts with zeroed registers.
        /// </summary>
        private SensorStandIn device = new SensorStandIn();

        private ModbusReader Reader
        {
            get { return new ModbusReader(device); }
        }

        [Fact]
        public void SettingsWrittenAreReadBack()
        {
            FullModBusSensor sensor = new FullModBusSensor(true);
            sensor.Range = new PressureRange(-10, 250, PressureUnit.kPa);
            sensor.OutputUnit = PressureUnit.bar;
            sensor.RangeT = new TemperatureRange(-40, 85);
            sensor.PreasureAdc = new Adc(AdcMode.Bipolar, 5, AdcFilter.Hz60);
            sensor.TemperatureAdc = new Adc(AdcMode.Unipolar, 2, AdcFilter.Hz50);
            sensor.Serial = 70001;
            sensor.ZeroShift = -1.25f;
            // WriteAttr fills the device and ReadAttr reads it into a fresh object. Equality then
            // shows that each setting survives the register format.
            sensor.WriteAttr(Reader);

            FullModBusSensor read = new FullModBusSensor(true);
            read.ReadAttr(Reader);
            Assert.Equal(sensor.Range, read.Range);
            Assert.Equal(PressureUnit.bar, read.OutputUnit);
            Assert.Equal(sensor.RangeT, read.RangeT);
            Assert.Equal(sensor.PreasureAdc, read.PreasureAdc);
            Assert.Equal(sensor.TemperatureAdc, read.TemperatureAdc);
            Assert.Equal(70001u, read.Serial);
            Assert.Equal(-1.25f, read.ZeroShift);
        }

        [Fact]
        public void MeasurementsAreRead()
        {
            device.Pressure = 1.25f;
            device.Temperature = -3.5f;
            // Input registers 1 and 2 carry the raw ADC values. The device fills pressure and
            // temperature itself on each input read, with zero shift 0 here.
            device.Input[1] = 111;
            device.Input[2] = 222;
            ModbusSensor sensor = new ModbusSensor();
            sensor.ReadMeasurementsPT(Reader);
            Assert.Equal(1.25f, sensor.CurrentPreasure);
            Assert.Equal(-3.5f, sensor.CurrentTemperature);
            Assert.Equal(111, sensor.CurrentAdcPreasureLow);
            Assert.Equal(222, sensor.CurrentAdcTempLow);
        }

        [Fact]
        public void RangesAreReadFromBcdRegisters()
        {
            // 0 and 15 bar in BCD, output in kPa, then -40 and 25 °C.
            new ushort[] { 0, 8, 0x0150, 9, 0x31 }.CopyTo(device.Holding, 4);
            new ushort[] { 0x8400, 9, 0x0250, 9 }.CopyTo(device.Holding, 34);
            ModbusSensor sensor = new ModbusSensor();
            sensor.ReadRangePT(Reader);
            Assert.Equal(new PressureRange(0, 15, PressureUnit.bar), sensor.Range);
            Assert.Equal(PressureUnit.kPa, sensor.OutputUnit);
            Assert.Equal(new TemperatureRange(-40, 25), sensor.RangeT);
        }

        [Theory]
        [InlineData(0, 100, 2.0f, true)]
        [InlineData(100, 0, 2.0f, true)]
        [InlineData(0, 100, 120f, false)]
        [InlineData(100, 0, 120f, false)]
        [InlineData(0, 100, 10f, false)]
        [InlineData(100, 0, 10f, false)]
        public void ZeroCorrection(double down, double up, float reference, bool done)
        {
            ModbusSensor sensor = new ModbusSensor();
            sensor.Range = new PressureRange(down, up, PressureUnit.kPa);
            sensor.OutputUnit = PressureUnit.kPa;
            // The device gets the range and units before SetShift, and it reports 2.5 kPa before
            // any shift.
            Reader.Write(sensor, "RangeDown", "RangeUp", "Units");
            device.Pressure = 2.5f;
            // Language 1 makes the error box caption "Error!", which CloseMessage looks for.
            Lang.Language = 1;

            Assert.Equal(done, sensor.SetShift(Reader, reference, 5));
            sensor.ReadMeasurementsP(Reader);
            if (done)
            {
                Assert.Equal(reference, sensor.CurrentPreasure);
                // The call without a reference is expected to bring the reading back to the
                // unshifted 2.5.
                sensor.SetShift(Reader);
                sensor.ReadMeasurementsP(Reader);
            }
            else
            {
                // A rejected reference is expected to leave a message box open, and leaving it
                // open would block the test.
                Assert.True(CloseMessage("Error!"));
            }
            Assert.Equal(2.5f, sensor.CurrentPreasure);
        }

        [Fact]
        public void ArraysAndRegisterStructsByName()
        {
            FullModBusSensor sensor = new FullModBusSensor(true);
            sensor.Coefficients = new float[] { 1, -2.5f, 3e-4f, 0, 5, 6, 7, 8, 9.75f };
            sensor.ModbusPortConf = new SensorModbusPortConf { SlaveId = 1, BaudRate = 9600, Mode = ModbusMode.ASCII, Parity = ModbusParity.Odd };
            // WriteAndCheck reads back a float array and a one-register struct, so a mismatch in
            // either throws here.
            Reader.WriteAndCheck(sensor, "Coefficients", "ModbusPortConf");

            FullModBusSensor read = new FullModBusSensor();
            Reader.Read(read, "Coefficients", "ModbusPortConf");
            Assert.Equal(sensor.Coefficients, read.Coefficients);
            Assert.Equal(sensor.ModbusPortConf, read.ModbusPortConf);
            Assert.Throws<ArgumentException>(() => Reader.Read(read, "Nothing"));
            // PFilter exists but is expected to have no Register attribute.
            Assert.Throws<ArgumentException>(() => Reader.Write(read, "PFilter"));
        }

        [Fact]
        public void PasswordGoesFirstAndLostWriteThrows()
        {
            ForgetfulMaster master = new ForgetfulMaster();
            ModbusSensor sensor = new ModbusSensor();
            sensor.OutputUnit = PressureUnit.kPa;
            // Reads return zeros, so the check after writing Units fails. The write of Units still
            // happens, and the password goes before it.
            Assert.Throws<ApplicationException>(() => new ModbusReader(master).WriteAndCheck(sensor, "Units"));
            new ModbusReader(master).Write(sensor, "ZeroShift");
            // 252 is the password written before Units at 8. ZeroShift at 14 needs no password.
            Assert.Equal(new ushort[] { 252, 8, 14 }, master.Writes.ToArray());
            Assert.Equal(0x2131, master.Password);
        }

        /// <summary>A master whose sensor keeps nothing; it records where each write went.</summary>
        private class ForgetfulMaster : IModbusMaster
        {
            public List<ushort> Writes = new List<ushort>();

            public ushort Password;

            public ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
            {
                // Zeros for any read, so a write-and-check of a nonzero value always fails.
                return new ushort[numberOfPoints];
            }

            public ushort[] ReadInputRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
            {
                return new ushort[numberOfPoints];
            }

            public void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data)
            {
                Writes.Add(startAddress);
                if (startAddress == 252)
                {
                    Password = data[0];
                }
            }
        }

        /// <summary>Waits for the error message box with this caption and closes it.</summary>
        private static bool CloseMessage(string caption)
        {
            // Polls up to 100 times at 100 ms, about 10 seconds in all. Invoke runs Close on the
            // thread that owns the form's window.
            for (int i = 0; i < 100; i++)
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == caption);
                if (box != null)
                {
                    box.Invoke(new Action(box.Close));
                    return true;
                }
                Thread.Sleep(100);
            }
            return false;
        }
    }
}
