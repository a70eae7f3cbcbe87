/*
 * Checks that an AsyncBarrier over two senders passes exactly one notice to its receiver, and only
 * once every input has sent, however often one input sends first.
 */
using Game.Services;
using Xunit;

namespace Game.Tests
{
    // ServiceContext waits on an AsyncBarrier of its async services before the main menu shows.
    public class AsyncBarrierTests
    {
        class Input : AbstractSender { }

        class Counter : IReceiver
        {
            /// <summary>
            /// Counts OnReceive calls, so the test can see how many notices the barrier passed on.
            /// </summary>
            public int count;
            public void OnReceive(ISender sender) { count++; }
        }

        [Fact]
        public void SendsOnceAfterEveryInputHasSent()
        {
            var a = new Input();
            var b = new Input();
            var barrier = new AsyncBarrier(new ISender[] { a, b });
            var done = new Counter();
            barrier.AddReceiver(done);

            a.Send();
            // A repeat send from an input already heard neither fires the barrier nor takes the
            // pending count below 1.
            a.Send();
            Assert.Equal(0, done.count);
            Assert.Equal(1, barrier.CountPendingInputs);

            b.Send();
            Assert.Equal(1, done.count);
            Assert.False(barrier.HasPendingInputs);
        }
    }
}
