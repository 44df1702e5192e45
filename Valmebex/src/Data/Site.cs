/*
 * Holds one logging site's details: identity, owning user, logger serial number and family,
 * logging functions, alarms, position, and battery and signal readings. The constructor sets only
 * the name and logger family.
 */
using System;
using System.Collections.Generic;

namespace Valmebex.Data
{
    public class Site
    {
        public long ID { get; set; }
        public Guid? SiteUser { get; set; }
        public string SiteName { get; set; }
        public string PhoneNumber { get; set; }
        public int? SerialNumber { get; set; }
        public string LoggerFamily { get; set; }
        /// <summary>
        /// Left null by the constructor until a caller assigns a list; AlarmList likewise.
        /// </summary>
        public List<LoggingFunction> SiteLoggingFunctions { get; set; }
        public List<Alarm> AlarmList { get; set; }
        public float Latitude { get; set; }
        public float Longitude { get; set; }        

        public Site(string a_siteName, string a_LoggerFamily)
        {
            SiteName = a_siteName;
            LoggerFamily = a_LoggerFamily;
        }

        public float IntBatteryVoltage { get; set; }

        public float ExtBatteryVoltage { get; set; }

        public float Signal { get; set; }
    }

}
