/*
 * Defines the header lines that open event and data blocks. Each is a read-only command with no
 * send or receive prefix, whose first two fields are a channel string and a date. The event and
 * data subclasses append their own fields from position 2, and their properties read those fields
 * by index.
 */
using System;
using XapDatabase;
using Xap.Foundation.Commands.Fields;

namespace Xap.Foundation
{
  public class DeltaBlockHeader : Commands.XapCommand
  {
    public DeltaBlockHeader(string a_strCommandPrefix)
      : base(a_strCommandPrefix, "", "")
    {
      // With IsReadOnly set, ToString in any format other than ForceAll emits only the prefix.
      IsReadOnly = true;
      Fields.Add(new FieldString());
      Fields.Add(new FieldDateTime(FieldDateTime.DisplayType.Date));
    }

    public ChannelIndex Channel
    {
      // The channel is rebuilt from the text of field 0 on each read, so it reflects the last
      // parse.
      get { return ChannelIndex.FromString(Fields[0].ToString()); }
    }
    public DateTime Date
    {
      get { return ((FieldDateTime)Fields[1]).Value; }
    }
  }

  public class EventBlockHeader : DeltaBlockHeader
  {
    public EventBlockHeader()
      : base("\"")
    {
      Fields.Add(new FieldEventType());
      Fields.Add(new FieldFloat());
      Fields.Add(new FieldFlag());
    }

    public FieldEventType EventType
    {
      get { return (FieldEventType)Fields[2]; }
    }
    public FieldFloat EventValue
    {
      get { return (FieldFloat)Fields[3]; }
    }
    public FieldFlag ActiveHigh
    {
      get { return (FieldFlag)Fields[4]; }
    }
  }

  public class DataBlockHeader : DeltaBlockHeader
  {
    public DataBlockHeader()
      : base("!")
    {
      Fields.Add(new FieldDateTime(FieldDateTime.DisplayType.LongTime));
      Fields.Add(new FieldTimeInterval());
      Fields.Add(new FieldDataType());
      Fields.Add(new FieldUnits());
    }

    public DateTime Time
    {
      get { return ((FieldDateTime)Fields[2]).Value; }
    }
    public TimeInterval Interval
    {
      get { return ((FieldTimeInterval)Fields[3]).Value; }
    }
    public FieldDataType ChannelDescriptionEnum
    {
      get { return (FieldDataType)Fields[4]; }
    }
    public FieldUnits UnitsEnumerator
    {
      get { return (FieldUnits)Fields[5]; }
    }

    protected override bool OnParse(string strCommand)
    {
      bool result = base.OnParse(strCommand);

      // A data block whose interval is SESSION reports failure even when every field parsed; the
      // parsed values stay in Fields.
      if (result && Interval == TimeInterval.SESSION)
        return false;

      return result;
    }
  }
}
