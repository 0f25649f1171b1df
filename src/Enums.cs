/*
 * Declares the enums for Modbus link settings, sensor state and pressure units, plus the
 * register-address interface. XmlType attributes give some enums different type names in XML
 * serialization. Description attributes supply the display text that TextItem reads when no
 * language is chosen.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace Oblador.BusSens
{
	#region Modbus Bus Masters

	/// <summary>
	/// Modbus Mode.
	/// </summary>
	[XmlType("ModbusMspMode")]
	public enum ModbusMode : ushort
	{
		[Description("RTU")]
		RTU = 0,
		[Description("ASCII")]
		ASCII = 1
	}

	/// <summary>
	/// Modbus Parity.
	/// </summary>
	[XmlType("ModbusMspParity")]
	public enum ModbusParity : ushort
	{
		[Description("Нечетности (Odd)")]
		Odd = 1,
		[Description("Четности (Even)")]
		Even = 2,
		[Description("Без проверки (None)")]
		None = 0
	}
	#endregion

	#region Pressure Sensor

	/// <summary>
	/// Sensor Mode.
	/// </summary>
	public enum SensorMode : ushort
	{
		/// <summary>
		/// Without explicit values, Measuring is 0 and Calibrating is 1.
		/// </summary>
		Measuring, Calibrating
	}
	#endregion

	[XmlType(TypeName = "MspPressureUnit")]
	public enum PressureUnit : byte
	{
		[Description("Па")]
		Pa = 0,
		[Description("kПа")]
		kPa = 1,
		[Description("MПа")]
		MPa = 2,
		[Description("bar")]
		bar = 3,
		[Description("psi")]
		psi = 4,
		[Description("кгс/см²")]
		kgf_cm2 = 5,
		[Description("мм.рт.ст")]
		mmHg = 6,
		[Description("%")]
		percent = 7
	}

	/// <summary>Интерфейс регистра</summary>
	public interface IRegister
	{
		/// <summary>Адрес регистра</summary>
		ushort Register { get; set; }
	}
}
