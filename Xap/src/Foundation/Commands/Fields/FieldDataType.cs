/*
 * Exposes a byte field as a DataTypeEnum: reads cast the stored byte to the enum, and writes cast
 * the enum back to a byte.
 */
using Valmebex.Data;

namespace Xap.Foundation.Commands.Fields
{
    public class FieldDataType : FieldUInt8
    {
        public new virtual DataTypeEnum Value
        {
            get { return (DataTypeEnum)base.Value; }
            set { base.Value = (byte)value; }
        }

        public new virtual DataTypeEnum OriginalValue
        {
            get { return (DataTypeEnum)base.OriginalValue; }
        } 
    }
}
