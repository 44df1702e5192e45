/*
 * Packs a digital channel's event flags and sensor type into one byte, with the event flags in the
 * high four bits and the sensor type in the low four. Setting either part, or either channel's
 * edge events, updates the cached enums and rebuilds the byte through SetValue. Parsing works the
 * other way: it splits the byte back into the cached enums before storing it.
 */
using System;

namespace Xap.Foundation.Commands.Fields
{
    public class FieldDigitalType : Field<byte>
    {
        #region Members
        /// <summary>
        /// These cached parts and the base byte must agree; every setter here and OnParse keep them
        /// in step.
        /// </summary>
        private DigitalSensorType m_digitalSensorType;
        private DigitalEventType m_digitalEvents;
        #endregion

        #region Properties
        public DigitalEventType DigitalEvents
        {
            get { return m_digitalEvents; }
            set 
            {
                m_digitalEvents = value;
                SetValue();
            }
        }

        public DigitalSensorType DigitalSensorType
        {
            get { return m_digitalSensorType; }
            set {
                m_digitalSensorType = value;
                SetValue();
            }
        }

        public bool CanUseEventsOnA
        {
            // Depends on enum ordering: channel A allows events for sensor types up to and
            // including WET_DRY_TYPE, channel B only for types below it.
            get { return (m_digitalSensorType <= DigitalSensorType.WET_DRY_TYPE); }
        }

        public bool CanUseEventsOnB
        {
            get { return (m_digitalSensorType < DigitalSensorType.WET_DRY_TYPE); }
        }

        public Valmebex.Data.EventType DigitalEventsA
        {
            get 
            {
                // Maps channel A's falling and rising flags onto the general EventType flags;
                // channel B's bits are ignored here.
                Valmebex.Data.EventType e = Valmebex.Data.EventType.None;
                if((m_digitalEvents & DigitalEventType.FallingEdgeA) == DigitalEventType.FallingEdgeA)
                    e |= Valmebex.Data.EventType.FallingEdge;
                if((m_digitalEvents & DigitalEventType.RisingEdgeA) == DigitalEventType.RisingEdgeA)
                    e |= Valmebex.Data.EventType.RisingEdge;
                return e;
            }
            set 
            {
                DigitalEventType e = DigitalEventType.None;
                if((value & Valmebex.Data.EventType.FallingEdge) == Valmebex.Data.EventType.FallingEdge)
                    e |= DigitalEventType.FallingEdgeA;
                if((value & Valmebex.Data.EventType.RisingEdge) == Valmebex.Data.EventType.RisingEdge)
                    e |= DigitalEventType.RisingEdgeA;

                // Mask 12 keeps only the B bits, so replacing A's edges leaves B's untouched; the
                // next line ORs in the new A bits.
                m_digitalEvents = (DigitalEventType)((byte)m_digitalEvents & 12); // clear out A bits
                m_digitalEvents = (DigitalEventType)((byte)m_digitalEvents | (byte)e);
                SetValue();
            }
        }

        public Valmebex.Data.EventType DigitalEventsB
        {
            get
            {
                Valmebex.Data.EventType e = Valmebex.Data.EventType.None;
                if ((m_digitalEvents & DigitalEventType.FallingEdgeB) == DigitalEventType.FallingEdgeB)
                    e |= Valmebex.Data.EventType.FallingEdge;
                if ((m_digitalEvents & DigitalEventType.RisingEdgeB) == DigitalEventType.RisingEdgeB)
                    e |= Valmebex.Data.EventType.RisingEdge;
                return e;
            }
            set
            {
                DigitalEventType e = DigitalEventType.None;
                if ((value & Valmebex.Data.EventType.FallingEdge) == Valmebex.Data.EventType.FallingEdge)
                    e |= DigitalEventType.FallingEdgeB;
                if ((value & Valmebex.Data.EventType.RisingEdge) == Valmebex.Data.EventType.RisingEdge)
                    e |= DigitalEventType.RisingEdgeB;

                // Mask 3 keeps only the A bits, mirroring the A setter.
                m_digitalEvents = (DigitalEventType)((byte)m_digitalEvents & 3); // clear out B bits
                m_digitalEvents = (DigitalEventType)((byte)m_digitalEvents | (byte)e);
                SetValue();
            }
        }

        #endregion  

        #region Constructors

        public FieldDigitalType()
            : base()
        {
            this.Value = 0;
            AcceptChanges();
        }

        #endregion

        #region Methods
        private void SetValue()
        {
            // Example: event flags 6 and sensor type 1 give 6 << 4 | 1 = 97. Event flags above 15
            // push the result past 255, and Convert.ToByte then throws OverflowException.
            Value = Convert.ToByte((byte)m_digitalEvents << 4 | (byte)m_digitalSensorType);
            NotifyPropertyChanged("DigitalEvents");
            NotifyPropertyChanged("DigitalSensorType");
        }
        #endregion

        #region Methods Override

        protected override bool OnParse(string strField)
        {
            bool blnParseSuccessful = true;

            try
            {
                // Only decimal text from 0 to 255 is accepted; anything else throws and is
                // reported as a failed parse, leaving the field unchanged.
                byte bvalue = Convert.ToByte(strField, 10);
                //Encapsulate the values
                SetEnumValues(bvalue);
                this.Value = bvalue;
            }
            catch
            {
                blnParseSuccessful = false;
            }

            return blnParseSuccessful;
        }

        private void SetEnumValues(byte bvalue)
        {
            // Takes the high four bits as the event flags; for 97 this gives 6, and the low four
            // bits below give sensor type 1.
            byte lowerVal = (byte)((bvalue & 0xF0) >> 4);
            m_digitalEvents = (DigitalEventType)lowerVal;

            byte upperVal = (byte)(bvalue & 0x0F);
            m_digitalSensorType = (DigitalSensorType)upperVal;

            NotifyPropertyChanged("DigitalEvents");
            NotifyPropertyChanged("DigitalSensorType");
        }

        protected override string OnToString()
        {
            string strField = string.Empty;

            strField += Value.ToString();

            return strField;
        }

        protected override bool OnHasChanges()
        {
            return !(Value == OriginalValue);
        }
        #endregion
    }
}
