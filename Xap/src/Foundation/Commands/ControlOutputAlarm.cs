/*
 * Describes a CONTROL alarm with date, time, site name and description fields in that order; the
 * typed properties cast the fields by position, so they rely on that order.
 */
using Xap.Foundation.Commands.Fields;
using System;

namespace Xap.Foundation.Commands
{
  public class ControlOutputAlarm : XapCommand
  {
    public DateTime Timestamp
    {
      get
      {
        DateTime dt = Date.Value;
        // Adds only the time-of-day part of the Time field to the Date field's value.
        return dt.Add(Time.Value.TimeOfDay);
      }
    }

    public FieldDateTime Date { get { return (FieldDateTime)Fields[0]; } }
    public FieldDateTime Time { get { return (FieldDateTime)Fields[1]; } }
    public FieldString SiteName { get { return (FieldString)Fields[2]; } }
    public FieldString Description { get { return (FieldString)Fields[3]; } }

    public ControlOutputAlarm() : base("CONTROL", DefaultSendPrefix, DefaultReceivePrefix)
    {
      this.Fields.Add(new FieldDateTime(FieldDateTime.DisplayType.Date));
      this.Fields.Add(new FieldDateTime(FieldDateTime.DisplayType.LongTime));
      this.Fields.Add(new FieldString());
      this.Fields.Add(new FieldString());
    }
  }
}
