/*
 * Wraps a ReadingsTypeEnum value so it can be compared, passed where the enum is expected through
 * implicit conversions both ways, and shown or read back as localized text. Display text comes
 * from the Language resource manager under one fixed key per enum value, looked up for a given
 * culture. Parsing runs that lookup in reverse: it tries every enum value and keeps the first
 * whose invariant or current UI text equals the input.
 */
using System;
using System.Globalization;
using System.Text;
using Valmebex.Data;

namespace Valmebex.Data
{
    public class ReadingsType : IComparable
    {
        private ReadingsTypeEnum m_eReadingsType = ReadingsTypeEnum.Unknown;

        public ReadingsType(ReadingsTypeEnum value)
        {
            m_eReadingsType = value;
        }

        public ReadingsType() : this(ReadingsTypeEnum.Unknown) { }

        public ReadingsTypeEnum ReadingsTypeEnum
        {
            get { return m_eReadingsType; }
            set { m_eReadingsType = value; }
        }

        public override string ToString()
        {
            return ToString(CultureInfo.CurrentUICulture);
        }

        /// <summary>
        /// Orders by the enum's numeric value and accepts either another ReadingsType or a bare
        /// ReadingsTypeEnum; anything else, null included, throws ArgumentException.
        /// </summary>
        public int CompareTo(object objValue)
        {
            if (objValue is ReadingsType)
            {
                ReadingsType readingsType = (ReadingsType)objValue;
                return m_eReadingsType.CompareTo((object)readingsType.m_eReadingsType);
            }
            else if (objValue is ReadingsTypeEnum)
            {
                ReadingsTypeEnum readingsTypeEnum = (ReadingsTypeEnum)objValue;
                return m_eReadingsType.CompareTo((object)readingsTypeEnum);
            }
            throw new ArgumentException("object is not a ReadingsType");
        }

        /// <summary>
        /// Each of the six named values has its own resource key; every other value, Unknown among
        /// them, shares String_Unknown, so they all display the same text.
        /// </summary>
        private static string ToString(ReadingsTypeEnum value, CultureInfo culture)
        {
            switch (value)
            {
                case ReadingsTypeEnum.Average:
                    return Language.ResourceManager.GetString("String_Average", culture);

                case ReadingsTypeEnum.Min:
                    return Language.ResourceManager.GetString("String_Min", culture);

                case ReadingsTypeEnum.Max:
                    return Language.ResourceManager.GetString("String_Max", culture);

                case ReadingsTypeEnum.PeriodTotal:
                    return Language.ResourceManager.GetString("String_PeriodTotal", culture);

                case ReadingsTypeEnum.CumulativeTotal:
                    return Language.ResourceManager.GetString("String_CumulativeTotal", culture);

                case ReadingsTypeEnum.Comparison:
                    return Language.ResourceManager.GetString("String_Comparison", culture);

                default:
                    return Language.ResourceManager.GetString("String_Unknown", culture);
            }
        }

        public string ToString(CultureInfo culture)
        {
            return ToString(m_eReadingsType, culture);
        }

        /// <summary>
        /// Tries the values in Enum.GetValues order, comparing against the invariant text and then
        /// the current UI text. Because unnamed values share one text, that text parses to the
        /// first of them in value order. The result stays null when nothing matches.
        /// </summary>
        public static bool TryParse(string text, out ReadingsType result)
        {
            result = null;
            foreach (ReadingsTypeEnum value in Enum.GetValues(typeof(ReadingsTypeEnum)))
            {
                if (text == ToString(value, CultureInfo.InvariantCulture) ||
                    text == ToString(value, CultureInfo.CurrentUICulture))
                {
                    // matched on text
                    result = new ReadingsType(value);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same matching as TryParse, but a string that matches no value throws FormatException
        /// instead of returning false.
        /// </summary>
        public static ReadingsType Parse(string text)
        {
            ReadingsType readingsType;
            if (!TryParse(text, out readingsType))
                throw new FormatException("Unrecognised readings type string.");
            else
                return readingsType;
        }

        /// <summary>
        /// Reads the field directly, so the argument must not be null.
        /// </summary>
        public static implicit operator ReadingsTypeEnum(ReadingsType value)
        {
            return value.m_eReadingsType;
        }

        public static implicit operator ReadingsType(ReadingsTypeEnum value)
        {
            return new ReadingsType(value);
        }
    }
}
