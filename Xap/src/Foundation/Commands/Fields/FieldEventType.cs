/*
 * Presents a one-byte field as an EventType flags value, casting through the stored byte for both
 * the current and the original value.
 */
using Valmebex.Data;

namespace Xap.Foundation.Commands.Fields
{
    public class FieldEventType : FieldUInt8
    {
        public new Valmebex.Data.EventType Value
        {
            get
            {
                return (Valmebex.Data.EventType)base.Value;
            }
            set
            {
                base.Value = (byte)value;
            }
        }

        public new Valmebex.Data.EventType OriginalValue
        {
            get
            {
                return (Valmebex.Data.EventType)base.OriginalValue;
            }
            // The setter stores the incoming value as the original value.
            set
            {
                ((FieldBase)this).OriginalValue = (byte)value;
            }
        }
    }
}
