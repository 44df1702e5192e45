using System;
using System.Linq;
using Xap.Foundation.Commands.Fields;

//The "Usage" paragraphs in the comments in this file reflect how commands should be used as of the date
//indicated by the main XAP version number for this Xap firmware file, so if you want to change usages in any of them,
//please check the most recent main XAP version in Changelog.txt and verify that it has not changed.
//If it has then please consider whether to alter the appropriate "Vn.n.nn->" comment to reflect the new date.

namespace Xap.Foundation.Commands
{
    //Configure Event Channel  CEC[n]#d(Enable)(Type)(ML)(LogInt)(SMInt)(ELogInt)(CalFactor)(RateLoggingEnumerator)(SensorIndex)(SMSMessageType)(DataType)(Units) d,ccbcccccj,k,dt,m,m
    //V3.7.11->N        Event Channel Functionality
    //V3.13.06->Q       MessageEnabled                                                                                                                                                                                         cc
    //V3.23.05->G,T     Change Units from FieldUnitsMode to FieldUnits as per other SMS messages                                                                                                                           cccj
    //V3.23.05->G,T     Add SMS Message Type                                                                                                                                                                               ccc 
    //V3.23.05->G,T     Add DataType, Units both used on SMS Data Packet                                                                                                                                                   ccc
    //V3.24.02->J,T     Use rev14.2 SMS Data Packet which uses absolute time, not relative time, offsets for messages that contain multiple data values from sample points in the past     ccc
    //V3.24.02->J,?     Add separate fields for PerEventUnits in SMS Data Packets and LoggingUnit in logged data, as the Message display was incorrectly using the LoggingUnits in the Message    cccj

    public class ConfigureEventChannel : ChannelIndexCommand, IVersionLimited
    {
        /// <summary>
        /// Indices follow the CEC field order listed above; inserting a field shifts every later
        /// one.
        /// </summary>
        public FieldFlag Enabled                { get { return (this.Fields[0] as FieldFlag); } }
        public FieldExtendedEventSensorType SensorType { get { return (this.Fields[1] as FieldExtendedEventSensorType); } } //V3.13.06->Q  Changed from FieldEventSensorType to FieldExtendedEventSensorType
        public FieldFlag MessagingEnabledFlag   { get { return (this.Fields[2] as FieldFlag); } }
        public FieldTimeInterval LoggingInterval      { get { return (this.Fields[3] as FieldTimeInterval); } }
        public FieldTimeInterval MinMaxSampleInterval { get { return (this.Fields[4] as FieldTimeInterval); } }
        public FieldTimeInterval SMSDataInterval      { get { return (this.Fields[5] as FieldTimeInterval); } }
        public FieldFloat CalibrationFactor   { get { return (this.Fields[6] as FieldFloat); } }
        public FieldRateLoggingEnum RateLoggingEnumerator { get { return (this.Fields[7] as FieldRateLoggingEnum); } }
        /// <summary>
        /// The sensor index is limited by the selected sensor type.
        /// </summary>
        public FieldUInt8 SensorIndex { get { return (this.Fields[8] as FieldUInt8); } } // Must be in range c.f. Max_Range_FieldUInt8[(int)SensorType.Value] in FirmwareMaxSensorsPerEventSensorType.cs
        public FieldSMSMessageType SMSMessageType { get { return (this.Fields[9] as FieldSMSMessageType); } } //V3.23.05->G,T   Add SMS Message Type, 14/9/2012
        public FieldDataTypeEnum DataType { get { return (this.Fields[10] as FieldDataTypeEnum); } } //V3.23.05->G,T  Add SMS Data Fields, 14/9/2012
        public FieldUnits PerEventUnits { get { return (this.Fields[11] as FieldUnits); } } //V3.23.05->G,T  Add SMS Data Fields, 14/9/2012
        /// <summary>
        /// Logged units are kept apart from the SMS per-event units, so the two can differ.
        /// </summary>
        public FieldUnits LoggingUnits { get { return (this.Fields[12] as FieldUnits); } } //V3.24.02->J,?      Separate units for SMS Data Packets and Logged Data
        
        public ConfigureEventChannel(ChannelIndex index)
            : base("CEC", index)
        {
            this.Fields.Add(new FieldFlag());                    // 0 Enabled          d
            this.Fields.Add(new FieldExtendedEventSensorType()); // 1 EventType        , //V3.13.06->Q
            this.Fields.Add(new FieldFlag());                    // 2 Messaging        c
            this.Fields.Add(new FieldTimeInterval());            // 3 LogInterval      c
            this.Fields.Add(new FieldTimeInterval());            // 4 MinMaxInterval   c
            this.Fields.Add(new FieldTimeInterval());            // 5 SMSDataInterval  c
            this.Fields.Add(new FieldFloat());                   // 6 CalibrationFactor c    
            this.Fields.Add(new FieldRateLoggingEnum());         // 7 Flow Logging Type c                                  
            this.Fields.Add(new FieldUInt8());                   // 8 Index c
            // The default SMS message type for event channels is the flow report.
            this.Fields.Add(new FieldSMSMessageType(MessageTypeCode.Flow_10bit_report));// 9 SMS Message Type c
            this.Fields.Add(new FieldDataTypeEnum());             // 10  Data Type c
            this.Fields.Add(new FieldUnits());                    // 11  Units per event c
            this.Fields.Add(new FieldUnits());                    // 12  Units stored & logged
        }

        #region IVersionLimited Members
        /// <summary>
        /// The minimum version is set to XapConfig.WASTE_WATER_VERSION.
        /// </summary>
        private VersionInformation m_VersionInfo = new VersionInformation()
        {
            HasMin = true,
            MinVersion = XapConfig.WASTE_WATER_VERSION,
        };
        #endregion

    }
}
