/*
 * "MPS" command holding a modem schedule of transmit, receive and standby windows, each made of a
 * start time, an end time and day flags. The transmit and receive windows also have an interval,
 * and the command adds an FTP poll rate and an oldest-first flag. Accessors read fields by their
 * position in the constructor, so the order of the Fields.Add calls must not change.
 */
using System;
using Xap.Foundation.Commands.Fields;

namespace Xap.Foundation.Commands
{
	public class ModemPowerSchedule : XapCommand
	{
		/// <summary>
		/// Private batch-mode flag at position 1; OnParse replaces its parsed value with the
		/// inverse of the FTP flag at position 0.
		/// </summary>
		FieldFlag IsBatchModeEnabled { get { return Fields[1] as FieldFlag; } }
		public FieldFlag IsFTPEnabled { get { return Fields[0] as FieldFlag; } }

		public FieldDateTime TransmitWindowStart { get { return Fields[2] as FieldDateTime; } }
		public FieldDateTime TransmitWindowEnd { get { return Fields[3] as FieldDateTime; } }
		public FieldMultiFlag TransmitWindowDayFlags { get { return Fields[4] as FieldMultiFlag; } }
		public FieldTimeInterval TransmitInterval { get { return Fields[5] as FieldTimeInterval; } }

		public FieldDateTime RecieveWindowStart { get { return Fields[6] as FieldDateTime; } }
		public FieldDateTime RecieveWindowEnd { get { return Fields[7] as FieldDateTime; } }
		public FieldMultiFlag RecieveWindowDayFlags { get { return Fields[8] as FieldMultiFlag; } }
		public FieldTimeInterval RecieveInterval { get { return Fields[9] as FieldTimeInterval; } }

		public FieldDateTime StandbyWindowStart { get { return Fields[10] as FieldDateTime; } }
		public FieldDateTime StandbyWindowEnd { get { return Fields[11] as FieldDateTime; } }
		public FieldMultiFlag StandbyWindowDayFlags { get { return Fields[12] as FieldMultiFlag; } }

		public FieldTimeInterval DefaultFTPPollRate { get { return Fields[13] as FieldTimeInterval; } }
		public FieldFlag OldestDataFirst { get { return Fields[14] as FieldFlag; } }

		TimeSpan offset = new TimeSpan(0, -5, 0);

		public ModemPowerSchedule()
			: base("MPS", "#", "d")
		{
			Fields.Add(new FieldFlag());
			Fields.Add(new FieldFlag(true));
			// Time fields start at DateTime.Today, midnight of the current day, and display as
			// short time.
			Fields.Add(new FieldDateTime(DateTime.Today, FieldDateTime.DisplayType.ShortTime));
			Fields.Add(new FieldDateTime(DateTime.Today, FieldDateTime.DisplayType.ShortTime));
			Fields.Add(new FieldMultiFlag(7));
			Fields.Add(new FieldTimeInterval());
			Fields.Add(new FieldDateTime(DateTime.Today, FieldDateTime.DisplayType.ShortTime));
			Fields.Add(new FieldDateTime(DateTime.Today, FieldDateTime.DisplayType.ShortTime));
			Fields.Add(new FieldMultiFlag(7));
			Fields.Add(new FieldTimeInterval());
			Fields.Add(new FieldDateTime(DateTime.Today, FieldDateTime.DisplayType.ShortTime));
			Fields.Add(new FieldDateTime(DateTime.Today, FieldDateTime.DisplayType.ShortTime));
			Fields.Add(new FieldMultiFlag(7));
			Fields.Add(new FieldTimeInterval());
			Fields.Add(new FieldFlag(false));
			// This is set after all fields are added, because the accessor needs position 1 to
			// exist.
			IsBatchModeEnabled.Priority = FieldPriority.AlwaysNeverQuery;

		}

		protected override bool OnParse(string strCommand)
		{
			if (base.OnParse(strCommand))
			{
				// We need to "invert" the batchmodeenabled parameter that is get in FTP
				IsBatchModeEnabled.Value = !IsFTPEnabled.Value;
				return true;
			}
			return false;
		}
	}
}
