/*
 * Keeps a collection of view models in which an item raising Closed removes itself through Remove.
 * Add, AddRange and Insert call OnAdd before the base operation to subscribe to Closed, and
 * Remove, Clear and RemoveAt call OnRemove first to unsubscribe.
 */
namespace Valmebex.MVVM
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    public class ViewModelCollection<T> : ContextCollection<T>
        where T : ViewModel
    {
        public ViewModelCollection(SynchronizationContext context)
            : base(context)
        {
        }

        public override void Add(T item)
        {
            this.OnAdd(item);
            base.Add(item);
        }

        public override void AddRange(IEnumerable<T> items)
        {
            // The sequence is materialized once, so the same items are hooked and then handed to
            // the base, rather than a lazy source being enumerated twice.
            var buffer = items.ToArray();
            foreach (var item in buffer)
                this.OnAdd(item);

            base.AddRange(buffer);
        }

        public override void Insert(int index, T item)
        {
            this.OnAdd(item);
            base.Insert(index, item);
        }

        public override bool Remove(T item)
        {
            this.OnRemove(item);
            return base.Remove(item);
        }

        public override void Clear()
        {
            foreach (var item in this)
                this.OnRemove(item);

            base.Clear();
        }

        public override void RemoveAt(int index)
        {
            var item = this[index];
            if (item != null)
                this.OnRemove(item);

            base.RemoveAt(index);
        }

        private void item_RequestingClose(object sender, System.EventArgs e)
        {
            this.Remove((T)sender);
        }

        protected virtual void OnAdd(T item)
        {
            // The Contains check stops a second subscription when an instance already in the
            // collection is added again.
            if (!this.Contains(item))
                item.Closed += item_RequestingClose;
        }

        protected virtual void OnRemove(T item)
        {
            item.Closed -= item_RequestingClose;
        }
    }
}
