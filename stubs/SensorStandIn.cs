// Plain stand-in for the pressure and temperature sensor (a device, not rebuilt): it keeps its
// registers in memory and answers as a Modbus master would on a line with the sensor on it.
using System;
using Modbus.Device;

namespace Oblador.BusSens.Stubs
{
    public class SensorStandIn : IModbusMaster
    {
        /// <summary>Сетевой адрес датчика</summary>
        private const byte SlaveId = 1;

        /// <summary>Регистры хранения 0..256</summary>
        public ushort[] Holding = new ushort[257];

        /// <summary>Входные регистры 0..8</summary>
        public ushort[] Input = new ushort[9];

        /// <summary>Давление без смещения нуля</summary>
        public float Pressure { get; set; }

        public float Temperature { get; set; }

        public ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return Take(slaveAddress, Holding, startAddress, numberOfPoints);
        }

        public ushort[] ReadInputRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            // The measured pressure is reported with the zero shift of registers 14-15 added.
            SetFloat(3, Pressure + GetFloat(14));
            SetFloat(5, Temperature);
            return Take(slaveAddress, Input, startAddress, numberOfPoints);
        }

        public void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data)
        {
            Take(slaveAddress, Holding, startAddress, (ushort)data.Length);
            Array.Copy(data, 0, Holding, startAddress, data.Length);
        }

        private ushort[] Take(byte slaveAddress, ushort[] registers, ushort startAddress, ushort numberOfPoints)
        {
            // A sensor with another address is silent, so the master times out.
            if (slaveAddress != SlaveId)
            {
                throw new TimeoutException("Нет ответа от устройства " + slaveAddress);
            }
            ushort[] res = new ushort[numberOfPoints];
            Array.Copy(registers, startAddress, res, 0, numberOfPoints);
            return res;
        }

        private float GetFloat(int address)
        {
            return BitConverter.ToSingle(BitConverter.GetBytes((uint)(Holding[address] << 16 | Holding[address + 1])), 0);
        }

        private void SetFloat(int address, float value)
        {
            uint bits = BitConverter.ToUInt32(BitConverter.GetBytes(value), 0);
            Input[address] = (ushort)(bits >> 16);
            Input[address + 1] = (ushort)bits;
        }
    }
}
