/*
 * Parses alarm messages that can arrive in one of three field layouts. AlarmMessage holds one
 * candidate command per layout, all built with the same command name. OnParse tries them in order
 * and keeps the first that parses as m_currentMessage. AlarmDateTime and AlarmString then read the
 * date, time and text fields from that candidate; before any parse succeeds they return the
 * current time and an empty string. The old layout gains one more float field when the command
 * name is ALMCLR.
 */
using System;
using System.Collections.Generic;
using Xap.Foundation.Commands.Fields;
using System.Text;


namespace Xap.Foundation.Commands
{
  public class AlarmMessage : XapCommand
  {
    #region Private Attributes
    /// <summary>
    /// Candidates in trial order; OnParse stops at the first success, so a message that fits more
    /// than one layout takes the earliest.
    /// </summary>
    List<XapCommand> m_alarmMessages;
    /// <summary>
    /// The candidate that parsed most recently, null until a parse succeeds; a failed parse throws
    /// and leaves it unchanged.
    /// </summary>
    XapCommand m_currentMessage;
    #endregion

    #region Construction
    /// <summary>
    /// Initializes a new instance of the AlarmMessage Class.
    /// </summary>
    public AlarmMessage(string alarmClear) : base(alarmClear, "#", "d")
    {
      m_alarmMessages = new List<XapCommand>();
      m_alarmMessages.Add(new AlarmMessageNew(alarmClear));
      m_alarmMessages.Add(new AlarmMessageOld(alarmClear));
      m_alarmMessages.Add(new AlarmMessageOther(alarmClear));
      m_currentMessage = null;
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// The Date and time the alarm happened
    /// </summary>
    public DateTime AlarmDateTime
    {
      get
      {
        if (m_currentMessage != null)
        {
          DateTime date = (DateTime)m_currentMessage.Fields[0].Value;
          DateTime time = (DateTime)m_currentMessage.Fields[1].Value;
          // Date parts come from field 0 and clock parts from field 1, and any fraction of a
          // second is dropped.
          return new DateTime(date.Year, date.Month, date.Day, time.Hour, time.Minute, time.Second);
        }
        return DateTime.Now;
      }
    }

    /// <summary>
    /// The Alarm Message. Starts at the third field.
    /// </summary>
    public string AlarmString
    {
      get
      {
        if (m_currentMessage != null)
        {
          StringBuilder sb = new StringBuilder(CommandPrefix + " ");
          int fieldCount = m_currentMessage.Fields.Count;
          // Fields from index 2 up to the next-to-last are each followed by ', ', and a null value
          // leaves an empty slot; e.g. the four-field layout runs the loop only for f = 2,
          // appending 'Logger Started, ' before the last field.
          for (int f = 2; f < (fieldCount - 1); f++)
          {
            if (m_currentMessage.Fields[f].Value != null)
            {
              sb.Append(m_currentMessage.Fields[f].Value.ToString());
            }
            sb.Append(", ");
          }
          // The last field is appended through its own ToString rather than its Value, and every
          // '$0' in the finished text is removed.
          sb.Append(m_currentMessage.Fields[(fieldCount - 1)]);
          return sb.ToString().Replace("$0", String.Empty);
        }
        return String.Empty;
      }
    }
    #endregion

    #region Private Methods
    protected override bool OnParse(string strCommand)
    {
      try
      {
        foreach (XapCommand cmd in m_alarmMessages)
        {
          // An exception from one candidate is swallowed so that the next layout is still tried.
          try
          {
            if (cmd.TryParse(strCommand, true))
            {
              m_currentMessage = cmd;
              return true;
            }
          }
          catch
          {

          }
        }
        // No layout matched; this exception is caught just below and wrapped, so a caller sees
        // InvalidFormatException.
        throw new ParameterCountException(this, strCommand, -1);
      }
      catch (Exception e)
      {
        throw new InvalidFormatException(this, strCommand, 0, e);
      }
    }
    #endregion
  }

  public class AlarmMessageNew : XapCommand
  {
    public AlarmMessageNew(string alarmClear) : base(alarmClear, DefaultSendPrefix, DefaultReceivePrefix)
    {
      this.Fields.Add(new FieldDateTime(FieldDateTime.DisplayType.Date));
      this.Fields.Add(new FieldDateTime(FieldDateTime.DisplayType.LongTime));
      this.Fields.Add(new FieldString());
      this.Fields.Add(new FieldString());
      this.Fields.Add(new FieldString());
      this.Fields.Add(new FieldString());
      this.Fields.Add(new FieldFloat());
      this.Fields.Add(new FieldString());
    }
  }

  public class AlarmMessageOld : XapCommand
  {
    public AlarmMessageOld(string alarmClear) : base(alarmClear, DefaultSendPrefix, DefaultReceivePrefix)
    {
      this.Fields.Add(new FieldDateTime(FieldDateTime.DisplayType.Date)); 
      this.Fields.Add(new FieldDateTime(FieldDateTime.DisplayType.LongTime));
      this.Fields.Add(new FieldString());
      this.Fields.Add(new FieldString());
      this.Fields.Add(new FieldString());
      this.Fields.Add(new FieldString());
      this.Fields.Add(new FieldFloat());
      this.Fields.Add(new FieldFloat());
      if (alarmClear == "ALMCLR")
      {
        this.Fields.Add(new FieldFloat());
      }
      this.Fields.Add(new FieldString());
    }
  }

  public class AlarmMessageOther : XapCommand
  {
    public AlarmMessageOther(string alarmClear) : base(alarmClear, DefaultSendPrefix, DefaultReceivePrefix)
    {
      //#alm=09-04-10,12:08:07,Logger Started,Power Up Fault
      this.Fields.Add(new FieldDateTime(FieldDateTime.DisplayType.Date));
      this.Fields.Add(new FieldDateTime(FieldDateTime.DisplayType.LongTime));
      this.Fields.Add(new FieldString());
      this.Fields.Add(new FieldString());
    }
  }
}
