/*
 * Abstract base for a logger channel that owns one configuration command, an alarm and an optional
 * shadow channel, and supplies their commands for sending. The constructor builds the alarm from
 * its own index, stores the configuration, sets the default SMS type through a virtual call and
 * subscribes to IsShadowChannel changes so ShadowStatusChanged is raised. GetCommands splits
 * sending into phases: phase 0 gives the configuration, phase 1 the alarm commands when the logger
 * reports a modem. GetAllCommands decides which commands AcceptAllChanges and RejectAllChanges
 * touch. MirrorToShadowChannel copies the configuration onto the shadow channel while keeping six
 * of the shadow's own timing and enable fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xap.Foundation.Commands;
using System.Xml.Serialization;
using Xap.Foundation.Commands.Fields;

namespace Xap.Foundation
{
    public abstract class Channel : INotifyPropertyChanged, ICommandProvider
    {
        public event EventHandler ShadowStatusChanged;
        public event EventHandler<ShadowChannelChangedEventArgs> ShadowChannelChanged;

		public string CustomName { get; set; }

        public Alarm Alarm { get; protected set; }

        public Channel ParentChannel { get; set; }

        /// <summary>
        /// Affects only GetAllCommands; GetCommands reads the modem flag from the logger
        /// configuration passed in its arguments instead.
        /// </summary>
        public bool HasModem = false;

        public bool IsShadowChannel
        {
            get
            {
                // Requires the field to hold a value; a null nullable throws.
                return Configuration.IsShadowChannel.Value.Value;
            }
        }

        private Channel m_ShadowChannel;
        public Channel ShadowChannel
        {
            get
            {
                return m_ShadowChannel;
            }
            set
            {
                // Property change notifications fire on every set, but ShadowChannelChanged fires
                // only when the reference actually differs, carrying the new and old channels.
                bool changed = (m_ShadowChannel != value);
                var oldChannel = m_ShadowChannel;
                m_ShadowChannel = value;
                OnPropertyChanged("ShadowChannel");
                OnPropertyChanged("HasShadowChannel");
                if(changed && ShadowChannelChanged != null)
                {
                    ShadowChannelChanged(this, new ShadowChannelChangedEventArgs(m_ShadowChannel, oldChannel));
                }
            }
        }

        public bool HasShadowChannel
        {
            get
            {
                return ShadowChannel != null;
            }
        }

        public abstract IEnumerable<DataChannelBase> GetDataChannels();

        private ChannelConfigCommand m_ConfigurationCommand;

        public ChannelIndex Index { get; private set; }

        private bool m_Enabled;
        public bool Enabled
        {
            get
            {
                return m_Enabled;
            }
            set
            {
                m_Enabled = value;
                OnPropertyChanged("Enabled");
            }
        }

        protected string SendPrefix = "";
        protected string ReceivePrefix = "";

        public Channel(ChannelConfigCommand configCommand, ChannelIndex index, ChannelIndex alarmIndex)
        {
			Alarm = new Alarm(alarmIndex);
            m_ConfigurationCommand = configCommand;
            Index = index;

            // Called before any derived constructor body runs, so an override must not rely on
            // derived fields.
            Configuration.SMSMessageType.Value = GetDefaultSMSType();
            Configuration.IsShadowChannel.ValueChanged += IsShadowChannel_ValueChanged;
        }

        protected virtual MessageTypeCode GetDefaultSMSType()
        {
            return MessageTypeCode.None;
        }

        private void InvokeShadowChannelChanged(bool newValue)
        {
            var handler = ShadowStatusChanged;
            if(handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public ChannelConfigCommand Configuration
        {
            get
            {
                return m_ConfigurationCommand;
            }
        }

        public virtual IEnumerable<XapCommand> GetAllCommands()
        {
            var list = new List<XapCommand>();
            list.Add(Configuration);

            // Shadow channels and channels without a modem contribute only their configuration.
            if (HasModem && !IsShadowChannel)
            {
                list.AddRange(this.Alarm.GetAllCommands());
                list.AddRange(GetAlarmDescriptionCommands());
            }
            
            return list;
        }

        public abstract IEnumerable<XapCommand> GetAlarmDescriptionCommands();

        public abstract bool GetIsShadowedChannel();

        public virtual IEnumerable<XapCommand> GetCommands(CommandProviderArgs args)
        {
            int phaseToExecute = args.Phase;
            switch(phaseToExecute)
            {
                case 0:
                    return new[] { Configuration };
                case 1:
                    // An unknown modem flag counts as no modem; every other phase returns an empty
                    // array.
                    if (args.Config.LoggerInformation.HasModem.Value ?? false)
						return this.Alarm.GetCommands(args);
                    break;
            }

            return new XapCommand[] { };
        }

		public void AcceptAllChanges()
		{
			// Only the commands from GetAllCommands are accepted, so alarm commands stay pending
			// when the channel has no modem or is a shadow.
			var cmds = GetAllCommands();
			foreach (var c in cmds)
				c.AcceptChanges();
		}

		public void RejectAllChanges()
		{
			var cmds = GetAllCommands();
			foreach (var c in cmds)
				c.RejectChanges();
		}

        /// <summary>
        /// Mirrors any field changes on this channel to its Shadow Channel, if any
        /// </summary>
        public virtual void MirrorToShadowChannel()
        {
            if(ShadowChannel != null)
            {
                // These six shadow values are saved because CopyFrom overwrites them; they are
                // restored right after the copy.
                var oldLogInterval = ShadowChannel.Configuration.LogInterval.Value;
                var oldEnabled = ShadowChannel.Configuration.Enabled.Value;
                var oldSampleInterval = ShadowChannel.Configuration.SampleInterval.Value;
                var oldMinMaxInterval = ShadowChannel.Configuration.MinMaxSampleInterval.Value;
                var oldSMSDataInterval = ShadowChannel.Configuration.SMSDataInterval.Value;
                var oldMessagingEnabled = ShadowChannel.Configuration.MessagingEnabled.Value;
                ShadowChannel.Configuration.CopyFrom(Configuration);
                ShadowChannel.Configuration.LogInterval.Value = oldLogInterval;
                ShadowChannel.Configuration.SampleInterval.Value = oldSampleInterval;
                ShadowChannel.Configuration.MessagingEnabled.Value = oldMessagingEnabled;
                ShadowChannel.Configuration.Enabled.Value = oldEnabled;
                ShadowChannel.Configuration.SMSDataInterval.Value = oldSMSDataInterval;
                ShadowChannel.Configuration.MinMaxSampleInterval.Value = oldMinMaxInterval;
                // The shadow's own IsShadowChannel flag is rolled back with RejectChanges instead
                // of keeping the value copied from this channel.
                ShadowChannel.Configuration.IsShadowChannel.RejectChanges();
            }
        }

        #region "Events"
        /// <summary>
        /// Raised for Enabled, ShadowChannel and HasShadowChannel.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            var temp = PropertyChanged;
            if (temp != null)
            {
                temp(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        private void IsShadowChannel_ValueChanged(object sender, ValueChangedEventsArgs<bool?> e)
        {
            // Requires a non-null new value; the flag itself is not passed on to
            // ShadowStatusChanged handlers.
            InvokeShadowChannelChanged(e.NewValue.Value);
        }
    }
}
