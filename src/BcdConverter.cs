using System;
using System.Globalization;

namespace Oblador.BusSens
{
    /// <summary>
    /// Класс с функцией преобразования BCD числа из массива байтов во вещественное и наоборот.
    /// </summary>
    public static class BcdConverter
    {
        /// <summary>
        /// Метод, который выполняет преобразование BCD числа из массива байтов во вещественное, по убыванию байт.
        /// </summary>
        /// <param name="buff">Массив байт числа v7.</param>
        /// <returns>Вещественное число.</returns>
        public static double FromBcd(byte[] buff)
        {
            // Layout, high byte last: buff[3] low nibble is the integer digit and its bit 0x80 the
            // sign; buff[2] and buff[1] hold four fractional BCD digits, tenths first; buff[0] low
            // nibble is a power of ten offset by 8. Example: {0x09, 0x00, 0x50, 0x01} gives 1.5000
            // × 10^(9−8) = 15.
            double d = buff[3] & 0x0f;
            d += (buff[2] >> 4) * 0.1;
            d += (buff[2] & 0x0f) * 0.01;
            d += (buff[1] >> 4) * 0.001;
            d += (buff[1] & 0x0f) * 0.0001;
            // Stored exponent 8 means ×10^0; values below 8 divide, above multiply.
            int i = (buff[0] & 0x0f) - 8;
            if (i < 0)
            {
                for (int l = 0; l < -i; l++)
                    d /= 10;
            }
            else
            {
                for (int l = 0; l < i; l++)
                    d *= 10;
            }
            // The sign bit is tested on the whole byte, so it does not disturb the integer digit
            // read from the low nibble.
            if (buff[3] >= 0x80)
                d = -d;
            return d;
        }

        /// <summary>
        /// Метод преобразует вещественное число в массив байтов, записанных по убыванию.
        /// </summary>
        /// <param name="orig">Исходное число.</param>
        /// <returns>Массив байт.</returns>
        public static byte[] ToByteArrayBcd(double orig)
        {
            bool negative;
            if (orig < 0)
            {
                negative = true;
                orig = -orig;
            }
            else
                negative = false;
            // Scaling by 10^8 makes the printed decimal exponent equal the stored one, which
            // FromBcd offsets by 8.
            orig *= 100000000;
            string str = orig.ToString("0.0000E+00");
            // ToString uses the current culture, so its own decimal separator is removed to leave
            // five mantissa digits followed by "E+ee". Example: 15 → "1.5000E+09" → "15000E+09".
            str = str.Replace(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, "");
            // A leading zero pads the mantissa to six digits (three bytes). The exponent digits
            // move to indexes 8–9.
            str = '0' + str;
            byte[] res = new byte[4];
            string reversedPairs = "";
            // Takes digit pairs from last to first so the highest pair lands in res[3]. Example:
            // "015000" → "005001" → res[1]=0x00, res[2]=0x50, res[3]=0x01.
            for (int i = 2; i >= 0; i--)
                reversedPairs += str.Substring(2 * i, 2);
            for (int i = 1; i < 4; i++)
                res[i] = Convert.ToByte(reversedPairs.Substring(2 * (i - 1), 2), 16);
            // Zero is stored with exponent 8, that is ×10^0.
            if (orig == 0)
                res[0] = 0x08;
            else
                res[0] = byte.Parse(str.Substring(8, 2));
            if (negative)
            {
                res[3] |= 0x80;
            }
            return res;
        }

        /// <summary>
        /// Метод, который выполняет преобразование BCD числа из двойного слова во вещественное.
        /// </summary>
        public static double FromBcd(uint buff)
        {
            // BitConverter uses host byte order, so on a little-endian machine the low byte of the
            // word becomes buff[0], the exponent byte.
            return FromBcd(BitConverter.GetBytes(buff));
        }

        /// <summary>
        /// Метод, который преобразует вещественное число в двойное слово.
        /// </summary>
        public static uint ToBcd(double orig)
        {
            return BitConverter.ToUInt32(ToByteArrayBcd(orig), 0);
        }
    }
}
