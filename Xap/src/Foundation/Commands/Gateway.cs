/*
 * Maps four device configuration files to typed commands built on FileBase, each adding its data
 * fields after the path in field 0. GetWriteCommand builds the text for an '#fws=' write, and
 * ParseContent, where it is overridden, reads a device reply back into the fields. GatewayCommand
 * and GPRSCredentials produce AT command text, and DigiSensorIndex writes two sensor indexes and a
 * flag. GPRSSyncScript turns a URL and a port into a three-line socket and HTTP request script;
 * its file contents are filled in only by GetWriteCommand, so that call must come first.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xap.Foundation.Commands.Fields;
using Xap.Foundation.Communications;

namespace Xap.Foundation.Commands
{
  public class GatewayCommand : FileBase
  {
    private const string FILENAME = @"CONFIG\POSTREG.ATS";
    /// <summary>
    /// Template for the whole file line: +CMEE=2, then +CGDCONT for context 1 of type IP, with the
    /// gateway value as the third parameter.
    /// </summary>
    private const string AT_COMMAND = "AT+CMEE=2;+cgdcont=1,\"IP\",\"{0}\",\"0.0.0.0\",0,0";

    public GatewayCommand() : base(FILENAME)
    {
      this.Fields.Add(new FieldString());
      this.IsVolatile = false;
    }
    
    public FieldString Gateway { get { return this.Fields[1] as FieldString; } }

    protected override string GetWriteCommand()
    {
      string writeCommand = string.Empty;
      string filename = this.Fields[0].ToString();

      // An empty path gets a leading '$0>' marker ahead of the comma.
      if (filename == string.Empty)
      {
        writeCommand += @"$0>";
      }

      writeCommand += filename + ",";

      writeCommand += string.Format(AT_COMMAND, Gateway.Value);
      // The whole command, path included, passes through AddEscapedCharacters; e.g. gateway
      // 'internet' puts "internet" into the +cgdcont parameters before escaping.
      return EscapeSequence.AddEscapedCharacters(writeCommand);
    }

    /// <summary>
    /// Hides FileBase.FilePath and returns the raw value of field 0 as a string, or null if that
    /// value is not a string.
    /// </summary>
    public new string FilePath { get { return this.Fields[0].Value as string; } }

    public override byte[] GetFileContents()
    {
      // The file body is every field after the path, joined by CRLF; for this class that is only
      // the gateway value, not the AT command text.
      return Xap.Foundation.Communications.USBDevice.Encoding.GetBytes(
        string.Join("\r\n",
        this.Fields.Skip(1).Select(p => p.ToString())));
    }
  }
  public class GPRSCredentials : FileBase
  {
    private const string FILENAME = @"CONFIG\MDMCFG.ATS";

    public GPRSCredentials() : base(FILENAME)
    {
      this.Fields.Add(new FieldString());
      this.Fields.Add(new FieldString());
      this.Fields.Add(new FieldString());
      this.IsVolatile = false;
    }

    public FieldString UserId { get { return this.Fields[1] as FieldString; } }
    public FieldString Pswd { get { return this.Fields[2] as FieldString; } }

    protected override string GetWriteCommand()
    {

      string writeCommand = string.Empty;
      string filename = this.Fields[0].ToString();

      if (filename == string.Empty)
      {
        writeCommand += @"$0>";
      }
      
      writeCommand += filename + ",";
      // Unlike GatewayCommand, this text is not escaped; e.g. user 'u' and password 'p' append
      // 'AT#USERID=u$>AT#PASSW=p$>AT#SKTSAV$>' after the path and comma.
      writeCommand += "AT#USERID=" + UserId.Value + "$>";
      writeCommand += "AT#PASSW=" + Pswd.Value + "$>";
      writeCommand += "AT#SKTSAV$>";
      return writeCommand;    
    }

    public new string FilePath { get { return this.Fields[0].Value as string; } }

    public override byte[] GetFileContents()
    {
      return Xap.Foundation.Communications.USBDevice.Encoding.GetBytes(
        string.Join("\r\n",
        this.Fields.Skip(1).Select(p => p.ToString())));
    }
  }
  public class DigiSensorIndex : FileBase
  {
    private const string FILENAME = @"CONFIG\sensor.TXT";

    public DigiSensorIndex() : base(FILENAME)
    {
      this.Fields.Add(new FieldInt16(0));
      this.Fields.Add(new FieldInt16(0));
      this.Fields.Add(new FieldFlag(false));
      this.IsVolatile = false;
    }

    public FieldInt16 SensorIndexA { get { return this.Fields[1] as FieldInt16; } }
    public FieldInt16 SensorIndexB { get { return this.Fields[2] as FieldInt16; } }
    public FieldFlag BEnabled { get { return this.Fields[3] as FieldFlag; } }

    #region File Methods
    public override bool ParseContent(string content)
    {
      string[] sections = content.Split(new char[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
      // Only a reply of exactly three non-empty lines is applied, in order, to index A, index B
      // and the flag; any other line count leaves the fields unchanged and still returns true.
      if (sections.Length == 3)
      {
        for (int i = 0; i < sections.Length; i++)
        {
          bool parsed = false;
          parsed = this.Fields[i + 1].Parse(sections[i]);
          if (!parsed)
          {
            // Stops at the first line that fails to parse; fields filled before that line keep
            // their new values.
            return false;
          }
        }
      }
      return true;
    }

    protected override string GetWriteCommand()
    {
      string fwsResponse = string.Empty;

      bool includeComma = true;
      // Walks all fields, the path included: the first non-empty value is followed by ',', later
      // ones by '$>', and each empty value becomes '$0' with no separator. E.g. fields printing as
      // P, 3, 5 and f give 'P,3$>5$>f$>'.
      foreach (var field in this.Fields)
      {
        string val = field.ToString();
        if (val == string.Empty)
        {
          fwsResponse += "$0"; //Include $0 for any empty field
        }
        else
        {
          fwsResponse += field.ToString();
          if (includeComma)
          {
            fwsResponse += ",";
            includeComma = false;
          }
          else
          {
            fwsResponse += "$>";
          }
        }
      }
      return fwsResponse;
    }
    #endregion
    public new string FilePath { get { return this.Fields[0].Value as string; } }

    public override byte[] GetFileContents()
    {
      return Xap.Foundation.Communications.USBDevice.Encoding.GetBytes(
        string.Join("\r\n",
        this.Fields.Skip(1).Select(p => p.ToString())));
    }
  }
  public class GPRSSyncScript : FileBase
  {
    private const string FILENAME = @"CONFIG\NTZLOGON.TXT";

    public FieldString URL { get { return this.Fields[1] as FieldString; } }

    public FieldInt32 Port { get { return this.Fields[2] as FieldInt32; } }

    /// <summary>
    /// Older script layout: the port comes from an AT#SD line and the URL from the GET line.
    /// </summary>
    Regex m_FileVersion1 = new Regex(@"(?i)AT#SD=1,0,(?<port>[0-9]+?),.+?,0,0\r?\n?GET[ ](http://)?(?<url>[A-Za-z0-9\-._~%!$&'()*+,;=:@/]*)[ ]HTTP/1\.2");

    /// <summary>
    /// Newer layout: the port comes from AT#SKTD, the path from the GET line and the hostname from
    /// the Host line.
    /// </summary>
    Regex m_FileVersion2 = new Regex(@"(?i)AT#SKTD=0,(?<port>[0-9]+),"".*?"",0,0\r?\n?GET[ ](?<path>[A-Za-z0-9\-._~%!$&'()*+,;=:@/]*)[ ]HTTP/1\.2\r?\n?Host: (http://)?(?<hostname>[A-Za-z0-9\-._~%!$&'()*+,;=:@/]*)");

    public GPRSSyncScript() : base(FILENAME)
    {
      this.Fields.Add(new FieldString());
      this.Fields.Add(new FieldInt32(0));
      this.IsVolatile = false;
    }

    #region File Methods
    public override bool ParseContent(string content)
    {
      var m1V2 = m_FileVersion2.Match(content);
      var m1V1 = m_FileVersion1.Match(content);
      // The newer layout is checked first, and its URL is rebuilt as the hostname followed by the
      // path.
      if (m1V2.Success)
      {
        this.Port.Value = int.Parse(m1V2.Groups["port"].Value);
        this.URL.Value = m1V2.Groups["hostname"].Value + m1V2.Groups["path"].Value;
        return true;
      }
      else if (m1V1.Success)
      {
        this.Port.Value = int.Parse(m1V1.Groups["port"].Value);
        this.URL.Value = m1V1.Groups["url"].Value;
        return true;
      }
      // Content that matches neither layout resets both fields and still counts as parsed, so this
      // method always returns true.
      this.Port.Value = 0;
      this.URL.Value = "";
      return true;
    }

    int linenum;
    public void set_line_num(int line)
    {
        linenum = line;
    }

    public byte[] GetEachLineContent(int linenum)
    {
           string input = this.URL.Value.Replace("http://", string.Empty);
        string hostname = string.Empty;

        string path = string.Empty;
        string userInfo = string.Empty;

        string uriwithOut_scheme = string.Empty;
        if (!string.IsNullOrEmpty(input))
        {
          // A URL that Uri rejects leaves the hostname, path and user info empty instead of
          // throwing.
          try
          {
            Uri ur = new Uri("http://" + input);

            hostname = ur.Host;
            uriwithOut_scheme = ur.AbsoluteUri;
            userInfo = ur.UserInfo;
            if (uriwithOut_scheme.StartsWith(ur.Scheme + "://"))
            {
              uriwithOut_scheme = uriwithOut_scheme.Remove(0, ur.Scheme.Length + 3);
            }
            path = ur.LocalPath;
          }
          catch (Exception) {/*expection while parsing is handled in the validation method, so ignoring this parsing is fruitless*/ }
        }

        StringBuilder sb = new StringBuilder();

      if (linenum == 1)
      {
         sb.AppendLine(string.Format("AT#SKTD=0,{0},\"{1}\",0,0", this.Port.Value, hostname));
         sb.AppendLine("\0");

      }
      else if (linenum == 2)
      {
        sb.AppendLine(string.Format("GET {0} HTTP/1.2", path));
        sb.AppendLine("\0");
      
      }
      else if (linenum == 3)
      {
        string userInfoString = string.Empty;

        if (!string.IsNullOrEmpty(userInfo))
        {
          // User info, such as 'user:pw' from 'user:pw@host', is put back in front of the host
          // name.
          userInfoString = userInfo + "@";
        }

        sb.AppendLine(string.Format("Host: {0}", userInfoString + hostname));
        sb.AppendLine("\0");

      }

      return Xap.Foundation.Communications.USBDevice.Encoding.GetBytes(sb.ToString());

    }

    protected override string GetWriteCommand()
    {
      StringBuilder sb = new StringBuilder();
      string input = this.URL.Value.Replace("http://", string.Empty);
      
      string hostname = string.Empty;

      string path = string.Empty;
      string userInfo = string.Empty;
      string uriwithOut_scheme = string.Empty;
      Uri ur;
      if (!string.IsNullOrEmpty(input))
      {
        try
        {
          ur = new Uri("http://"+input);
          
          hostname = ur.Host;
          uriwithOut_scheme = ur.AbsoluteUri;
          userInfo = ur.UserInfo;
          if (uriwithOut_scheme.StartsWith(ur.Scheme + "://"))
          {
            uriwithOut_scheme = uriwithOut_scheme.Remove(0, ur.Scheme.Length + 3);
          }
          path = ur.LocalPath;
        }
        catch (System.Exception) {/*expection while parsing is handled in the validation method, so ignoring this parsing is fruitless*/}
      }

      sb.AppendLine(string.Format("AT#SKTD=0,{0},\"{1}\",0,0", this.Port.Value, hostname));
      sb.AppendLine(string.Format("GET {0} HTTP/1.2", path));

      string userInfoString = string.Empty;
      if (!string.IsNullOrEmpty(userInfo))
      {
        userInfoString = userInfo + "@";
      }
      sb.AppendLine(string.Format("Host: {0}", userInfoString + hostname));
      // Caches the unescaped script with a trailing NUL for GetFileContents; until this runs,
      // GetFileContents returns no bytes.
      this.filecontent = sb.ToString() + '\0';
      // Uses the FILENAME constant rather than field 0 for the path, and escapes only the script
      // text.
      return FILENAME + "," + EscapeSequence.AddEscapedCharacters(sb.ToString());
    }

    public override byte[] GetFileContents()
    {
      return Xap.Foundation.Communications.USBDevice.Encoding.GetBytes(filecontent);
    }

    string filecontent = "";
    #endregion
    public new string FilePath { get { return this.Fields[0].Value as string; } }
  }
}
