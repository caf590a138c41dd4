using System;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Obviria.FrameworkCore.Threading;
using Xunit;

namespace Obviria.Tests
{
    public class FrameworkCoreThreadingTests
    {
        [Fact]
        public async Task TryEnterWhileHeldLeavesQueuedWaiterOut()
        {
            var objLock = new LockAsync();
            var held = await objLock.EnterAsync();
            var queued = objLock.EnterAsync();

            Assert.Null(await objLock.TryEnterAsync());
            await Task.Delay(200);
            Assert.False(queued.IsCompleted);

            held.Dispose();
            (await queued.WaitAsync(TimeSpan.FromSeconds(5))).Dispose();
        }

        [Fact]
        public async Task ResetRightAfterSetLeavesEventUnset()
        {
            var objEvent = new ManualResetEventAsync();
            objEvent.Set();
            objEvent.Reset();

            await Task.Delay(200);
            Assert.False(objEvent.EventAsync().IsCompleted);
        }

        [Fact]
        public async Task AsCancellablePassesOnFaultOfInputTask()
        {
            var failing = Task.FromException(new InvalidOperationException());

            await Assert.ThrowsAsync<InvalidOperationException>(() => failing.AsCancellable(CancellationToken.None, TimeSpan.FromSeconds(1)));
        }
    }
}
