/*
 * Abstract base for channel configuration commands: it passes a command prefix and a channel index
 * to NumberedCommand, and makes each subclass supply field objects for log and sample intervals,
 * enable flags, SMS settings, data type, units and a shadow-channel flag.
 */
using Xap.Foundation.Commands.Fields;

namespace Xap.Foundation.Commands
{
    /// <summary>
    /// The class keeps no field state of its own; each subclass decides which field instance backs
    /// every property.
    /// </summary>
    public abstract class ChannelConfigCommand : NumberedCommand
    {
        #region Working with different versions of units
        public abstract FieldTimeInterval LogInterval { get; }
        public abstract FieldTimeInterval SampleInterval { get; }
        public abstract FieldFlag Enabled { get; }
        public abstract FieldFlag MessagingEnabled { get; }
        public abstract FieldTimeInterval MinMaxSampleInterval { get; }
        public abstract FieldTimeInterval SMSDataInterval { get; }
        public abstract FieldSMSMessageType SMSMessageType { get; }
        public abstract FieldDataTypeEnum DataTypeEnum { get; }
        public abstract FieldUnits Units { get; }
        public abstract FieldFlag IsShadowChannel { get; }
        #endregion

        #region Constructors
        /// <summary>
        /// Channel specific command to an Xap unit.
        /// <paramref name="strCommandPrefix"/>The command prefix for the command
        /// <paramref name="intNumber"/>The index of the specific unit
        /// </summary>
        public ChannelConfigCommand(string strCommandPrefix, int intNumber)
            : base(strCommandPrefix, intNumber)
        {
        }
        #endregion
    }
}
