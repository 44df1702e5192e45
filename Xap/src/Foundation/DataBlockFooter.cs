/*
 * Describes the footer line of a data block: a command with prefix "*", no send or receive prefix,
 * and six positional fields. Two time/value pairs are followed by a totaliser and its unit. The
 * properties read those fields by index after parsing.
 */
using System;
using XapDatabase;
using Xap.Foundation.Commands.Fields;

namespace Xap.Foundation
{
  public class DataBlockFooter : Commands.XapCommand
  {
    public DataBlockFooter()
      : base("*", "", "")
    {
      Fields.Add(new FieldDateTime(FieldDateTime.DisplayType.LongTime));
      Fields.Add(new FieldFloat());
      Fields.Add(new FieldDateTime(FieldDateTime.DisplayType.LongTime));
      Fields.Add(new FieldFloat());
      Fields.Add(new FieldLong());
      Fields.Add(new FieldTotaliserUnit((int)TimeInterval.SESSION));
    }

    public TimeSpan MinTime
    {
      // Only the time of day is returned; any date part of the parsed value is dropped, and the
      // same holds for MaxTime.
      get { return ((FieldDateTime)Fields[0]).Value.TimeOfDay; }
    }
    public float MinValue
    {
      get { return ((FieldFloat)Fields[1]).Value; }
    }
    public TimeSpan MaxTime
    {
      get { return ((FieldDateTime)Fields[2]).Value.TimeOfDay; }
    }
    public float MaxValue
    {
      get { return ((FieldFloat)Fields[3]).Value; }
    }
    public long Totaliser
    {
      get { return ((FieldLong)Fields[4]).Value; }
    }
    public Valmebex.Data.UnitsEnum TotalUnits
    {
      get { return (Valmebex.Data.UnitsEnum)((FieldTotaliserUnit)Fields[5]).Value.Unit; }
    }
  }
}
