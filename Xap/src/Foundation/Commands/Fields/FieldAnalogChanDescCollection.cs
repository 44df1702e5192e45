/*
 * Holds a sequence of analogue channel descriptors that travels as one string, one character per
 * channel. Parsing rebuilds the list from the text, serialising joins each descriptor's text back
 * together, and both change tracking and accepting changes are passed on to the descriptors.
 */
using System.Collections.Generic;

namespace Xap.Foundation.Commands.Fields
{
    public class FieldAnalogChanDescCollection : Field<List<FieldAnalogChannelDescriptor>>
    {
        #region Members
        private List<FieldAnalogChannelDescriptor> m_analogueTypes = new List<FieldAnalogChannelDescriptor>();
        #endregion

        #region Constructors
        public FieldAnalogChanDescCollection() 
            : base()
        {
        }
        #endregion

        #region Properties

        /// <summary>
        /// Returns the live list, so changes a caller makes to it change this field directly.
        /// </summary>
        public List<FieldAnalogChannelDescriptor> Channels
        {
            get { return m_analogueTypes; }
        }

        /// <summary>
        /// Gives the serialised text rather than the list, built fresh on each read.
        /// </summary>
        public string Value
        {
            get { return OnToString(); }
        }
        #endregion

        #region Protected Methods
        protected override bool OnHasChanges()
        {
            // True as soon as any descriptor reports a change; an empty list reports none.
            bool blnChanged = false;

            m_analogueTypes.ForEach((field) =>
            {
                if (field.IsChanged)
                    blnChanged = true;
            });
            
            return blnChanged;
        }

        protected override string OnToString()
        {
            string strField = string.Empty;
            m_analogueTypes.ForEach((field) =>
            {
                strField += field.ToString(false);
            });
            return strField;
        }

        protected override bool OnParse(string strField)
        {
            // Clearing first makes each parse replace the previous descriptors; for example "P3"
            // yields two descriptors and an empty string yields an empty list. Each descriptor's
            // own parse result is not checked, so this method returns true whenever it completes.
            m_analogueTypes.Clear();
            for (int x = 0; x < strField.Length; x++)
            {
                FieldAnalogChannelDescriptor fieldAnalogueChannelDescriptor = new FieldAnalogChannelDescriptor();
                fieldAnalogueChannelDescriptor.Parse(strField.Substring(x, 1));
                m_analogueTypes.Add(fieldAnalogueChannelDescriptor);
            }
            return true;
        }

        protected override void OnAcceptChanges()
        {
            m_analogueTypes.ForEach((desc) =>
            {
                desc.AcceptChanges();
            });
        }
        #endregion
    }
}
