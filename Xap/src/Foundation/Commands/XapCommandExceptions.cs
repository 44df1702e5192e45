using System;
using Xap.Foundation.Commands.Fields;

namespace Xap.Foundation.Commands
{
	/// <summary>
	/// Base for reply parsing failures; the message always has the offending response string
	/// appended after a tab.
	/// </summary>
	public class CommandParseException : XapCommandException
	{
		/// <summary>
		/// Gets the parse string for this exception.
		/// </summary>
		public string ParseString { get; private set; }

		/// <summary>
		/// Gets the command that was being parsed.
		/// </summary>
		public XapCommand Command { get; private set; }

		/// <summary>
		/// Initializes an instance of CommandParseException.
		/// </summary>
		/// <param name="command">The command that was being parsed</param>
		/// <param name="parseString">The string that was being parsed. This does not contain line breaks or acknowledge characters to ease with parsing.</param>
		/// <param name="message">Message describing this exception.</param>
		/// <param name="innerException">Any inner exceptions associated with this exception.</param>
		public CommandParseException(XapCommand command, string parseString, string message = "", Exception innerException = null)
			: base(string.Format("{0}\tResponse string: '{1}'", message, parseString), innerException)
		{
			this.Command = command;
			this.ParseString = parseString;
		}
	}

	/// <summary>
	/// Raised when the reply has a different number of fields than the command defines; the
	/// expected count is read live from the command's Fields.
	/// </summary>
	public class ParameterCountException : CommandParseException
	{
		/// <summary>
		/// Gets the number of fields expected for for the command this exception describes.
		/// </summary>
		public int ExpectedFieldCount { get { return Command.Fields.Count; } }

		/// <summary>
		/// Gets the number of fields received for the command this exception describes.
		/// </summary>
		public int ReceivedFieldCount { get; private set; }

		/// <summary>
		/// Initializes an instance of ParameterCountException.
		/// </summary>
		/// <param name="command">The command that had an unexpected number of parameters</param>
		/// <param name="parseString">The string that was being parsed. This does not contain line breaks or acknowledge characters to ease with parsing.</param>
		/// <param name="receivedFieldCount">The number of parameters that were received.</param>
		public ParameterCountException(XapCommand command, string parseString, int receivedFieldCount)
			: base(command, parseString, "", null)
		{
			this.ReceivedFieldCount = receivedFieldCount;
		}
	}

	/// <summary>
	/// Records which field failed to parse; fieldIndex must be a valid index into command.Fields,
	/// or the constructor itself throws.
	/// </summary>
	public class InvalidFormatException : CommandParseException
	{
		/// <summary>
		/// Gets the index of the field the parse operation failed on.
		/// </summary>
		public int FieldIndex { get; private set; }

		/// <summary>
		/// Gets the field the parse operation failed on.
		/// </summary>
		public FieldBase FailedField { get; private set; }

		/// <summary>
		/// Never assigned in this class, so it stays null.
		/// </summary>
		public string FieldString { get; private set; }

		public InvalidFormatException(XapCommand command, string parseString, int fieldIndex, Exception innerException)
			: base(command, parseString, string.Format("Invalid response format at field {0} of type {1}.", fieldIndex, command.Fields[fieldIndex].GetType()), innerException)
		{
			this.FieldIndex = fieldIndex;
			this.FailedField = command.Fields[fieldIndex];
		}
	}

	/// <summary>
	/// Raised when the response does not begin with the prefix the command expects.
	/// </summary>
	public class WrongPrefixException : CommandParseException
	{
		public WrongPrefixException(XapCommand command, string parseString)
			: base(command, parseString, "Unexpected response prefix.", null)
		{
		}
	}
}
