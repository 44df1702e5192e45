using System;

namespace Valmebex.Communications.FTP
{
	/// <summary>
	/// The server answered a command with a code the command does not accept.
	/// </summary>
	public class CommandFailedException : Exception
	{
		public CommandFailedException(FtpReply reply) : base(reply.ToString())
		{
		}
	}
}
