
namespace Xap.Foundation.Commands.Fields
{
    public class FieldEventTypeEnum : FieldUInt8
    {
        #region Fields

        /// <summary>
        /// Byte-backed event type. A value above 255 wraps when cast to byte.
        /// </summary>
        public new EventType Value
        {
            get { return (EventType)base.Value; }
            set { base.Value = (byte)value; }
        }

        public new EventType OriginalValue
        {
            get { return (EventType)base.OriginalValue; }
            // The setter ignores its value and rewrites Value from the current original.
            set { base.Value = (byte)OriginalValue; }
        }

        #endregion
    }
}
