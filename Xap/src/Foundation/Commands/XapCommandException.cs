/*
 * An Exception subclass that adds nothing beyond forwarding a message and inner exception.
 */
using System;

namespace Xap.Foundation.Commands
{
    public class XapCommandException : Exception
    {
        /// <summary>
        /// With no arguments, the base gets an empty message and a null inner exception.
        /// </summary>
        public XapCommandException(string message = "", Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
