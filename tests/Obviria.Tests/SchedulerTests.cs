using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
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

        [Fact]
        public void OneTimeEventExpiresOnceItsTimeHasPassed()
        {
            // The timer that runs the check needs the WinForms message window (Windows only): the check runs here as the
            // timer would run it, at a later time.
            var scheduler = Scheduler.GetScheduler(Path.Combine(Directory.CreateTempSubdirectory().FullName, "Scheduler.xml"));
            var expired = new List<SchedulerEventArgs>();
            scheduler.EventExpired += (_, e) => expired.Add(e);
            var time = DateTime.Now.AddHours(1);
            scheduler.RegisterOneTimeEvent("app", 7, time);
            MethodInfo check = scheduler.GetType().GetMethod("CheckEvents", BindingFlags.NonPublic | BindingFlags.Instance);

            check.Invoke(scheduler, new object[] { DateTime.Now });
            Assert.Empty(expired);

            check.Invoke(scheduler, new object[] { time.AddMinutes(1) });
            check.Invoke(scheduler, new object[] { time.AddMinutes(2) });
            Assert.Equal((EventID)7, Assert.Single(expired).ScheduledEvent.EventID);
            Assert.NotNull(scheduler.GetEvents("app").Single().LastTriggeredTime);
        }

        [Fact]
        public void EveryNumberOfDaysEventFirstExpiresOnItsCreationDay()
        {
            // Registered earlier in the day than its time of day, so the creation day is the first slot.
            var scheduler = Scheduler.GetScheduler(Path.Combine(Directory.CreateTempSubdirectory().FullName, "Scheduler.xml"));
            var expired = new List<SchedulerEventArgs>();
            scheduler.EventExpired += (_, e) => expired.Add(e);
            var now = DateTime.Now;
            var step = (TimeSpan.FromDays(1) - now.TimeOfDay) / 3;
            var time = TimeSpan.FromSeconds(Math.Floor((now.TimeOfDay + step).TotalSeconds));
            scheduler.RegisterEveryNumberOfDaysEvent("app", 9, 3, time);
            MethodInfo check = scheduler.GetType().GetMethod("CheckEvents", BindingFlags.NonPublic | BindingFlags.Instance);

            check.Invoke(scheduler, new object[] { now.Date + time + step });
            Assert.Equal((EventID)9, Assert.Single(expired).ScheduledEvent.EventID);
        }

        [Fact]
        public void GuidUInt32EventIDWithLargeSubIdRoundTrips()
        {
            IEventID id = new GuidUInt32EventID(new Guid("00000000-0000-0000-0000-0000000000ff"), uint.MaxValue);
            IEventID read = new GuidUInt32EventID();
            read.Translate(id.Translate());
            Assert.Equal(id.Translate(), read.Translate());
        }
    }
}
