/*
 * Exception with only a parameterless constructor, so it carries no message or inner exception.
 */
using System;

namespace Xap.Foundation
{
    public class FailedToSaveException : System.Exception
    {
        public FailedToSaveException() { }

    }
}
