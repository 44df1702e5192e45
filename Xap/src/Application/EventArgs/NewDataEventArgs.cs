using System;

using Valmebex.Data;

namespace Xap.Application.EventArgs
{
    /// <summary>
    /// Event arguments for new Data
    /// </summary>
    public class NewDataEventArgs : System.EventArgs
    {
        /// <summary>
        /// Gets or sets the logging function.
        /// </summary>
        /// <value>The logging function.</value>
        public LoggingFunction LoggingFunction { get; set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="NewDataEventArgs"/> class.
        /// </summary>
        public NewDataEventArgs()
        {
            
        }
       
    }
}
