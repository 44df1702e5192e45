/*
 * Alarm holds an ID, a timestamp and a description for a site. It links to that site either
 * through a loaded Site object or through a stored site ID alone.
 */
using System;
using System.Linq.Expressions;
using Valmebex.Data;

namespace Valmebex.Data
{
    public class Alarm
    {
        private long m_ParentSiteID;
        public long ID { get; set; }
        public DateTime TimeStamp { get; set; }
        public string Description { get; set; }
        public Site ParentSite { get; set; }
        /// <summary>
        /// A loaded ParentSite's ID takes priority over the stored ID. Setting a different ID
        /// clears ParentSite, so with ParentSite.ID of 5, setting 7 reads back 7.
        /// </summary>
        public long ParentSiteID
        {
            get
            {
                if (ParentSite != null)
                {
                    return ParentSite.ID;
                }
                return m_ParentSiteID;
            }
            set
            {
                if (ParentSite == null || ParentSite.ID != value)
                {
                    ParentSite = null;
                    m_ParentSiteID = value;
                }
            }
        }
    }
}
