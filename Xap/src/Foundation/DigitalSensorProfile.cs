/*
 * Describes the expected settings for a digital sensor with a name and index, and checks a
 * DigitalChannelConfiguration against them. Verify requires the sensor type, event type and sensor
 * index to match exactly. It compares each nullable setting only when that setting has a value, so
 * a null setting accepts any channel value. The first mismatch returns false.
 */
using System.Windows;
using System.Xml.Serialization;
using Xap.Foundation.Commands;
using Valmebex.Data;

namespace Xap.Foundation
{
    public class DigitalSensorProfile
    {
        public string Name { get; private set; }
        public short SensorIndex { get; private set; }


        /// <summary>
        /// A null value in any nullable property here means no requirement; Verify skips that
        /// comparison.
        /// </summary>
        public bool? UseVoltageDoubler { get; set; }
        public FlowSensor FlowType { get; set; }
        public DigitalSensorType SensorType { get; set; }
        public Valmebex.Data.EventType EventType { get; set; }
        public bool? CombineFlows { get; set; }
        public DataTypeEnum? DataType { get; set; }
        public bool? PoweredContinuously { get; set; }


        private DigitalSensorProfile()
        { 
        }

        public DigitalSensorProfile(string name, short index) : this()
        {
            this.Name = name;
            this.SensorIndex = index;
        }

        internal bool Verify(DigitalChannelConfiguration digitalChannelConfiguration)
        {
            if (this.SensorType != digitalChannelConfiguration.SensorType.DigitalSensorType)
            {
                return false;
            }

            // EventType is compared only against the channel's DigitalEventsA.
            if (this.EventType != digitalChannelConfiguration.SensorType.DigitalEventsA)
            {
                return false;
            }

            // For example, a null UseVoltageDoubler skips this check, while true fails against a
            // channel whose VoltageDoubler value is false.
            if (this.UseVoltageDoubler.HasValue && this.UseVoltageDoubler != digitalChannelConfiguration.VoltageDoubler.Value)
            {
                return false;
            }

            if (this.PoweredContinuously.HasValue && this.PoweredContinuously != digitalChannelConfiguration.ContinuousPower.Value)
            {
                return false;
            }

            if (this.CombineFlows.HasValue && this.CombineFlows != digitalChannelConfiguration.CombinePulseCounts.Value)
            {
                return false;
            }

            if (this.DataType.HasValue && this.DataType != digitalChannelConfiguration.DataTypeEnum.Value)
            {
                return false;
            }

            // The index is always compared, so an otherwise matching profile fails on a channel
            // with a different sensor index.
            if (this.SensorIndex != digitalChannelConfiguration.SensorIndex.Value)
            {
                return false;
            }

            return true;
        }

       
    }
}
