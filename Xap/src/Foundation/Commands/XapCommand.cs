/*
 * Serves as the base for text commands exchanged with a logger. Each command has a command prefix,
 * optional send and receive prefixes, and an ordered list of fields. ToString builds an outgoing
 * line: send prefix, command prefix, '=' and comma-separated fields, chosen by the format and by
 * each field's priority. OnParse checks the prefix, strips it with RemovePrefix, splits the rest
 * with SplitFields and hands each piece to the field at the same position.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using XapDatabase;
using System.Text.RegularExpressions;
using Xap.Foundation.Commands.Fields;

namespace Xap.Foundation.Commands
{
  public abstract class XapCommand : BaseCommand
  {
    public const string DefaultSendPrefix = "#";
    public const string DefaultReceivePrefix = "d";
    public const char FieldDelimeter = ',';
    public const string CommandDelimeter = "=";

    /// <summary>
    /// Defaults to true. Like the two prefixes below it carries XmlIgnore, whereas CommandPrefix
    /// does not.
    /// </summary>
    private bool m_IsVolatile = true;
    [XmlIgnore]
    public bool IsVolatile
    {
      get { return m_IsVolatile; }
      set { m_IsVolatile = value; OnPropertyChanged("IsVolatile"); }
    }
    [XmlIgnore]
    public string SendPrefix { get; set; }
    [XmlIgnore]
    public string ReceivePrefix { get; set; }
    public string CommandPrefix { get; set; }

    public bool AlwaysSend
    {
      get { return HasAlwaysSend(); }
    }
    [XmlIgnore]
    public bool IsReadOnly { get; set; }

    private Regex m_SplitRegex;

    public XapCommand(string strCommandPrefix, string strSendPrefix = DefaultSendPrefix, string strReceivePrefix = DefaultReceivePrefix)
    {
      // The character class holds only '$', so the split falls on commas not directly preceded by
      // a dollar sign and a '$,' pair stays inside one field; e.g. "1,a$,b,2" gives "1", "a$,b"
      // and "2".
      m_SplitRegex = new Regex(string.Format("(?<![{0}]){1}", "$$", FieldDelimeter));
      CommandPrefix = strCommandPrefix;
      SendPrefix = strSendPrefix;
      ReceivePrefix = strReceivePrefix;
    }

    public override string ToString()
    {
      return ToString(CommandFormat.ForceAll);
    }

    public virtual string ToString(CommandFormat format)
    {
      StringBuilder prefix = new StringBuilder(SendPrefix + GetPrefix(format));
      StringBuilder fields = new StringBuilder();
      bool anyFields = false;
      foreach (FieldBase field in Fields)
      {
        // A delimiter is written for every field after the first, even one skipped below, so
        // positions stay aligned with Fields when parsed back; three fields with a ReadOnly middle
        // one give a line shaped like "#ABC=a,,c".
        if (Fields.IndexOf(field) != 0)
          fields.Append(FieldDelimeter);
        // ForceAll writes every field even on a read-only command; any other format writes no
        // fields when IsReadOnly is set.
        if (format == CommandFormat.ForceAll)
        {
          fields.Append(field.ToString());
          anyFields = true;
        }
        else if (!IsReadOnly)
        {
          // In Query format only Always fields are written; OnlyWhenChanged, AlwaysNeverQuery,
          // Normal and ReadOnly fields are all left out.
          switch (field.Priority)
          {
            case FieldPriority.ReadOnly:
              break;
            case FieldPriority.OnlyWhenChanged:
              if (format == CommandFormat.Query)
                break;
              fields.Append(field.ToString(true));
              anyFields = true;
              break;
            case FieldPriority.Always:
              fields.Append(field.ToString());
              anyFields = true;
              break;
            case FieldPriority.AlwaysNeverQuery:
              if (format == CommandFormat.Query)
                break;
              fields.Append(field.ToString());
              anyFields = true;
              break;
            case FieldPriority.Normal:
            default:
              if (format != CommandFormat.Query)
              {
                fields.Append(field.ToString(format == CommandFormat.ChangesOnly));
                anyFields = true;
              }
              break;
          }
        }
      }

      // When nothing was written, the collected delimiters are dropped and only the prefix is
      // returned, e.g. "#ABC" for a query over Normal fields only.
      if (anyFields)
      {
        prefix.Append(CommandDelimeter);
        return prefix.ToString() + fields.ToString();
      }
      else
        return prefix.ToString();
    }
    public virtual bool VerifyResponse(string a_Data)
    {
      return StartsWith(a_Data);
    }

    protected override bool OnParse(string strCommand)
    {
      string fullCommand = strCommand;
      bool parsed = true;
      if (StartsWith(fullCommand))
      {
        fullCommand = RemovePrefix(fullCommand);
        string[] fieldArray = SplitFields(fullCommand);

        // Values beyond Fields.Count are ignored, and missing trailing values leave their fields
        // untouched, as empty values do.
        int fieldsToParse = System.Math.Min(fieldArray.Length, Fields.Count);
        for (int i = 0; i < fieldsToParse; i++)
        {
          string fieldVal = fieldArray[i];
          if (fieldVal.Length > 0)
          {
            // A false return from Parse and any exception thrown while parsing both surface as
            // InvalidFormatException carrying the field position i.
            try
            {
              if (!Fields[i].Parse(EscapeSequence.ChangeFakeCommaToEscapedComma(fieldVal)))
              {
                parsed = false;
                throw new InvalidFormatException(this, strCommand, i, null);
              }
            }
            catch (Exception ex)
            {
              throw new InvalidFormatException(this, strCommand, i, ex);
            }
          }
        }
      }
      else
      {
        // A line matching neither prefix throws rather than returning false.
        parsed = false;
        throw new WrongPrefixException(this, strCommand);
      }

      return parsed;
    }

    protected virtual string GetPrefix(CommandFormat format)
    {
      return CommandPrefix;
    }

    protected bool StartsWith(string strCommand)
    {
      // Matching ignores case. With empty send and receive prefixes, as the block headers use,
      // this reduces to checking the command prefix alone.
      return strCommand.StartsWith(SendPrefix + CommandPrefix, StringComparison.InvariantCultureIgnoreCase) ||
              strCommand.StartsWith(ReceivePrefix + CommandPrefix, StringComparison.InvariantCultureIgnoreCase);
    }
    protected string[] SplitFields(string strCommand)
    {
      return m_SplitRegex.Split(strCommand);
    }

    protected string RemovePrefix(string strCommand)
    {
      if (strCommand.StartsWith(SendPrefix, StringComparison.InvariantCultureIgnoreCase))
        strCommand = strCommand.Remove(0, SendPrefix.Length);
      else if (strCommand.StartsWith(ReceivePrefix, StringComparison.InvariantCultureIgnoreCase))
        strCommand = strCommand.Remove(0, ReceivePrefix.Length);

      // The '=' is expected only when the command has fields; e.g. "dABC=1,2" becomes "ABC=1,2"
      // and then "1,2".
      string commandWithPrefix = (Fields.Count == 0) ? CommandPrefix : CommandPrefix + CommandDelimeter;

      if (strCommand.StartsWith(commandWithPrefix, StringComparison.InvariantCultureIgnoreCase))
        strCommand = strCommand.Remove(0, commandWithPrefix.Length);

      return strCommand;
    }

    private bool HasAlwaysSend()
    {
      // True when any field has a priority other than Normal, which includes ReadOnly and
      // OnlyWhenChanged fields.
      FieldBase field = Fields.Find(f => f.Priority != FieldPriority.Normal);
      return field != null;
    }

    public virtual bool VerifyPrefix(string prefixToCheck)
    {
      // Only when an '=' is present is the text cut before it and stripped of any leading '#' or
      // 'd' characters; the comparison then ignores case, so "#abc=5" matches prefix "ABC".
      int eqlSignIndex = prefixToCheck.IndexOf(CommandDelimeter, 0);
      if (eqlSignIndex >= 0)
        prefixToCheck = prefixToCheck.Remove(eqlSignIndex).TrimStart(new char[] { '#', 'd' });

      return (prefixToCheck.ToUpper() == CommandPrefix.ToUpper());
    }
  }
}
