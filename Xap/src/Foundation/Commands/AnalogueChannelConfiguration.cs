using System;
using Xap.Foundation.Commands.Fields;
using Valmebex;

//The "Usage" paragraphs in the comments in this file reflect how commands should be used as of the date
//indicated by the main XAP version number for this Xap firmware file, so if you want to change usages in any of them,
//please check the most recent main XAP version in Changelog.txt and verify that it has not changed.
//If it has then please consider whether to alter the appropriate "Vn.n.nn->" comment to reflect the new date.

namespace Xap.Foundation.Commands
{
    //V3.13.07->Q       Analogue channel configuration for analogue sensors
    //V3.23.05->G,T     Analogue Channel Command             AChi#d(Enable)(Type)(SR)(MessagingEnabled)(LogInt)(ELogInt)(EnvLogInt)(SMInt)(User Offset)(Auto Cal Offset)(E0)(E1)(P0)(P1)(SensorIndex) cccjccd 11/09/2012 03:33:39 192
    //V3.28.58->CA      Add Signal Loss Threshold.   AChi#d(Enable)(Type)(SR)(MessagingEnabled)(LogInt)(ELogInt)(EnvLogInt)(SMInt)(User Offset)(Auto Cal Offset)(E0)(E1)(P0)(P1)(SensorIndex)(SMSMessageType) 12/04/2013 03:09:50 190 
    //V3.28.58->CA      Add Data Type and Units      AChi#d(Enable)(Type)(SR)(MessagingEnabled)(LogInt)(ELogInt)(EnvLogInt)(SMInt)(User Offset)(Auto Cal Offset)(E0)(E1)(P0)(P1)(SensorIndex)(SMSMessageType)(DataType)(Units) v 16/04/2013 12:40:44 189
    public class AnalogueChannelConfiguration : ChannelConfigCommand
    {
        /// <summary>
        /// The data type is set to Average after the fields are added; the code's own comment says
        /// tests depend on this default.
        /// </summary>
        public AnalogueChannelConfiguration(int channelnumber)
            : base("ACC", channelnumber)
        {
            //Fields need to be added in the order listed on the LCD or as specified in the Command Document
            this.Fields.Add(new FieldFlag());                               // 0 Enabled
            this.Fields.Add(new FieldAnalogSensorType());                   // 1 Sensor Type
            this.Fields.Add(new FieldFlag());                               // 2 Supply Power
            this.Fields.Add(new FieldFlag());                               // 3 Messaging Enabled
            this.Fields.Add(new FieldTimeInterval());                       // 4 Sampling Period
            this.Fields.Add(new FieldTimeInterval());                       // 5 Logging Interval
            this.Fields.Add(new FieldTimeInterval());                       // 6 Envelope Logging Interval
            this.Fields.Add(new FieldTimeInterval());                       // 7 SMS Interval
            // User Offset is built with float.MinValue and E0 with 0, unlike the other float
            // fields, which take no argument.
            this.Fields.Add(new FieldFloat(float.MinValue));                // 8 User Offset
            this.Fields.Add(new FieldFloat());                              // 9 Auto Cal Offset
            this.Fields.Add(new FieldFloat(0));                             //10 E0
            this.Fields.Add(new FieldFloat());                              //11 E1
            this.Fields.Add(new FieldFloat());                              //12 P0
            this.Fields.Add(new FieldFloat());                              //13 P1
            this.Fields.Add(new FieldUInt8());                              //14 Sensor Index
            this.Fields.Add(new FieldSMSMessageType(MessageTypeCode.Generic_10bit_report));//15 SMS Message Type
            this.Fields.Add(new FieldDataTypeEnum());                       //16 Data Type
            this.Fields.Add(new FieldUnits());                              //17 Units
            // The shadow-channel flag is read-only, so it is read from the logger but not written
            // back.
            this.Fields.Add(new FieldFlag(false)                            //18 Is Shadow Channel
            { Priority = FieldPriority.ReadOnly });

            this.DataTypeEnum.Value = Valmebex.Data.DataTypeEnum.Average; // set the value to the default value for analogue channels. If you don't then some tests will fail
        }


        /// <summary>
        /// If the channel and its messaging are enabled and the messages use
        /// the Average DataTypeEnum, mGy/h as Units and a 15 minute SMSDataInterval,
        /// then they can be compressed
        /// </summary>
        /// <returns></returns>
        public bool CanSMSMessagesCompress()
        {
            // All five conditions must hold: a 15-minute SMS interval, Average data, mGy/h units,
            // channel enabled and messaging enabled.
            if (this.SMSDataInterval.Value == TimeInterval.FIFTEEN_MIN &&
                this.DataTypeEnum.Value == Valmebex.Data.DataTypeEnum.Average &&
                this.Units.Value == Valmebex.Data.UnitsEnum.Milligray_Per_Hour && //V3.38.04
                this.Enabled.Value.Value == true &&
                this.MessagingEnabled.Value.Value == true)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        #region Overrides to invalidate inheritted new fields

        /// <summary>
        /// These indices must follow the order of the Fields.Add calls in the constructor.
        /// </summary>
        public override FieldFlag Enabled { get { return this.Fields[0] as FieldFlag; } }
        public FieldAnalogSensorType SensorType { get { return this.Fields[1] as FieldAnalogSensorType; } }
        public FieldFlag SupplyPower { get { return this.Fields[2] as FieldFlag; } }
        public override FieldFlag MessagingEnabled { get { return this.Fields[3] as FieldFlag; } }
        public override FieldTimeInterval SampleInterval { get { return this.Fields[4] as FieldTimeInterval; } }
        public override FieldTimeInterval LogInterval { get { return this.Fields[5] as FieldTimeInterval; } }
        public override FieldTimeInterval MinMaxSampleInterval { get { return this.Fields[6] as FieldTimeInterval; } }
        public override FieldTimeInterval SMSDataInterval { get { return this.Fields[7] as FieldTimeInterval; } }
        public FieldFloat UserOffset { get { return this.Fields[8] as FieldFloat; } }
        public FieldFloat AutoCalOffset { get { return this.Fields[9] as FieldFloat; } }
        public FieldFloat ParameterE0 { get { return this.Fields[10] as FieldFloat; } }
        public FieldFloat ParameterE1 { get { return this.Fields[11] as FieldFloat; } }
        public FieldFloat ParameterP0 { get { return this.Fields[12] as FieldFloat; } }
        public FieldFloat ParameterP1 { get { return this.Fields[13] as FieldFloat; } }
        public FieldUInt8 SensorIndex { get { return this.Fields[14] as FieldUInt8; } }
        //V3.23.05->G,T   Add SMS Message Type, 14/9/2012
        public override FieldSMSMessageType SMSMessageType { get { return this.Fields[15] as FieldSMSMessageType; } }
        public override FieldDataTypeEnum DataTypeEnum { get { return this.Fields[16] as FieldDataTypeEnum; } }
        public override FieldUnits Units { get { return this.Fields[17] as FieldUnits; } }
        public override FieldFlag IsShadowChannel { get { return this.Fields[18] as FieldFlag; } }

        #endregion
    }
}
