/*
 * Immutable record of one modem event. The constructor stores the time, site name, phone number,
 * description and activity kind, and read-only properties return them unchanged.
 */
using System;

namespace DalleRex.CommonData
{
    public class ModemActivityLog
    {
        private DateTime m_objDateTime;
        /// <summary>
        /// The single constructor always overwrites these initial values, so a null argument stays
        /// null rather than becoming an empty string.
        /// </summary>
        private string strSiteName = "";
        private string strPhone = "";
        private string m_strDescription = "";
        private enActivityMessage enActivity = enActivityMessage.Normal;

        public ModemActivityLog(DateTime a_objDateTime, string a_strName, string a_strPhone, string a_strDescription, enActivityMessage a_enActivity)
        {
            m_objDateTime = a_objDateTime;
            this.strSiteName = a_strName;
            this.strPhone = a_strPhone;
            this.m_strDescription = a_strDescription;
            this.enActivity = a_enActivity;
        }

        public DateTime Time
        {
            get { return m_objDateTime; }
        }

        public string Description
        {
            get { return m_strDescription; }
        }

        public string SiteName
        {
            get { return this.strSiteName; }
        }

        public string PhoneNumber
        {
            get { return this.strPhone; }
        }

        public enActivityMessage Activity
        {
            get { return enActivity; }
        }
    }
}
