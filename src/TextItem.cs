/*
 * Turns the members of an enum type T into value–name pairs for display. GetItems sets the shared
 * Lang.Language, then names each value from its Description attribute when language is negative,
 * or from Lang texts otherwise. IndexOf finds a value's position in the same order.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Oblador.BusSens
{
	public class TextItem<T>
	{
		public T Value { get; set; }

		public String Name { get; set; }

		public override String ToString()
		{
			return Name;
		}

		public static TextItem<T>[] GetItems(int language = -1)
		{
			Lang.Language = language;
			// Enum.GetValues sorts by numeric value, not declaration order; for ModbusParity this
			// yields None, Odd, Even.
			var values = Enum.GetValues(typeof(T));
			TextItem<T>[] items = new TextItem<T>[values.Length];
			for (int i = 0; i < values.Length; i++)
			{
				items[i] = new TextItem<T>();
				items[i].Value = (T)values.GetValue(i);
				if (language < 0)
				{
					items[i].Name = GetDescription(items[i].Value);
				}
				else
				{
					items[i].Name = GetDescriptionLang(items[i].Value);
				}
			}
			return items;
		}

		public static int IndexOf(T value)
		{
			// Uses the same ordering as GetItems, so the result is the item's array position; for
			// ModbusParity.Even it is 2.
			return Array.IndexOf(Enum.GetValues(typeof(T)), value);
		}

		private static String GetDescription(object value)
		{
			Type type = value.GetType();
			String name = value.ToString();
			var field = type.GetField(name);
			var attr = (DescriptionAttribute[])field.GetCustomAttributes(
				typeof(DescriptionAttribute), false);
			if (attr.Length == 0)
			{
				// Falls back to the member name when no Description is present.
				return value.ToString();
			}
			return attr[0].Description;
		}

		public static String GetDescriptionLang(object value)
		{
			// Only ModbusParity and PressureUnit have language texts; any other T, or an unmatched
			// value, yields an empty string.
			switch (typeof(T).Name)
			{
				case "ModbusParity":
					switch ((ModbusParity)value)
					{
						case ModbusParity.None:
							return Lang.ParityNone;
						case ModbusParity.Odd:
							return Lang.ParityOdd;
						case ModbusParity.Even:
							return Lang.ParityEven;
					}
					break;
				case "PressureUnit":
					switch ((PressureUnit)value)
					{
						case PressureUnit.Pa:
							return Lang.puPa;
						case PressureUnit.kPa:
							return Lang.pukPa;
						case PressureUnit.MPa:
							return Lang.puMPa;
						case PressureUnit.bar:
							return Lang.puBar;
						case PressureUnit.psi:
							return "psi";
						case PressureUnit.kgf_cm2:
							return Lang.puKgf_cm2;
						case PressureUnit.mmHg:
							return Lang.pumMmHg;
						case PressureUnit.percent:
							return "%";
					}
					break;
			}
			return "";
		}
	}
}
