/*
 * Keeps the items in a private List<T> and sends every change through OnContext, which runs it on
 * the calling thread when there is no context or hands it to the given SynchronizationContext.
 * Each change and the CollectionChanged event it raises therefore happen together on one thread.
 * Reads such as Count, the indexer getter, IndexOf, Contains and enumeration go straight to the
 * list and do not use the context. Add and AddRange share AddItem, which reports each item at the
 * index it was placed at.
 */
namespace Valmebex.MVVM
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Threading;

    /// <summary>
    /// A list that raises CollectionChanged on the SynchronizationContext it was given, so a view
    /// bound to it is told on its own thread. Each change and its event are sent to that context
    /// together; with no context both happen in place.
    /// </summary>
    public class ContextCollection<T> : IList<T>, INotifyCollectionChanged
    {
        private readonly List<T> m_Items = new List<T>();

        public ContextCollection(SynchronizationContext context)
        {
            this.Context = context;
        }

        public ContextCollection(SynchronizationContext context, IEnumerable<T> items)
            : this(context)
        {
            // The initial items are copied in directly, without the context and without raising
            // CollectionChanged.
            this.m_Items.AddRange(items);
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// The context the changes are raised on.
        /// </summary>
        public SynchronizationContext Context { get; private set; }

        public int Count
        {
            get { return this.m_Items.Count; }
        }

        public T this[int index]
        {
            get { return this.m_Items[index]; }
            set
            {
                this.OnContext(() =>
                {
                    // The old value is read inside the delegate, so the Replace event reports the
                    // item that was actually overwritten on the context thread.
                    var old = this.m_Items[index];
                    this.m_Items[index] = value;
                    this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, value, old, index));
                });
            }
        }

        bool ICollection<T>.IsReadOnly
        {
            get { return false; }
        }

        public virtual void Add(T item)
        {
            this.OnContext(() => this.AddItem(item));
        }

        /// <summary>
        /// Adds the items in order, one Add event each.
        /// </summary>
        public virtual void AddRange(IEnumerable<T> items)
        {
            // The whole loop is one Send, so no other change sent to the context can come between
            // the items; adding three items to an empty list raises Add at index 0, 1 and 2.
            this.OnContext(() =>
            {
                foreach (var item in items)
                    this.AddItem(item);
            });
        }

        public virtual void Insert(int index, T item)
        {
            this.OnContext(() =>
            {
                this.m_Items.Insert(index, item);
                this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
            });
        }

        public virtual bool Remove(T item)
        {
            // This is set inside the delegate and read afterwards, which works because both Send
            // and the no-context path finish before the return below.
            bool removed = false;
            this.OnContext(() =>
            {
                // Only the first equal item is removed; an item that is not found changes nothing
                // and raises no event.
                int index = this.m_Items.IndexOf(item);
                if (index >= 0)
                {
                    this.m_Items.RemoveAt(index);
                    removed = true;
                    this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
                }
            });
            return removed;
        }

        public virtual void RemoveAt(int index)
        {
            this.OnContext(() =>
            {
                var item = this.m_Items[index];
                this.m_Items.RemoveAt(index);
                this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
            });
        }

        public virtual void Clear()
        {
            this.OnContext(() =>
            {
                this.m_Items.Clear();
                // A Reset event carries no items, so listeners must read the whole collection
                // again.
                this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            });
        }

        public int IndexOf(T item)
        {
            return this.m_Items.IndexOf(item);
        }

        public bool Contains(T item)
        {
            return this.m_Items.Contains(item);
        }

        void ICollection<T>.CopyTo(T[] array, int arrayIndex)
        {
            this.m_Items.CopyTo(array, arrayIndex);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return this.m_Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        private void AddItem(T item)
        {
            this.m_Items.Add(item);
            // After the Add, Count - 1 is the new item's index: with two items already present,
            // the third is reported at index 2.
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, this.m_Items.Count - 1));
        }

        private void OnContext(System.Action change)
        {
            // Send blocks the caller until the delegate has run on the context, so the change is
            // done when the public method returns.
            if (this.Context == null)
                change();
            else
                this.Context.Send(s => change(), null);
        }

        private void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            var handler = this.CollectionChanged;
            if (handler != null)
                handler(this, e);
        }
    }
}
