/*
 * Tests for general-purpose helpers: keeping a plain list in step with collection change events,
 * and running coroutine steps one after another. The mirror list copies its source and must match
 * it after adds, moves, removals and replacements. The coroutine tests check the order of steps
 * and that a step which throws does not report completion.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Threading;
using Valmebex.Collections;
using Valmebex.Threading;
using Valmebex.Utilities;
using Xunit;

namespace Xap.Tests.ValmebexLibrary
{
    /// <summary>
    /// The helpers the program rests on: list mirroring, coroutines.
    /// </summary>
    public class UtilitiesTests
    {
        [Fact]
        public void HandleCollectionChangedMirrorsEveryChange()
        {
            var source = new List<string> { "a", "b" };
            var mirror = new List<string>(source);

            // Several items added at once land in order at the given index.
            var added = new List<string> { "x", "y" };
            source.InsertRange(1, added);
            // This Add event for two items at index 1 must insert "x" and "y" together, giving a,
            // x, y, b.
            mirror.HandleCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, added, 1));
            Assert.Equal(source, mirror);

            var observable = new ObservableCollection<string>(source);
            observable.CollectionChanged += (s, e) => mirror.HandleCollectionChanged(e);
            // Traced: [a,x,y,b] → Move → [b,a,x,y] → RemoveAt → [b,x,y] → replace → [z,x,y] → Move
            // → [x,y,z] → Add → [x,y,z,x] → replace → [x,y,z,w]. Because of the duplicate "x", the
            // last replace must work by index and not by value.
            observable.Move(3, 0);
            observable.RemoveAt(1);
            observable[0] = "z";
            observable.Move(0, 2);
            observable.Add("x");
            observable[3] = "w";
            Assert.Equal(observable, mirror);
        }

        [Fact]
        public void CoroutineRunsStepsInOrder()
        {
            var order = new List<int>();
            var done = new ManualResetEvent(false);
            Coroutine.Start(Steps(order, done), null);
            // The wait is capped at 10 s so a stalled coroutine fails the test instead of blocking
            // it.
            Assert.True(done.WaitOne(10000));
            Assert.Equal(new[] { 1, 2, 3 }, order);
        }

        [Fact]
        public void StepThatThrowsStopsTheCoroutineWithoutAnEscapingException()
        {
            // A coroutine runs each step on a thread-pool thread, where an escaping exception ends the program.
            ISubroutine step = Coroutine.Get(() => { throw new InvalidOperationException("step 1"); });
            bool completed = false;
            step.Completed += (s, e) => completed = true;
            step.Execute();
            // A step that throws does not raise Completed, and the exception does not reach the
            // caller.
            Assert.False(completed);
        }

        private static IEnumerator<ISubroutine> Steps(List<int> order, ManualResetEvent done)
        {
            // The first step sleeps for 50 ms, so if later steps did not wait for it, 2 would be
            // recorded before 1.
            yield return Coroutine.Get(() => { Thread.Sleep(50); order.Add(1); });
            yield return Coroutine.Get(() => order.Add(2));
            yield return Coroutine.Get(() => { order.Add(3); done.Set(); });
        }
    }
}
