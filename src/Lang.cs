using System.Xml;
namespace Oblador.BusSens
{
    /// <summary>
    /// Класс для описания стрингов выбранного языка.
    /// </summary>
    public static class Lang
    {
        /// <summary>
        /// Язык программы. 0 - русский, 1 - английский.
        /// </summary>
        private static int language;

        /// <summary>
        /// Язык программы. 0 - русский, 1 - английский.
        /// </summary>
        public static int Language
        {
            get
            {
                return language;
            }
            set
            {
                // Negative values become 0 (Russian). Each text array has two entries, index 0
                // Russian and index 1 English, so language is used directly as the index.
                if (value < 0)
                    language = 0;
                else
                    language = value;
            }
        }

        /// <summary>
        /// Значение параметра нечетности.
        /// </summary>
        private static string[] parityOdd = { "Нечетности (Odd)", "Odd"};

        /// <summary>
        /// Значение параметра четности.
        /// </summary>
        private static string[] parityEven = { "Четности (Even)", "Even" };

        /// <summary>
        /// Значение параметра без проверки.
        /// </summary>
        private static string[] parityNone = { "Без проверки (None)", "None" };

        /// <summary>
        /// Сообщение - ошибка!
        /// </summary>
        private static string[] _errorMessage = { "Ошибка!", "Error!" };

        /// <summary>
        /// Значение давления за границами диапазона.
        /// </summary>
        private static string[] _outsideBorders = { "Значение давления за границами диапазона.",
                                                    "Value of pressure outside borders." };

        /// <summary>
        /// Сообщение об ошибке при превышении смещения нуля.
        /// </summary>
        private static string[] _outsideThreshold = { "Коррекция нуля невозможна, смещение нуля превысило допустимый предел.",
                                                      "Zero correction is not possible, zero offset has exceeded the allowed limit." };

        /// <summary>
        /// МПа.
        /// </summary>
        private static string[] _puMPa = { "МПа", "MPa" };

        /// <summary>
        /// Па.
        /// </summary>
        private static string[] _puPa = { "Па", "Pa" };

        /// <summary>
        /// Бар.
        /// </summary>
        private static string[] _puBar = { "бар", "Bar" };

        /// <summary>
        /// kПа.
        /// </summary>
        private static string[] _pukPa = { "кПа", "kPa" };

        /// <summary>
        /// кгс/см²
        /// </summary>
        private static string[] _puKgf_cm2 = { "кгс/см²", "kg/cm²" };

        /// <summary>
        /// мм.рт.ст.
        /// </summary>
        private static string[] _pumMmHg = {"мм.рт.ст", "mmHg" };

        /// <summary>
        /// Конструктор класса Lang. Инициализирует язык.
        /// Если чтение конфигурационного файла невозможно, то программа запускается на русском языке.
        /// </summary>
        static Lang()
        {
            // The path is relative to the process working directory.
            XmlDocument xDoc = new XmlDocument();
            try
            {
                // Any failure here, including a missing file or a child without a name or value
                // attribute, lands in the catch and leaves Russian.
                xDoc.Load("config.xml");
                // Every node named "lang" is applied in turn, so the last one wins.
                foreach (XmlNode node in xDoc.DocumentElement.ChildNodes)
                {
                    if (node.Attributes.GetNamedItem("name").Value.Equals("lang"))
                    {
                        // Only the exact value "en" selects English; any other value selects
                        // Russian.
                        if (node.Attributes.GetNamedItem("value").Value.Equals("en"))
                            language = 1;
                        else
                            language = 0;
                    }
                }
            }
            catch
            {
                // Falls back to Russian.
                language = 0;
            }
        }

        /// <summary>
        /// Сообщение - ошибка!
        /// </summary>
        public static string errorMessage
        {
            get
            {
                // This and the getters below index the two-entry arrays by language: 0 gives
                // Russian, 1 gives English.
                return _errorMessage[language];
            }
        }

        /// <summary>
        /// Значение давления за границами диапазона.
        /// </summary>
        public static string outsideBorders
        {
            get
            {
                return _outsideBorders[language];
            }
        }

        /// <summary>
        /// Сообщение об ошибке при превышении смещения нуля.
        /// </summary>
        public static string outsideThreshold
        {
            get
            {
                return _outsideThreshold[language];
            }
        }

        /// <summary>
        /// Значение параметра нечетности.
        /// </summary>
        public static string ParityOdd
        {
            get
            {
                return parityOdd[language];
            }
        }

        /// <summary>
        /// Значение параметра четности.
        /// </summary>
        public static string ParityEven
        {
            get
            {
                return parityEven[language];
            }
        }

        /// <summary>
        /// Значение параметра без проверки.
        /// </summary>
        public static string ParityNone
        {
            get
            {
                return parityNone[language];
            }
        }

        /// <summary>
        /// МПа.
        /// </summary>
        public static string puMPa
        {
            get
            {
                return _puMPa[language];
            }
        }

        /// <summary>
        /// Па.
        /// </summary>
        public static string puPa
        {
            get
            {
                return _puPa[language];
            }
        }

        /// <summary>
        /// Бар.
        /// </summary>
        public static string puBar
        {
            get
            {
                return _puBar[language];
            }
        }

        /// <summary>
        /// kПа.
        /// </summary>
        public static string pukPa
        {
            get
            {
                return _pukPa[language];
            }
        }

        /// <summary>
        /// кгс/см²
        /// </summary>
        public static string puKgf_cm2
        {
            get
            {
                return _puKgf_cm2[language];
            }
        }

        /// <summary>
        /// мм.рт.ст.
        /// </summary>
        public static string pumMmHg
        {
            get
            {
                return _pumMmHg[language];
            }
        }

    }
}
