/*
 * Presents a one-byte field as an ExtendedEventSensorType, casting to and from the stored byte.
 */
namespace Xap.Foundation.Commands.Fields
{
    public class FieldExtendedEventSensorType : FieldUInt8
    {
        public ExtendedEventSensorType Value
        {
            get 
            { 
                return (ExtendedEventSensorType) base.Value; 
            }
            set 
            {
                base.Value = (byte) value;
            }
        }
    }
}
