using System.Xml.Serialization;
using Xap.Foundation.Commands.Fields;

namespace Xap.Foundation.Commands
{
    /// <summary>
    /// Represents a command that has a numbered prefix. For example DA0,123.123
    /// </summary>
    public abstract class NumberedCommand : XapCommand
    {
        private string m_Prefix = string.Empty;

        /// <summary>
        /// Gets or sets the number the prefix ends with
        /// </summary>
        [XmlAttribute]
        public int Number
        {
            get
            {
                return m_CommandNumber;
            }
            set
            {
                m_CommandNumber = value;
                // The prefix is rebuilt so the command text follows the number, e.g. "DA" and 3
                // give "DA3".
                CommandPrefix = CompilePrefix(m_Prefix, m_CommandNumber);
            }
        }
        private int m_CommandNumber;

        /// <summary>
        /// The base constructor
        /// </summary>
        /// <param name="commandPrefix">The base of the prefix. E.g. DA</param>
        /// <param name="number">The numbered component of the prefix. E.g. 0</param>
        public NumberedCommand(string commandPrefix, int number)
            : base(CompilePrefix(commandPrefix, number), "#", "d")
        {
            m_Prefix = commandPrefix;
            m_CommandNumber = number;
        }

        /// <summary>
        /// Default constructor for serialization
        /// </summary>
        /// <param name="commandPrefix">The base of the prefix. E.g. DA</param>
        public NumberedCommand(string commandPrefix)
            : base(CompilePrefix(commandPrefix, 0), "#", "d")
        {
            // The number stays 0 until the Number setter runs during deserialisation.
            m_Prefix = commandPrefix;
        }

        private static string CompilePrefix(string commandPrefix, int number)
        {
            return commandPrefix + number.ToString();
        }
    }
}
