using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Xap.Foundation.Commands.Fields
{
    public static class EscapeSequence
    {
        /// <summary>
        /// Character sequence for a , character that is escaped
        /// </summary>
        public const string Comma = "$,";
        
        /// <summary>
        /// Character sequence for a carriage return line feed that is escaped
        /// </summary>
        public const string CarriageReturnLineFeed = "$>";
        
        /// <summary>
        /// Character sequence for a dollar sign that is escaped
        /// </summary>
        public const string Dollar = "$$";
        
        /// <summary>
        /// Character sequence for a string terminator that is escaped
        /// </summary>
        public const string StringTerminator = "$0";
        
        /// <summary>
        /// A replacement character sequence for a character that would break parsing of the string if escaped sequences were used
        /// </summary>
        public const string CommaReplacement = "$*";

        /// <summary>
        /// Converts escaped logger characters to their viewable representation
        /// </summary>
        /// <param name="a_strValue">The string with the escaped charaters</param>
        /// <returns>The viewable representation of the string</returns>
        public static string RemoveEscapedCharacters(string a_strValue)
        {
            // One pass from left to right, so the "$" an escaped dollar leaves is never read as the
            // start of another sequence: "$$," becomes "$," rather than a comma.
            return Regex.Replace(a_strValue, @"\$.", m =>
            {
                EscapeSequenceItem escapeTag = LoggerEscapeSequences.Find(e => e.Escaped == m.Value);
                return escapeTag != null ? escapeTag.Viewable : m.Value;
            }, RegexOptions.Singleline);
        }

        /// <summary>
        /// Converts a viewable character set to an escaped sequence for inclusion in a logger command
        /// </summary>
        /// <param name="a_strValue">The string with viewable characters</param>
        /// <returns>An escaped representation of the string</returns>
        public static string AddEscapedCharacters(string a_strValue)
        {
            string temp = a_strValue;
            foreach (EscapeSequenceItem escapeTag in LoggerEscapeSequences)
            {
                // Going this way, "$" is escaped first so the "$" characters the later escapes add
                // are not doubled.
                temp = temp.Replace(escapeTag.Viewable, escapeTag.Escaped);
            }

            return temp;
        }

        /// <summary>
        /// Converts any escaped commas into an unused replacement sequence of characters
        /// </summary>
        /// <param name="a_strValue">The string to make the replacement in</param>
        /// <returns>The updated string</returns>
        public static string ChangeEscapedCommaToFakeComma(string a_strValue)
        {
            // Hides escaped commas so the command can be split on plain commas; undo with
            // ChangeFakeCommaToEscapedComma.
            return a_strValue.Replace(Comma, CommaReplacement);
        }

        /// <summary>
        /// Converts the fake comma replacements to their escaped sequence
        /// </summary>
        /// <param name="a_strValue">The string with the comma replacement sequences</param>
        /// <returns>The updated string</returns>
        public static string ChangeFakeCommaToEscapedComma(string a_strValue)
        {
            // A literal "$*" already in the text is turned into an escaped comma as well.
            return a_strValue.Replace(CommaReplacement, Comma);
        }

        /// <summary>
        /// The Escape sequences that are valid
        /// </summary>
        static private List<EscapeSequenceItem> LoggerEscapeSequences = new List<EscapeSequenceItem>()
        {
            new EscapeSequenceItem(EscapeSequence.Dollar, "$"),
            new EscapeSequenceItem(EscapeSequence.Comma, ","),
            new EscapeSequenceItem(EscapeSequence.CarriageReturnLineFeed, Environment.NewLine),
            new EscapeSequenceItem(EscapeSequence.StringTerminator, char.ConvertFromUtf32(0)),
        };
    }
}
