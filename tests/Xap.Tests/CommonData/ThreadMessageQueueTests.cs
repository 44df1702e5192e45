/*
 * Checks ThreadMessageQueue's ordering, dropping of duplicates, blocking Get across threads, and
 * its behaviour after Dispose.
 */
using System.Threading;
using DalleRex.CommonData;
using Xunit;

namespace Xap.Tests.CommonData
{
    public class ThreadMessageQueueTests
    {
        [Fact]
        public void MessagesComeOutInOrderAndADuplicateIsDropped()
        {
            ThreadMessageQueue<string> queue = new ThreadMessageQueue<string>();
            queue.Put("a");
            queue.Put("b");
            // The second "a" is dropped while the first is still queued, so Count is 2.
            queue.Put("a");

            Assert.Equal(2, queue.Count);
            // Peek(false) returns the head without removing it, so the next Get still returns "a".
            Assert.Equal("a", queue.Peek(false));
            Assert.Equal("a", queue.Get(false));
            Assert.Equal("b", queue.Get(false));
            // A non-blocking Get on an empty queue returns null.
            Assert.Null(queue.Get(false));
        }

        [Fact]
        public void BlockingGetWaitsForAnotherThreadsMessage()
        {
            ThreadMessageQueue<string> queue = new ThreadMessageQueue<string>();
            // The 200 ms delay makes sure Get(true) is already waiting when the message arrives.
            Thread writer = new Thread(() => { Thread.Sleep(200); queue.Put("late"); });
            writer.Start();

            Assert.Equal("late", queue.Get(true));
            writer.Join();
        }

        [Fact]
        public void DisposedQueueTakesNothingAndReleasesABlockedReader()
        {
            ThreadMessageQueue<string> queue = new ThreadMessageQueue<string>();
            string got = "unset";
            Thread reader = new Thread(() => got = queue.Get(true));
            reader.Start();
            // Gives the reader time to block in Get before the queue is disposed.
            Thread.Sleep(150);
            queue.Dispose();

            // The join is bounded at 2 s. The released reader gets null, and a Put after Dispose
            // leaves the queue empty.
            Assert.True(reader.Join(2000));
            Assert.Null(got);
            queue.Put("x");
            Assert.Equal(0, queue.Count);
        }
    }
}
