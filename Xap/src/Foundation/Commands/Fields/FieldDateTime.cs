using System;
using System.Globalization;

namespace Xap.Foundation.Commands.Fields
{
    /// <summary>
    /// A date or a time of day; the display type decides which part is written and read.
    /// </summary>
    public class FieldDateTime : Field<DateTime>
    {
        public enum DisplayType
        {
            /// <summary>ddMMyy, e.g. 100912.</summary>
            Date,
            /// <summary>HH:mm:ss, e.g. 15:07:34.</summary>
            LongTime,
            /// <summary>HH:mm, e.g. 15:07.</summary>
            ShortTime,
            /// <summary>dd/MM/yy, e.g. 10/09/12.</summary>
            DateSlashed
        }

        private readonly DisplayType m_DisplayType;

        public FieldDateTime(DateTime value, DisplayType displayType)
        {
            m_DisplayType = displayType;
            Value = value;
            AcceptChanges();
        }

        public FieldDateTime(DisplayType displayType) : this(default(DateTime), displayType) { }

        private string[] Formats
        {
            get
            {
                switch (m_DisplayType)
                {
                    case DisplayType.Date:
                        return new[] { "ddMMyy" };
                    case DisplayType.LongTime:
                        return new[] { "HH:mm:ss", "H:mm:ss" };
                    case DisplayType.ShortTime:
                        return new[] { "HH:mm", "H:mm" };
                    default:
                        return new[] { "dd/MM/yy", "d/M/yy", "dd/MM/yyyy" };
                }
            }
        }

        protected override string OnToString()
        {
            return Value.ToString(Formats[0], DeviceCulture.Instance.DateTimeFormat);
        }

        /// <summary>
        /// A time parses onto the date 1 January 0001, so only its TimeOfDay counts.
        /// </summary>
        protected override bool OnParse(string strField)
        {
            DateTime val;
            if (DateTime.TryParseExact(strField, Formats, DeviceCulture.Instance.DateTimeFormat,
                                       DateTimeStyles.NoCurrentDateDefault, out val))
            {
                Value = val;
                return true;
            }
            return false;
        }
    }
}
