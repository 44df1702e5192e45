/*
 * Application exception whose message joins the site name, error text and logging-function
 * description with spaces in that order; ("S1", "Read", "none") gives "S1 none Read".
 */
using System;

namespace DalleRex.CommonData
{
    public class LDNoDataFoundException : System.ApplicationException
    {
        public LDNoDataFoundException(string strSiteName, string strLoggingFunctionDesc, string strErrorMessage)
            : base(strSiteName + " " + strErrorMessage + " " + strLoggingFunctionDesc)
        {
        }

        public LDNoDataFoundException(string strSiteName, string strLoggingFunctionDesc, string strErrorMessage, Exception innerException)
            : base(strSiteName + " " + strErrorMessage + " " + strLoggingFunctionDesc, innerException)
        {
        }
    }
}
