using System;
using System.IO;
using System.Linq;
using Torritix.Obviria.Scheduler;
using Xunit;

namespace Obviria.Tests
{
    public class SchedulerTests
    {
        [Fact]
        public void OneTimeEventIsKeptInTheXmlStore()
        {
            // Start() needs the WinForms message window (Windows only), so the store is checked here.
            var file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "Scheduler.xml");
            var scheduler = Scheduler.GetScheduler(file);
            Assert.Throws<ArgumentException>(() => scheduler.RegisterOneTimeEvent("app", 5, DateTime.Now.AddMinutes(-1)));

            var id = new GuidUInt32EventID(Guid.NewGuid(), 3);
            var time = DateTime.Now.AddHours(1);
            Assert.NotNull(scheduler.RegisterOneTimeEvent("app", id, time));

            var stored = Scheduler.GetScheduler(file).GetEvents("app").Single();
            Assert.Equal((EventID)id, stored.EventID);
            Assert.Equal(RecurrenceType.OneTimeOnly, stored.RecurrenceType);
            Assert.Equal(time.AddTicks(-(time.Ticks % TimeSpan.TicksPerSecond)), stored.ExactTime);
            Assert.Null(stored.LastTriggeredTime);
        }
    }
}
