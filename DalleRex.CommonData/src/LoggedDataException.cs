/*
 * Application exception for logged-data errors that passes its message and any inner exception
 * straight to the base class.
 */
using System;

namespace DalleRex.CommonData
{
    public class LoggedDataException : System.ApplicationException
    {
        public LoggedDataException(string strMessage)
            : base(strMessage)
        {
        }

        public LoggedDataException(string strMessage, Exception innerException)
            : base(strMessage, innerException)
        {
        }
    }
}
