using System;
using System.IO;
using System.Text.RegularExpressions;

namespace Valmebex.Communications.FTP.Storage
{
	/// <summary>
	/// One entry of a server listing (a file or a folder), built from a LIST or MLSD line; Cache
	/// holds a file's content once it has been retrieved.
	/// </summary>
	public class FtpStorage
	{
		/// <summary>
		/// Unix is the "ls -l" form most servers send for LIST; MLSD is the RFC 3659 fact list.
		/// </summary>
		public enum ParseType { Unix, MLSD }

		// e.g. "drwxr-xr-x    3 1000     1000         4096 Dec 13 16:35 T1" (the group is optional)
		private static readonly Regex unixLine = new Regex(@"^(?<type>[-dlbcps])\S{9}\S*\s+\d+\s+\S+(\s+\S+)?\s+(?<size>\d+)\s+\w{3}\s+\d{1,2}\s+(\d{1,2}:\d{2}|\d{4})\s(?<name>.+)$");

		public FtpClientSettings ClientSettings { get; private set; }

		public bool IsDirectory { get; private set; }

		public string Name { get; private set; }

		/// <summary>
		/// The folder that holds the entry, e.g. "/T1/123".
		/// </summary>
		public string Path { get; private set; }

		public string FullPath
		{
			get { return Path.TrimEnd('/') + "/" + Name; }
		}

		public long Size { get; private set; }

		public Stream Cache { get; set; }

		public FtpStorage(FtpClientSettings a_ClientSettings)
		{
			ClientSettings = a_ClientSettings;
		}

		/// <summary>
		/// Fills the entry from one listing line of the folder a_strLocation; false when the line is
		/// not an entry (e.g. LIST's "total 8").
		/// </summary>
		public virtual bool Parse(string a_strLine, string a_strLocation, ParseType parseType = ParseType.Unix)
		{
			Path = string.IsNullOrEmpty(a_strLocation) ? "/" : a_strLocation;
			if (parseType == ParseType.MLSD)
			{
				// "type=file;size=5;modify=20231213163500; name": facts up to the first space
				int space = a_strLine.IndexOf(' ');
				if (space < 1 || space == a_strLine.Length - 1)
					return false;
				Name = a_strLine.Substring(space + 1);
				Size = 0;
				IsDirectory = false;
				foreach (string fact in a_strLine.Substring(0, space).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
				{
					string[] pair = fact.Split(new char[] { '=' }, 2);
					if (pair.Length < 2) continue;
					string key = pair[0].ToLowerInvariant(), value = pair[1].ToLowerInvariant();
					if (key == "type")
						IsDirectory = value == "dir" || value == "cdir" || value == "pdir";
					else if (key == "size")
						Size = long.Parse(value);
				}
				return true;
			}
			Match match = unixLine.Match(a_strLine);
			if (!match.Success)
				return false;
			IsDirectory = match.Groups["type"].Value == "d";
			Size = long.Parse(match.Groups["size"].Value);
			Name = match.Groups["name"].Value;
			// A link is listed as "name -> target".
			if (match.Groups["type"].Value == "l" && Name.Contains(" -> "))
				Name = Name.Substring(0, Name.IndexOf(" -> "));
			return true;
		}
	}
}
