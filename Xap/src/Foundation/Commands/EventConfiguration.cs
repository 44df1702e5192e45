/*
 * Models a per-channel-index event command with three fields: event type, threshold value and an
 * active-high flag. All three are marked AlwaysNeverQuery and the command is non-volatile. Parsing
 * also accepts a reply that carries only one field.
 */
using Valmebex.Data;

using Xap.Foundation.Commands.Fields;

namespace Xap.Foundation.Commands
{
    public class EventConfiguration : ChannelIndexCommand
    {
        public EventConfiguration(ChannelIndex channelIndex) : base("EC", channelIndex)
        {
            Fields.Add(new FieldEventType());
            Fields.Add(new FieldFloat());
            Fields.Add(new FieldFlag());
            EventType.Priority = FieldPriority.AlwaysNeverQuery;
            EventValue.Priority = FieldPriority.AlwaysNeverQuery;
            IsActiveOnHigh.Priority = FieldPriority.AlwaysNeverQuery;
            IsVolatile = false;

            foreach (FieldBase item in Fields)
            {
                item.ValueChanging += new FieldBase.ValueChangingDelegate(item_ValueChanging);
            }
        }

        void item_ValueChanging(object sender, ValueChangingEventsArgs<object> e)
        {
        }

  
        public FieldEventType EventType { get { return (FieldEventType)Fields[0]; } }
        public FieldFloat EventValue { get { return (FieldFloat)Fields[1]; } }
        public FieldFlag IsActiveOnHigh { get { return (FieldFlag)Fields[2]; } }

        protected override bool OnParse(string strCommand)
        {
            try
            {
                base.OnParse(strCommand);
            }
            catch (ParameterCountException e)
            {
                // A reply with exactly one field is accepted, leaving the second and third fields
                // as they were; any other count mismatch is rethrown.
                if (e.ReceivedFieldCount == 1)
                {
                    // Do nothing
                }
                else
                {
                    throw e;
                }
            }
            // Returns true whenever no exception escapes, including in the one-field case.
            return true;
        }
   }
}
