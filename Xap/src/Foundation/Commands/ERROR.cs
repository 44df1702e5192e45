/*
 * Recognises device error replies and parses them into an error code, a text field and a 16-bit
 * character number. IsError is the entry point: it trims any text before a "dERROR" marker, checks
 * that the reply starts with either marker, then runs the command parse and treats a parse
 * exception as "not an error".
 */
using System;

using Xap.Foundation.Commands.Fields;
using System.Text.RegularExpressions;

namespace Xap.Foundation.Commands
{
	public class Error : XapCommand
	{
		/// <summary>
		/// Starts empty and can only be set from inside the assembly; nothing in this class assigns
		/// it.
		/// </summary>
		private string m_AssociatedCommand = "";
		private const string PREFIX = "ERROR";

		public string AssociatedCommand
		{
			get
			{
				return m_AssociatedCommand;
			}
			internal set
			{
				m_AssociatedCommand = value;
			}
		}

		public FieldErrorCode ErrorType { get{  return (FieldErrorCode)Fields[0]; } }
		public FieldString ErrorPrefix { get { return (FieldString)Fields[1]; } }
		public FieldInt16 CharacterNumber { get { return ((FieldInt16)Fields[2]); } }

        public Error() : base(PREFIX, "#", "d")
        {
        	// Fields are added in the order the accessors above read them: code at 0, text at 1,
        	// character number at 2.
        	Fields.Add(new FieldErrorCode());
        	Fields.Add(new FieldString());
			Fields.Add(new FieldInt16());
        }



		protected override bool OnParse(string strCommand)
		{
			bool blnResult = base.OnParse(strCommand);
			if (ErrorPrefix == null)
				ErrorPrefix.Value = "";
			if (blnResult)
				return true;
			return false;
		}

        /// <summary>
        /// The pattern is anchored at the start, so the marker must be the first text; one instance
        /// is shared by all calls.
        /// </summary>
        private static Regex regex = new Regex("^[d#]ERROR");
		/// <summary>
		/// A "dERROR" or "#ERROR" reply is parsed, from where "dERROR" starts if text precedes it, and
		/// it counts as an error only if that parse does not throw.
		/// </summary>
		public static bool IsError(string response, out Error errorCommand)
		{
			errorCommand = null;

			// Only "dERROR" is searched for, so a "#ERROR" reply preceded by other text is not
			// trimmed and fails the anchored match below; a match at position 0 needs no trimming.
			int errorStart = response.IndexOf("dERROR");
			if (errorStart > 0)
				response = response.Substring(errorStart);

			if (regex.IsMatch(response))
			{
				try
				{
					errorCommand = new Error();
					errorCommand.Parse(response, true);
				}
				catch (Foundation.Commands.XapCommandException)
				{
					// Only XapCommandException is turned into a null result; any other exception
					// from parsing reaches the caller.
					errorCommand = null;
				}
			}

			return (errorCommand != null);
		}
	}
}
