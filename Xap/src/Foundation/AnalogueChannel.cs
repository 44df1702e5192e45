/*
 * Models one analogue input channel on top of the base channel, keeping an AutoCalOffset that
 * raises its own change notification in step with two commands. The constructor subscribes to the
 * Parsed events of both the configuration command and a per-channel auto-calibration command,
 * fills the alarm descriptions, and builds a single data channel from the configuration's fields.
 * AutoZero sends the auto-calibration command to a device and writes the returned offset into the
 * configuration as an accepted value. Clone rebuilds a channel from the same descriptor, index and
 * rating, then copies the alarm, the configuration text and any shadow channel, recursively.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using Valmebex.Data;
using Valmebex.Utilities;
using Xap.Foundation.Commands;
using Xap.Foundation.Commands.Fields;

namespace Xap.Foundation
{
	public class AnalogueChannel : Channel, ICloneable, INotifyPropertyChanged
	{

		/// <summary>
		/// Hiding with new makes this a separate auto property, so a value set through an
		/// AnalogueChannel reference is not seen through a Channel reference, and the reverse.
		/// </summary>
		new public AnalogueChannel ParentChannel { get; set; }

		new public AnalogueChannel ShadowChannel
		{
			get
			{
				// The as cast yields null when the base holds a shadow channel of another type.
				return base.ShadowChannel as AnalogueChannel;
			}
			set
			{
				base.ShadowChannel = value;
			}
		}


		private const String TAG = "AnalogChannel";

		private FieldAnalogChannelDescriptor m_fieldanaloguetype;

		private double m_AutoCalOffset;
		public double AutoCalOffset
		{
			get
			{
				return m_AutoCalOffset;
			}
			private set
			{
				m_AutoCalOffset = value;
				// The hiding event declared below is raised, so subscribers attached through a
				// Channel reference do not see AutoCalOffset changes.
				var handler = PropertyChanged;
				if (handler != null)
				{
					handler(this, new PropertyChangedEventArgs("AutoCalOffset"));
				}
			}
		}

		public FieldAnalogChannelDescriptor AnalogueType
		{
			get { return m_fieldanaloguetype; }
			set { m_fieldanaloguetype = value; }
		}

		private Xap.Foundation.Commands.AutoCal m_AutoCal;
		public Xap.Foundation.Commands.AutoCal AutoCalCommand
		{
			get
			{
				return m_AutoCal;
			}
		}

		private DataChannelBase m_DataChannel;
		public bool AutoZeroOnProgram { get; set; }

		public int InternalTransducerRating { get; private set; }

		public AnalogueChannelConfiguration AnalogueCommand
		{
			get
			{
				return Configuration as AnalogueChannelConfiguration;
			}
		}

		public AnalogueChannel(FieldAnalogChannelDescriptor field, ChannelIndex index, int internalRating)
			: base(new AnalogueChannelConfiguration(index.ChannelNumber), index, index)
		{
			m_fieldanaloguetype = field;

			// One auto-calibration command is kept per channel; AutoZero reuses it and the handler
			// below reads its parsed offset.
			m_AutoCal = new AutoCal(index.ChannelNumber);
			m_AutoCal.Parsed += AutoCal_Parsed;

			AnalogueCommand.Parsed += AnalogueCommand_Parsed;

			InternalTransducerRating = internalRating;

			SetAlarmDescriptions();
			// The data channel is created once, from the configuration's field objects at
			// construction, and never replaced.
			m_DataChannel = new FieldObservingDataChannel(Index,
											string.Format(Language.sChannel_Analog, Index.ChannelNumber),
											ReadingsTypeEnum.Instantaneous,
											Configuration.Enabled,
											Configuration.Units,
											Configuration.DataTypeEnum,
											Configuration.LogInterval);
		}

		private void AnalogueCommand_Parsed(object sender, CommandParsedEventArgs e)
		{
			// Only replies parsed into this channel's own configuration update the offset; the SMS
			// type check below runs for any sender.
			if (sender == AnalogueCommand)
			{
				AutoCalOffset = AnalogueCommand.AutoCalOffset.Value;
			}

			// Any SMS type other than the two accepted report codes is replaced by the default;
			// because AcceptChanges comes first, the default stays a pending change, e.g. a parsed
			// None becomes Generic_10bit_report and shows as unsaved.
			if (!(AnalogueCommand.SMSMessageType.Value == MessageTypeCode.Generic_10bit_report || AnalogueCommand.SMSMessageType.Value == MessageTypeCode.Flow_Pres_Compressed_report))
			{
				AnalogueCommand.SMSMessageType.AcceptChanges();
                AnalogueCommand.SMSMessageType.Value = GetDefaultSMSType();
			}
		}

		public override string ToString()
		{
			return string.Format(Language.sChannel_Analog, AnalogueCommand.Number);
		}

		public bool AutoZero(XapDevice device)
		{
			AutoCal autoCalCmd = AutoCalCommand;
			try
			{
				device.SendCommand(autoCalCmd, CommandFormat.Normal, true);
			}
			catch (XapCommandException ex)
			{
				// Only XapCommandException is caught; the configuration offset is then left
				// unchanged and other exceptions propagate.
				Log.Error(TAG, "Failed to send autocal to channel " + this.Index, ex);
				return false;
			}
			this.AnalogueCommand.AutoCalOffset.Value = autoCalCmd.AutoCalOffset.Value;
			// Accepting the copied offset keeps it from showing as a pending edit.
			this.AnalogueCommand.AutoCalOffset.AcceptChanges();
			
			return true;
		}

		public override IEnumerable<XapCommand> GetAlarmDescriptionCommands()
		{
			// The descriptions are refreshed on each call so the channel description follows the
			// current data type.
			SetAlarmDescriptions();
			return new[] { this.Alarm.AlarmDescriptions };
		}

		public void SetAlarmDescriptions()
		{
			// Resource text is read with the invariant culture, so the descriptions do not depend
			// on the user's UI language.
			var culture = System.Globalization.CultureInfo.InvariantCulture;
			Alarm.AlarmDescriptions.ChannelDescription.Value = new DataType(this.Configuration.DataTypeEnum.Value).Description;
			Alarm.AlarmDescriptions.HighStateDescription.Value = Language.ResourceManager.GetString("sAlarmMessage_High", culture);
			Alarm.AlarmDescriptions.LowStateDescription.Value = Language.ResourceManager.GetString("sAlarmMessage_Low", culture);
			Alarm.AlarmDescriptions.AcceptChanges();
		}

		protected override MessageTypeCode GetDefaultSMSType()
		{
			return MessageTypeCode.Generic_10bit_report;
		}

		private void AutoCal_Parsed(object sender, CommandParsedEventArgs e)
		{
			if (sender == m_AutoCal)
			{
				AutoCalOffset = m_AutoCal.AutoCalOffset.Value;
			}
		}

		public object Clone()
		{
			// The new instance runs the full constructor, so it gets its own handlers,
			// auto-calibration command and data channel before the configuration text is parsed
			// into it.
			AnalogueChannel newChannel = new AnalogueChannel(m_fieldanaloguetype, this.Index, this.InternalTransducerRating);
			newChannel.Alarm = (Alarm)this.Alarm.Clone();
			newChannel.Configuration.Parse(this.Configuration.ToString(), true);

			if (this.HasShadowChannel)
				newChannel.ShadowChannel = (AnalogueChannel)this.ShadowChannel.Clone();

			return newChannel;
		}

		#region "Events"
		new public event PropertyChangedEventHandler PropertyChanged;

		#endregion


		public override bool GetIsShadowedChannel()
		{
			// Requires the IsShadowChannel field to hold a value; a null nullable throws here.
			return AnalogueCommand.IsShadowChannel.Value.Value;
		}

		public override IEnumerable<DataChannelBase> GetDataChannels()
		{
			return new DataChannelBase[] {m_DataChannel};
		}
	}
}
