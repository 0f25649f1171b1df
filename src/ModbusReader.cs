/*
 * Maps named properties of an IModusSlave to Modbus registers by reflection. GetProperty finds a
 * property and its RegisterAttribute, Size counts the 16-bit registers the property's type spans,
 * and ToRegisters and FromRegisters convert values in both directions. Read takes input or holding
 * registers according to reg.type, while writes always go to holding registers. A
 * password-protected register gets the Password property written first, and WriteAndCheck reads
 * the words back. Names are handled in the given order, so an exception on one name leaves the
 * earlier ones already read or written.
 */
using System;
using System.Reflection;
using Modbus.Device;

namespace Oblador.BusSens
{
    /// <summary>
    /// Читает и пишет свойства ведомого устройства по их атрибутам Register.
    /// </summary>
    public class ModbusReader
    {
        /// <summary>
        /// The only state; every request goes through this master to the slave's SlaveId.
        /// </summary>
        private IModbusMaster master;

        public ModbusReader(IModbusMaster master)
        {
            this.master = master;
        }

        public void Read(IModusSlave slave, params string[] names)
        {
            foreach (string name in names)
            {
                RegisterAttribute reg;
                PropertyInfo p = GetProperty(slave, name, out reg);
                // For example, a float property spans 2 registers, so 2 words are requested
                // starting at reg.address.
                ushort size = Size(p.PropertyType, reg);
                ushort[] data = reg.type == RegisterType.Input
                    ? master.ReadInputRegisters(slave.SlaveId, reg.address, size)
                    : master.ReadHoldingRegisters(slave.SlaveId, reg.address, size);
                p.SetValue(slave, FromRegisters(p.PropertyType, data, reg), null);
            }
        }

        public void Write(IModusSlave slave, params string[] names)
        {
            foreach (string name in names)
            {
                Write(slave, name, false);
            }
        }

        public void WriteAndCheck(IModusSlave slave, params string[] names)
        {
            foreach (string name in names)
            {
                Write(slave, name, true);
            }
        }

        /// <summary>
        /// With check set, the same holding registers are read back after the write and compared
        /// word by word.
        /// </summary>
        private void Write(IModusSlave slave, string name, bool check)
        {
            RegisterAttribute reg;
            PropertyInfo p = GetProperty(slave, name, out reg);
            // A protected register takes the slave's password first.
            if (reg.password && name != "Password")
            {
                // The password write is never checked. Excluding the Password property itself
                // keeps this call from recursing without end.
                Write(slave, "Password", false);
            }
            ushort[] data = ToRegisters(p.PropertyType, p.GetValue(slave, null), reg);
            master.WriteMultipleRegisters(slave.SlaveId, reg.address, data);
            if (!check)
            {
                return;
            }
            // The first word that differs throws, naming the property; nothing is written back or
            // undone.
            ushort[] back = master.ReadHoldingRegisters(slave.SlaveId, reg.address, (ushort)data.Length);
            for (int i = 0; i < data.Length; i++)
            {
                if (back[i] != data[i])
                {
                    throw new ApplicationException("Датчик не сохранил значение " + name);
                }
            }
        }

        /// <summary>
        /// Looks up a public property by its exact name. A missing property and a property without
        /// RegisterAttribute both give ArgumentException for the "names" parameter.
        /// </summary>
        private static PropertyInfo GetProperty(IModusSlave slave, string name, out RegisterAttribute reg)
        {
            PropertyInfo p = slave.GetType().GetProperty(name);
            reg = p == null ? null : (RegisterAttribute)Attribute.GetCustomAttribute(p, typeof(RegisterAttribute));
            if (reg == null)
            {
                throw new ArgumentException("Нет свойства с регистром: " + name, "names");
            }
            return p;
        }

        /// <summary>
        /// ushort and IRegister take one register; uint and float two, high word first; an array
        /// takes count elements.
        /// </summary>
        private static ushort Size(Type type, RegisterAttribute reg)
        {
            if (type.IsArray)
            {
                // An array of floats with count 9 spans 9 × 2 = 18 registers.
                return (ushort)(reg.count * Size(type.GetElementType(), reg));
            }
            return (ushort)(type == typeof(uint) || type == typeof(float) ? 2 : 1);
        }

        private static ushort[] ToRegisters(Type type, object value, RegisterAttribute reg)
        {
            if (type.IsArray)
            {
                Type e = type.GetElementType();
                ushort[] res = new ushort[Size(type, reg)];
                for (int i = 0; i < reg.count; i++)
                {
                    // Only the first reg.count elements are packed, each at offset i times the
                    // element size.
                    ToRegisters(e, ((Array)value).GetValue(i), reg).CopyTo(res, i * Size(e, reg));
                }
                return res;
            }
            if (type == typeof(ushort))
            {
                return new[] { (ushort)value };
            }
            if (typeof(IRegister).IsAssignableFrom(type))
            {
                return new[] { ((IRegister)value).Register };
            }
            uint bits;
            if (type == typeof(uint))
            {
                bits = (uint)value;
            }
            else if (type == typeof(float))
            {
                bits = BitConverter.ToUInt32(BitConverter.GetBytes((float)value), 0);
            }
            else
            {
                throw new NotSupportedException("Неподдерживаемый тип регистра: " + type);
            }
            // The high word goes first; 2.5f has bits 0x40200000 and becomes { 0x4020, 0x0000 }.
            return new[] { (ushort)(bits >> 16), (ushort)bits };
        }

        private static object FromRegisters(Type type, ushort[] data, RegisterAttribute reg)
        {
            if (type.IsArray)
            {
                Type e = type.GetElementType();
                // The result always has reg.count elements, each decoded from its own slice of the
                // registers.
                Array res = Array.CreateInstance(e, reg.count);
                int size = Size(e, reg);
                for (int i = 0; i < reg.count; i++)
                {
                    ushort[] part = new ushort[size];
                    Array.Copy(data, i * size, part, 0, size);
                    res.SetValue(FromRegisters(e, part, reg), i);
                }
                return res;
            }
            if (type == typeof(ushort))
            {
                return data[0];
            }
            if (typeof(IRegister).IsAssignableFrom(type))
            {
                // Activator.CreateInstance needs a parameterless constructor on the IRegister
                // type.
                IRegister r = (IRegister)Activator.CreateInstance(type);
                r.Register = data[0];
                return r;
            }
            // The high word comes first: { 0x4020, 0x0000 } gives 0x40200000, which is 2.5f. The
            // cast keeps the bits even when the high word is 0x8000 or more.
            uint bits = (uint)(data[0] << 16 | data[1]);
            if (type == typeof(float))
            {
                return BitConverter.ToSingle(BitConverter.GetBytes(bits), 0);
            }
            // Any other type reaching this line is returned as the raw uint.
            return bits;
        }
    }
}
