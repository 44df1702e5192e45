/*
 * Base for commands that read or write one file on the device, with the file path always in field
 * 0. Subclasses add the data fields and supply GetFileContents and GetWriteCommand.
 * ToString(format) wraps the write command in '#fws=' for the write formats and defers to the base
 * class for queries. Replies are matched by a regex built around the escaped path, and OnParse
 * passes the text after the header to ParseContent.
 */
using Xap.Foundation.Commands.Fields;
using Xap.Foundation.Communications;
using System.Text.RegularExpressions;
using System.Text;

namespace Xap.Foundation.Commands
{
  public abstract class FileBase : XapCommand
  {
    /// <summary>
    /// The {2} placeholder receives the escaped file path, so the pattern accepts '#' or 'd', then
    /// FRD or FWS, '=', an optional backslash, the path, a comma and an optional size, and takes
    /// everything after that as content.
    /// </summary>
    private string regex = @"(?i)^[#d](FRD|FWS)=\\?{2},(?:(?<filesize>\d+))?,?(?:\r\n)?(?s)(?<content>.*)";
    public FileBase(string filePath) : base(FileRead.FILEREAD_PREFIX, DefaultSendPrefix, DefaultReceivePrefix)
    {
      this.Fields.Add(new FieldString(filePath) { Priority = FieldPriority.Always });
    }
    public abstract byte[] GetFileContents();

    public FieldString FilePath { get { return this.Fields[0] as FieldString; } }

    
    public int FileLength
    {
      get
      {
        return this.GetFileContents().Length;
      }
    }

    public virtual bool ParseContent(string content) { return true; }

    public override bool VerifyResponse(string a_Data)
    {
      return Regex.IsMatch(a_Data, BuildRegex());
    }
    protected override bool OnParse(string strCommand)
    {
      var result = base.OnParse(strCommand);
      var match = Regex.Match(strCommand, BuildRegex());
      if (match.Success)
      {
        // When the regex matches, ParseContent's result replaces the result of the base parse.
        result = this.ParseContent(match.Groups["content"].Value);
      }
      return result;
    }

    public override string ToString()
    {
      return string.Format("#frd={0},{1}",
        this.FilePath,
        USBDevice.Encoding.GetString(this.GetFileContents())
        );
    }

    public override string ToString(CommandFormat format)
    {
      switch (format)
      {
        case CommandFormat.ChangesOnly:
        case CommandFormat.Normal:
        case CommandFormat.ForceAll:
          return string.Format("#fws={0}", this.GetWriteCommand());
        case CommandFormat.Query:
        default:
          return base.ToString(format);
      }
    }

    protected abstract string GetWriteCommand();

    private string BuildRegex()
    {
      return string.Format(regex, Regex.Escape(DefaultSendPrefix), Regex.Escape(DefaultReceivePrefix), Regex.Escape(this.FilePath.Value));
    }
  }
}
