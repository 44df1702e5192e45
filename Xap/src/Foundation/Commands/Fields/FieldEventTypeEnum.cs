
/*
 * Exposes a byte field as an EventType. The value and the original value are cast to and from the
 * stored byte, and these members hide the byte-typed ones.
 */
namespace Xap.Foundation.Commands.Fields
{
    public class FieldEventTypeEnum : FieldUInt8
    {
        #region Fields

        public new EventType Value
        {
            get { return (EventType)base.Value; }
            set { base.Value = (byte)value; }
        }

        public new EventType OriginalValue
        {
            get { return (EventType)base.OriginalValue; }
            // The setter stores its value as the byte-backed original.
            set { ((FieldBase)this).OriginalValue = (byte)value; }
        }

        #endregion
    }
}
