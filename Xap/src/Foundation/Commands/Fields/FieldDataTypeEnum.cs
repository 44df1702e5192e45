/*
 * Presents a one-byte field as a DataTypeEnum value, casting to and from the stored byte on every
 * read and write.
 */
namespace Xap.Foundation.Commands.Fields
{
    public class FieldDataTypeEnum : FieldUInt8
    {
        public Valmebex.Data.DataTypeEnum Value
        {
            get
            {
                return (Valmebex.Data.DataTypeEnum) base.Value;
            }
            set
            {
                base.Value = (byte) value;
            }
        }
    }
}
