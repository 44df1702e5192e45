/*
 * Exposes a one-byte field as an AnalogueSensorTypes value by casting in both directions over the
 * stored byte.
 */
namespace Xap.Foundation.Commands.Fields
{
    public class FieldAnalogSensorType : FieldUInt8
    {
        public AnalogueSensorTypes Value
        {
            get
            {
                return (AnalogueSensorTypes)base.Value;
            }
            set
            {
                base.Value = (byte)value;
            }
        }
    }
}
