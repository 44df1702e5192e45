/*
 * LoggingFunction describes one logged channel by its data type, units, channel index and readings
 * type, and it holds its readings and the views that use it. AddData pairs each value with the
 * timestamp at the same position and stamps it with the function's current ID. Its description
 * joins the localised readings type, the localised data type and the channel index.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Valmebex.Data;

namespace Valmebex.Data
{
    public class LoggingFunction
    {
        public const Double NO_VALUE = -9999.99;
        private long m_ParentSiteID;

        public long ID { get; set; }
        public DataTypeEnum DataTypeIndex { get; set; }
        public UnitsEnum UnitsIndex { get; set; }
        public String ChannelIndex { get; set; }
        public ReadingsTypeEnum ReadingsType { get; set; }
        public Site ParentSite { get; set; }
        /// <summary>
        /// This follows the same rule as Alarm's site link. A loaded ParentSite's ID wins, and
        /// setting an ID that differs from it clears ParentSite so the stored ID is used.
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
       
        /// <summary>
        /// Read-only property.
        /// Create a unique description strings based on the defnition of readings type, data type and channel only.
        /// </summary>
        public String Description
        {
            get
            {
                return ToString();
            }
        }

        public List<Data> DataList { get; set; }
        public List<DView> DataViews { get; set; }

        public LoggingFunction(DataTypeEnum dataType, UnitsEnum units, String channelIndex, ReadingsTypeEnum readingsTypes)
        {
            this.DataTypeIndex = dataType;
            this.UnitsIndex = units;
            this.ChannelIndex = channelIndex;
            this.ReadingsType = readingsTypes;
        }

        /// <summary>
        /// Timestamps are matched by index with ElementAt, so there must be at least as many
        /// timestamps as values or ArgumentOutOfRangeException is thrown. The list is created on
        /// first use, and new readings are appended after any existing ones.
        /// </summary>
        public void AddData(IEnumerable<double?> values, IEnumerable<DateTime> timestamp)
        {
            if (values.Count() > Int32.MaxValue)
            {
                throw new NotSupportedException(string.Format("Number of values must not exceed {0}.", Int32.MaxValue));
            }

            if (DataList == null)
            {
                DataList = new List<Data>();
            }

            // ParentID is copied from ID at the time of the call, so it does not follow a later
            // change to ID.
            DataList.AddRange(values.Select((v,i) => new Data { Value = v, ParentID = this.ID, Timestamp = timestamp.ElementAt(i) }));
        }

        public override string ToString()
        {
            return string.Format("{0} {1} {2}", new ReadingsType(ReadingsType).ToString(), new DataType(DataTypeIndex).ToString(), ChannelIndex);
        }

        public string ToString(System.Globalization.CultureInfo culture)
        {
            return string.Format("{0} {1} {2}", new ReadingsType(ReadingsType).ToString(culture), new DataType(DataTypeIndex).ToString(culture), ChannelIndex);
        }
    }
}
