using System;

namespace Oblador.BusSens
{
	/// <summary>Интерфейс ведомого устройства</summary>
	public interface IModusSlave
	{
		/// <summary>Сетевой адрес устройства</summary>
		Byte SlaveId { get; }
		/// <summary>Версия облегченного ПО</summary>
		uint LiteFirmVersion { get; }
	}
}
