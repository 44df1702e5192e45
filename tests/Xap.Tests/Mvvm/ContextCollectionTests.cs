/*
 * Checks that ContextCollection makes each change and raises CollectionChanged through the
 * SynchronizationContext it was given, or on the calling thread when it has none. Also checks that
 * ViewModelCollection drops an item when it closes and stops watching it once removed.
 * ThreadContext runs each Send on a new thread and joins it. Each call therefore still finishes
 * before returning, while the handler runs on a different thread.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading;
using Valmebex.MVVM;
using Xunit;

namespace Xap.Tests.Mvvm
{
    public class ContextCollectionTests
    {
        /// <summary>
        /// Runs each sent callback on a thread of its own, as a UI dispatcher would run it on its
        /// thread.
        /// </summary>
        class ThreadContext : SynchronizationContext
        {
            /// <summary>
            /// These are the ids of the threads Send started; every thread the handler ran on must
            /// be among them.
            /// </summary>
            public readonly List<int> Threads = new List<int>();

            public override void Send(SendOrPostCallback d, object state)
            {
                var thread = new Thread(() => d(state));
                Threads.Add(thread.ManagedThreadId);
                thread.Start();
                // Join keeps Send synchronous, as SynchronizationContext.Send expects, so each
                // list call has finished its change when it returns.
                thread.Join();
            }
        }

        [Fact]
        public void ChangesAreMadeAndRaisedOnTheContext()
        {
            var context = new ThreadContext();
            var list = new ContextCollection<string>(context, new[] { "a" });
            var seen = new List<string>();
            var threads = new List<int>();
            list.CollectionChanged += (s, e) =>
            {
                threads.Add(Thread.CurrentThread.ManagedThreadId);
                // A Reset carries no items, so an empty text takes the item's place.
                var item = e.Action == NotifyCollectionChangedAction.Reset ? "" : (string)(e.NewItems ?? e.OldItems)[0];
                int index = e.Action == NotifyCollectionChangedAction.Remove ? e.OldStartingIndex : e.NewStartingIndex;
                // Count is read inside the handler, so each entry shows the size after the change:
                // adding b to the one-item list gives "Add b 1 of 2".
                seen.Add(e.Action + " " + item + " " + index + " of " + list.Count);
            };

            list.AddRange(new[] { "b", "c" });
            list.Insert(0, "z");
            Assert.True(list.Remove("b"));
            Assert.False(list.Remove("q"));
            list.RemoveAt(0);
            Assert.Equal(new[] { "a", "c" }, list);
            list.Clear();

            // AddRange raises one Add per item rather than a single range event, removing a
            // missing item raises nothing, and Clear raises Reset with index -1.
            Assert.Equal(new[]
            {
                "Add b 1 of 2", "Add c 2 of 3", "Add z 0 of 4", "Remove b 2 of 3", "Remove z 0 of 2", "Reset  -1 of 0"
            }, seen);
            Assert.All(threads, t => Assert.Contains(t, context.Threads));
        }

        [Fact]
        public void WithoutContextChangesAreRaisedInPlace()
        {
            // With a null context, changes run on the caller's thread.
            var list = new ContextCollection<int>(null);
            int thread = -1;
            list.CollectionChanged += (s, e) => thread = Thread.CurrentThread.ManagedThreadId;

            list.Add(1);
            Assert.Equal(Thread.CurrentThread.ManagedThreadId, thread);
        }

        class Item : ViewModel { }

        [Fact]
        public void ViewModelCollectionDropsAnItemThatCloses()
        {
            var list = new ViewModelCollection<Item>(new ThreadContext());
            var first = new Item();
            var second = new Item();
            list.AddRange(new[] { first, second });

            first.Close();
            Assert.Equal(new[] { second }, list);

            // Once removed, the item is no longer watched: adding it again elsewhere and closing
            // it leaves this collection alone.
            list.Remove(second);
            list.Add(first);
            second.Close();
            // Closing second must leave the list alone; executing first's CloseCommand then
            // removes first, so the list ends empty.
            first.CloseCommand.Execute(null);
            Assert.Empty(list);
        }
    }
}
