using System;

namespace Xap.Foundation.Commands.Fields
{
    /// <summary>
    /// Defines an Escape sequene item to support nice strings in logger commands (escaping ,, $, carriage return line feed/null strings)
    /// </summary>
    public class EscapeSequenceItem
    {
        /// <summary>
        /// Gets the real, user friendly string
        /// </summary>
        public string Viewable
        {
            get
            {
                return m_strViewable;
            }
        }

        /// <summary>
        /// Gets the character sequence used in the command itself
        /// </summary>
        public string Escaped
        {
            get
            {
                return m_strEscaped;
            }
        }

        /// <summary>
        /// Private variable storing the escaped string
        /// </summary>
        private string m_strEscaped = String.Empty;
        
        /// <summary>
        /// Private variable storing the viewable string
        /// </summary>
        private string m_strViewable = String.Empty;

        /// <summary>
        /// Creates an EscapeSequenceItem 
        /// </summary>
        /// <param name="a_strEscaped">The character sequence used in the command itself</param>
        /// <param name="a_strViewable">The real, user friendly string</param>
        public EscapeSequenceItem(string a_strEscaped, string a_strViewable)
        {
            // The pair is set only here, so an item never changes after construction.
            m_strEscaped = a_strEscaped;
            m_strViewable = a_strViewable;
        }
    }
}
