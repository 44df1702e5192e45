/*
 * Models a TSYNC command with five fields in a fixed order: sync flag, days between syncs, days
 * until sync, ignore-DST flag and adjustment threshold. The threshold is forced to 5 both before
 * serializing and after parsing, so no other value is sent or kept. Each property setter puts the
 * new field object into Fields at the old object's position and then updates the backing field.
 * This keeps the property and the Fields entry as the same object.
 */
using Xap.Foundation.Commands.Fields;

namespace Xap.Foundation.Commands
{
    public class TimeSync : XapCommand
    {

        /// <summary>
        /// Each backing field is the same object that is added to Fields, so the order of the Add
        /// calls sets each field's position.
        /// </summary>
        FieldFlag m_DoSync = new FieldFlag(false);
        FieldInt16 m_DaysBetweenSync = new FieldInt16(30);
        FieldInt16 m_DaysUntilSync = new FieldInt16();
        FieldFlag m_IgnoreDST = new FieldFlag(true);
        FieldUInt8 m_AdjustmentThreshold = new FieldUInt8();

        // constructor.
        public TimeSync()
            : base("TSYNC", "#", "d")
        {
            // always keep parameters.
            m_DaysBetweenSync.Priority = FieldPriority.AlwaysNeverQuery;
            m_DoSync.Priority = FieldPriority.AlwaysNeverQuery;

            this.Fields.Add(m_DoSync);
            this.Fields.Add(m_DaysBetweenSync);
            this.Fields.Add(m_DaysUntilSync);
            this.Fields.Add(m_IgnoreDST);
            this.Fields.Add(m_AdjustmentThreshold);

            // This is set after the Add, but it is the same object, so the priority still applies
            // to the entry in Fields.
            m_AdjustmentThreshold.Priority = FieldPriority.AlwaysNeverQuery;

        }

        /// <summary>
        /// Override the ToString() function to ensure the adjustment threshold is always sent as 5.
        /// </summary>
        public override string ToString(CommandFormat format)
        {
            //Always set 5 as threshold
            if (m_AdjustmentThreshold.Value != 5)
                m_AdjustmentThreshold.Value = 5;

            return base.ToString(format);
        }

        protected override bool OnParse(string strCommand)
        {
            // The base parse runs first, so the reset below overwrites any parsed threshold; the
            // result still reports whether the base parse succeeded.
            bool success = base.OnParse(strCommand);

            if (m_AdjustmentThreshold.Value != 5)
                m_AdjustmentThreshold.Value = 5;

            return success;
        }

        #region Public Properties

        public FieldFlag DoSync
        {
            get
            {
                return m_DoSync;
            }
            set
            {
                // Replacing the field object also swaps it into Fields at the same position, so
                // serialization uses this one.
                this.Fields[this.Fields.IndexOf(m_DoSync)] = value;
                m_DoSync = value;
                NotifyPropertyChanged("DoSync");
            }
        }

        public FieldInt16 DaysBetweenSync
        {
            get
            {
                return m_DaysBetweenSync;
            }
            set
            {
                // IndexOf must look up the old object before the backing field is replaced, or the
                // old object would no longer be found.
                this.Fields[this.Fields.IndexOf(m_DaysBetweenSync)] = value;
                m_DaysBetweenSync = value;
                NotifyPropertyChanged("DaysBetweenSync");
            }
        }

        public FieldInt16 DaysUntilSync
        {
            get
            {
                return m_DaysUntilSync;
            }
            set
            {
                // Unlike DoSync and DaysBetweenSync, this setter and the two below raise no
                // property-change notification.
                this.Fields[this.Fields.IndexOf(m_DaysUntilSync)] = value;
                m_DaysUntilSync = value;
            }
        }

        public FieldFlag IgnoreDST
        {
            get
            {
                return m_IgnoreDST;
            }
            set
            {
                this.Fields[this.Fields.IndexOf(m_IgnoreDST)] = value;
                m_IgnoreDST = value;
            }
        }

        public FieldUInt8 AdjustmentThreshold
        {
            get
            {
                return m_AdjustmentThreshold;
            }
            set
            {
                // A replacement threshold object is still reset to 5 on the next ToString or
                // parse.
                this.Fields[this.Fields.IndexOf(m_AdjustmentThreshold)] = value;
                m_AdjustmentThreshold = value;
            }
        }

        #endregion

    }
}
