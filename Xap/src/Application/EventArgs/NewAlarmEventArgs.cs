using System;

using Valmebex.Data;

namespace Xap.Application.EventArgs
{
    /// <summary>
    /// Event arguments for new Alarm
    /// </summary>
    public class NewAlarmEventArgs : System.EventArgs
    {
        /// <summary>
        /// Gets or sets the alarm.
        /// </summary>
        /// <value>The alarm.</value>
        public Alarm Alarm { get; set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="NewAlarmEventArgs"/> class.
        /// </summary>
        public NewAlarmEventArgs ()
        {
            
        }
       
    }
}
