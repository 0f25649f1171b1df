// Stand-in for the members of NModbus4's Modbus master that ModbusReader calls, written from
// those calls (NModbus4 is not served here). With the real package a host hands in its serial
// master instead, on a SerialPort set up by SensorModbusPortConf.ConfigureSerialPort.
namespace Modbus.Device
{
    /// <summary>Ведущее устройство Modbus</summary>
    public interface IModbusMaster
    {
        ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints);

        ushort[] ReadInputRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints);

        void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data);
    }
}
