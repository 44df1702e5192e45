/*
 * Models a data channel whose enabled state, units, data type and interval are read live from
 * logger command fields. DataChannelBase holds the name, the ChannelIndex and an Updated event,
 * and NotifyUpdate runs the OnUpdate hook before raising that event. FieldObservingDataChannel
 * adds four fields to a FieldCollection in a fixed order, reads them back by position, and calls
 * NotifyUpdate whenever the collection reports a field value change. DigitalDataChannel appends a
 * sensor type field and limits Enabled to channels whose sub channel and derived flag match a
 * configured sensor or event type.
 */
using System;
using Valmebex.Data;
using Xap.Foundation.Commands;
using Xap.Foundation.Commands.Fields;

namespace Xap.Foundation
{
    /// <summary>
    /// This represents a channel of data; either a single data channel from one logger, or an average
    /// of multiple data channels from different loggers.  Thus a new class is needed to abstract away this
    /// distinction.  
    /// </summary>
    public abstract class DataChannelBase
    {
        public abstract bool Enabled { get; }
        public abstract TimeInterval DataInterval { get; }
        public abstract UnitsEnum Units { get; }
        public abstract DataTypeEnum DataType { get; }

        public event EventHandler Updated;

        public string Name { get; set; }
        public ReadingsTypeEnum ReadingType { get; set; }

        public ChannelIndex Index { get; set; }

        public DataChannelBase(string name, ChannelIndex index, ReadingsTypeEnum readingType)
        {
            Name = name;
            Index = index;
        }

        /// <summary>
        /// OnUpdate runs first so a subclass can refresh its own state before Updated subscribers
        /// read it. The null check skips raising the event when nothing is subscribed.
        /// </summary>
        public void NotifyUpdate()
        {
            OnUpdate();
            if (Updated != null)
            {
                Updated(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Empty hook for subclasses, called by NotifyUpdate on every update ahead of the Updated
        /// event.
        /// </summary>
        public virtual void OnUpdate()
        {

        }
    }

    public class FieldObservingDataChannel : DataChannelBase
    {
        /// <summary>
        /// Positions follow the add order in the constructor: 0 units, 1 data type, 2 data
        /// interval, 3 enabled flag, and in DigitalDataChannel 4 sensor type. The accessors below
        /// cast by these positions, so reordering the adds breaks them.
        /// </summary>
        protected FieldCollection Fields = new FieldCollection();

        private FieldUnits UnitsField
        {
            get
            {
                return (FieldUnits)Fields[0];
            }
        }
        
        private FieldTimeInterval DataIntervalField
        {
            get
            {
                return (FieldTimeInterval)Fields[2];
            }
        }
        
        private FieldDataTypeEnum DataTypeField
        {
            get
            {
                return (FieldDataTypeEnum)Fields[1];
            }
        }
        
        private FieldFlag EnabledField
        {
            get
            {
                return (FieldFlag)Fields[3];
            }
        }

        public override TimeInterval DataInterval
        {
            get { return DataIntervalField.Value; }
        }

        public override UnitsEnum Units
        {
            get { return UnitsField.Value; }
        }

        public override DataTypeEnum DataType
        {
            get { return DataTypeField.Value; }
        }

        public override bool Enabled
        {
            get { return EnabledField.Value.Value; }
        }

        public FieldObservingDataChannel(ChannelIndex index, string name, ReadingsTypeEnum readingType, FieldFlag enabledFlag, FieldUnits units, FieldDataTypeEnum dataType, FieldTimeInterval dataInterval)
            :base(name, index, readingType)
        {
            ReadingType = readingType;
            Fields.Add(units);
            Fields.Add(dataType);
            Fields.Add(dataInterval);
            Fields.Add(enabledFlag);
            // Every value change the collection reports is relayed as NotifyUpdate, so Updated
            // fires for a change to any observed field.
            Fields.FieldValueChanged += new EventHandler<FieldValueChangedEventArgs>(m_Fields_FieldValueChanged);
        }

        private void m_Fields_FieldValueChanged(object sender, FieldValueChangedEventArgs e)
        {
            NotifyUpdate();
        }
    }

    public class DigitalDataChannel : FieldObservingDataChannel
    {
        public FieldDigitalType SensorType { get; set; }

        public override bool Enabled
        {
            get
            {
                // Both conditions must hold: the enabled flag is set and the sensor type is
                // configured for this sub channel.
                return base.Enabled && IsConfiguredForMeasurement();
            }
        }

        public DigitalDataChannel(ChannelIndex index, string name, ReadingsTypeEnum readingType, FieldFlag enabledFlag, FieldUnits units, FieldDataTypeEnum dataType, FieldTimeInterval dataInterval, FieldDigitalType sensorType) :
            base(index, name, readingType, enabledFlag, units, dataType, dataInterval)
        {
            SensorType = sensorType;
            // The sensor type is held in the property that IsConfiguredForMeasurement reads and is
            // also added as the fifth field.
            Fields.Add(sensorType);
        }

        /// <summary>
        /// Checks the digital channels sensor type to see if it has been configured to perform any measurement
        /// </summary>
        /// <returns>False if it has not been configured (e.g. DSB set to forward A), i.e no measurement to perform, otherwise true</returns>
        private bool IsConfiguredForMeasurement()
        {
            bool result = false;
            // Only sub channels A and B can yield true. With SubChannel.None the result stays
            // false, so such a channel is never Enabled.
            switch (Index.SubChannel)
            {
                case SubChannel.A:
                    // Derived channels check the configured event type for their sub channel
                    // instead of the sensor type.
                    if (Index.IsDerived)
                    {
                        result = SensorType.DigitalEventsA != Valmebex.Data.EventType.None;
                    }
                    else
                    {
                        result = SensorType.DigitalSensorType != DigitalSensorType.None;
                    }
                    break;
                case SubChannel.B:
                    if (Index.IsDerived)
                    {
                        result = SensorType.DigitalEventsB != Valmebex.Data.EventType.None;
                    }
                    else
                    {
                        // Sub channel B also counts as unconfigured when the sensor type is
                        // ForwardA.
                        result = SensorType.DigitalSensorType != DigitalSensorType.None && SensorType.DigitalSensorType != DigitalSensorType.ForwardA;
                    }
                    break;
            }

            return result;
        }
    }
}
