using System.CodeDom;
using System.CodeDom.Compiler;
using System;
using System.Linq;
using System.Media;

namespace Valmebex.Collections
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
	
    /// <summary>
    /// Helpers that mirror changes of one observable list onto another list kept in the same order.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Handles a collection changed event (from an ObservableCollection).
        /// It also requires the destination collection that is bound to the source collection to be passed in.
        /// </summary>
        /// <param name="destination">The destination collection</param>
        public static void HandleCollectionChanged<T>(this IList<T> destination, NotifyCollectionChangedEventArgs e)
        {
            // Null item lists become empty arrays, so each case below can loop without null
            // checks.
            T[] newItems = e.NewItems != null ? e.NewItems.Cast<T>().ToArray() : new T[0];
            T[] oldItems = e.OldItems != null ? e.OldItems.Cast<T>().ToArray() : new T[0];

            // Actions not listed here, if any appear, leave the destination unchanged.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:

                    for (int i=0;i<newItems.Count();i++)
                    {
                        destination.Insert(e.NewStartingIndex + i, newItems[i]);
                    }
                    break;

                case NotifyCollectionChangedAction.Move:

                    for (int i = 0; i < newItems.Length; i++)
                    {
                        destination.Move<T>(e.OldStartingIndex, e.NewStartingIndex);
                    }
                    break;

                // Removing at the same index repeatedly removes a contiguous block, because each
                // removal shifts the later items down.
                case NotifyCollectionChangedAction.Remove:

                    for (int i = 0; i < oldItems.Count(); i++)
                    {
                        destination.RemoveAt(e.OldStartingIndex);
                    }

                    break;

                case NotifyCollectionChangedAction.Replace:

                    // Replace is applied only when the old and new counts match; otherwise the
                    // destination is left as it was.
                    if (newItems.Length == oldItems.Length)
                    {
                        for (int i = 0; i < newItems.Length; i++)
                        {
                            // The new item is inserted before the old one, which the insert
                            // moves one place on, is removed.
                            destination.Insert(e.OldStartingIndex + i, newItems[i]);
                            destination.RemoveAt(e.OldStartingIndex + i + 1);
                        }
                    }

                    break;

                case NotifyCollectionChangedAction.Reset:

                    // For Reset, the destination is cleared and then refilled only from NewItems,
                    // which is often null for Reset, leaving the destination empty.
                    destination.Clear();
                    foreach (var item in newItems)
                    {
                        destination.Add(item);
                    }

                    break;
            }
        }

        /// <summary>
        /// Left to Right insertion bias
        /// </summary>
        public static void Move<T>(this IList<T> list, int startIndex, int destinationIndex)
        {
            // Moving forward inserts before removing, so the item goes in one place after
            // destinationIndex. For example, moving from 0 to 3 in [a,b,c,d] gives [b,c,d,a].
            if (startIndex < destinationIndex)
            {
                list.Insert(destinationIndex + 1, list[startIndex]);
                list.RemoveAt(startIndex);
            }
            else if (startIndex > destinationIndex)
            {
                // Moving backward removes first, so destinationIndex is the item's final position.
                // Equal indices do nothing.
                T v = list[startIndex];
                list.RemoveAt(startIndex);
                list.Insert(destinationIndex, v);
            }
        }
    }
}
