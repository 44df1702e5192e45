using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Xap.Foundation
{
    /// <summary>
    /// Types nullable bool list that can enumerate against normal bool and itself.
    /// </summary>
    /// <seealso cref="System.Collections.Generic.IEnumerable" />
    /// <seealso cref="System.Collections.Generic.IEquatable" />
    public class NullableBoolList : List<bool?>, IEquatable<IEnumerable<bool?>>
    {
        public NullableBoolList(IEnumerable<bool?> items) : base(items)
        {
        }

        public NullableBoolList()
        {
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            IList<bool?> target = null;
            // Check if comparing two NullableBoolLists otherwise check if comparing against regular bool array
            if (obj is NullableBoolList)
            {
                target = obj as NullableBoolList;
            }
            else if (obj is IEnumerable<bool>)
            {
                target = new NullableBoolList();
                target = (obj as IEnumerable<bool>).Select(p => new bool?(p)).ToList();
            }
            else return false;

            if (this.Count != target.Count()) return false;

            for (int k = 0; k < this.Count; k++)
            {
                if (!EqualsIndeterminate(this[k], target[k])) return false;
            }

            return true;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            int hash = 17;
            foreach (var item in this)
            {
                hash = (hash * 29) + item.GetHashCode();
            }
            return hash;
        }

        private static bool EqualsIndeterminate(bool? item, bool? compareItem)
        {
            if (!item.HasValue || !compareItem.HasValue) return true; //Don't compare these values because one or more are null.
            else return item.Value == compareItem.Value; // Standard comparison on bools to determine true matches.
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(this.Count);

            sb.Append("'");
            for (int k = 0; k < this.Count; k++)
            {
                if (this[k] == true) sb.Append("1");
                else if (this[k] == false) sb.Append("0");
                else sb.Append("?");
            }
            sb.Append("'");

            return sb.ToString();
        }



        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other">other</paramref> parameter; otherwise, false.
        /// </returns>
        public bool Equals(IEnumerable<bool?> other)
        {
            return this.Equals(other == null ? null : (object)new NullableBoolList(other));
        }
    }
}
