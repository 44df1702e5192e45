/*
 * Read-only "LI" command whose response fills fifteen fields in the order the constructor adds
 * them. Each accessor reads its field by that position, so inserting or reordering fields shifts
 * every later accessor. After parsing, it works out from the channel fields whether messages can
 * be compressed.
 */
using Xap.Foundation.Commands.Fields;

namespace Xap.Foundation.Commands
{
	public class LoggerInformation : XapCommand
	{
		public FieldString LoggerType { get { return Fields[0] as FieldString; } }
		public FieldFloat PressureRating { get { return Fields[1] as FieldFloat; } }
		public FieldFlag HasModem { get { return Fields[2] as FieldFlag; } }
		public FieldString ApplicationVersion { get { return Fields[3] as FieldString; } }
		public FieldString BootLoaderVersion { get { return Fields[4] as FieldString; } }
		public FieldString SensorPICVersion { get { return Fields[5] as FieldString; } }
		public FieldInt32 SerialNumber { get { return Fields[6] as FieldInt32; } }
		public FieldInt16 DigitalChannels { get { return Fields[7] as FieldInt16; } }
		public FieldAnalogChanDescCollection AnalogueChannels { get { return Fields[8] as FieldAnalogChanDescCollection; } }
		public FieldUInt8 LoggerMaxChannels { get { return Fields[9] as FieldUInt8; } }
		public FieldString FileSystemCapacity { get { return Fields[10] as FieldString; } }
		/// <summary>
		/// Positions 11 and 12, a FieldUInt8 and a FieldWiringOptions, have no accessor but still
		/// hold their slots, which puts the eco flag at 13.
		/// </summary>
		public FieldEcoFlag EcoFlag { get { return Fields[13] as FieldEcoFlag; } }
		public FieldInt32 ControlOutputCount { get { return Fields[14] as FieldInt32; } }

		bool m_CanCompressMessages;

		#region Properties

		/// <summary>
		/// Every set raises the change notification, even when the value is the same.
		/// </summary>
		public bool CanCompressMessages
		{
			get { return m_CanCompressMessages; }
			set { m_CanCompressMessages = value; NotifyPropertyChanged("CanCompressMessages"); }
		}

		#endregion

		public LoggerInformation()
			: base("LI", "#", "d")
		{
			IsReadOnly = true;
			Fields.Add(new FieldString());
			Fields.Add(new FieldFloat());
			Fields.Add(new FieldFlag(true));
			Fields.Add(new FieldString());
			Fields.Add(new FieldString());
			Fields.Add(new FieldString());
			Fields.Add(new FieldInt32());
			Fields.Add(new FieldInt16(0));
			Fields.Add(new FieldAnalogChanDescCollection());
			Fields.Add(new FieldUInt8());
			Fields.Add(new FieldString());
			Fields.Add(new FieldUInt8());
			Fields.Add(new FieldWiringOptions());
			Fields.Add(new FieldEcoFlag());
			Fields.Add(new FieldInt32());

			IsVolatile = false;
		}

		protected override bool OnParse(string strCommand)
		{
			bool returnValue = base.OnParse(strCommand);
			// Compression is allowed only when at least one digital channel is reported, at least
			// one analogue channel description exists, and the first of those is internal;
			// otherwise the flag is cleared. This runs even when the base parse fails, and the
			// base result is returned unchanged.
			if (this.DigitalChannels.Value > 0 && this.AnalogueChannels.Channels.Count > 0)
			{
				this.CanCompressMessages = this.AnalogueChannels.Channels[0].IsInternal;
			}
			else
			{
				this.CanCompressMessages = false;
			}
			return returnValue;
		}
	}

}
