using System.Text;

namespace Xap.Foundation.Commands.Fields
{
    /// <summary>
    /// A fixed number of flags written as one character each, '1' for true and '0' otherwise,
    /// e.g. "1010000" for seven day flags.
    /// </summary>
    public class FieldMultiFlag : Field<bool?[]>
    {
        private readonly int m_Count;

        public FieldMultiFlag(int count)
        {
            m_Count = count;
            Value = new bool?[count];
            for (int i = 0; i < count; i++)
                Value[i] = false;
            AcceptChanges();
        }

        /// <summary>
        /// Changed when the lengths differ or any element differs.
        /// </summary>
        protected override bool OnHasChanges()
        {
            if (Value == null || OriginalValue == null)
                return Value != OriginalValue;

            if (Value.Length != OriginalValue.Length)
                return true;

            for (int i = 0; i < Value.Length; i++)
            {
                if (Value[i] != OriginalValue[i])
                    return true;
            }
            return false;
        }

        protected override string OnToString()
        {
            StringBuilder sb = new StringBuilder(m_Count);
            for (int i = 0; i < m_Count; i++)
            {
                sb.Append(Value != null && i < Value.Length && Value[i] == true ? '1' : '0');
            }
            return sb.ToString();
        }

        /// <summary>
        /// Text must hold exactly Count characters of '0' or '1'; anything else fails and leaves
        /// Value unchanged.
        /// </summary>
        protected override bool OnParse(string strField)
        {
            if (strField == null || strField.Length != m_Count)
                return false;

            bool?[] flags = new bool?[m_Count];
            for (int i = 0; i < m_Count; i++)
            {
                switch (strField[i])
                {
                    case '1':
                        flags[i] = true;
                        break;
                    case '0':
                        flags[i] = false;
                        break;
                    default:
                        return false;
                }
            }
            Value = flags;
            return true;
        }
    }
}
