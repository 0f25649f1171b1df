/*
 * Writes a FullModBusSensor's settings through a ModbusReader into the in-memory SensorStandIn and
 * reads them back into a second sensor object. It prints the range, serial number and ADC gain,
 * then the measurements. It then calls SetShift and prints the pressure read afterwards. The order
 * matters because ReadAttr only finds values that WriteAttr stored in the device's holding
 * registers.
 */
using System;
using Oblador.BusSens;
using Oblador.BusSens.Stubs;

namespace Example
{
    /// <summary>
    /// Хост библиотеки: датчик-заглушка из stubs/ вместо линии Modbus.
    /// </summary>
    class Program
    {
        static void Main()
        {
            SensorStandIn device = new SensorStandIn { Pressure = 2.5f, Temperature = 21.5f };
            ModbusReader reader = new ModbusReader(device);

            FullModBusSensor sensor = new FullModBusSensor(true);
            sensor.Range = new PressureRange(0, 100, PressureUnit.kPa);
            sensor.OutputUnit = PressureUnit.kPa;
            sensor.Serial = 12345;
            sensor.PreasureAdc = new Adc(AdcMode.Unipolar, 3, AdcFilter.Hz50);
            sensor.WriteAttr(reader);

            FullModBusSensor read = new FullModBusSensor(true);
            read.ReadAttr(reader);
            // The unit names come in the language selected by Lang.Language, and IndexOf maps the
            // read unit to its place in that list.
            TextItem<PressureUnit>[] units = TextItem<PressureUnit>.GetItems(Lang.Language);
            Console.WriteLine("Range: {0}..{1} {2}", read.Range.Down, read.Range.Up,
                units[TextItem<PressureUnit>.IndexOf(read.Range.Unit)]);
            Console.WriteLine("Serial: {0}, ADC gain: {1}", read.Serial, read.PreasureAdc.GetGain());

            read.ReadMeasurementsPT(reader);
            Console.WriteLine("Pressure: {0}, temperature: {1}", read.CurrentPreasure, read.CurrentTemperature);

            bool done = read.SetShift(reader, 2.0f, 5);
            Console.WriteLine("SetShift: {0}, ZeroShift: {1}", done, read.ZeroShift);
            read.ReadMeasurementsP(reader);
            Console.WriteLine("Pressure: {0}", read.CurrentPreasure);
        }
    }
}
