/*
 * Marks members with a Modbus register address; the constructor defaults to a Holding register,
 * zero count and password set.
 */
using System;

namespace Oblador.BusSens
{
	public enum RegisterType
	{
		Holding,
		Input
	}

	public class RegisterAttribute : Attribute
	{
		public ushort address;

		public ushort count;

		public bool password;

		public RegisterType type;

		public RegisterAttribute(ushort adress)
		{
			address = adress;
			count = 0;
			password = true;
			type = RegisterType.Holding;
		}
	}
}
