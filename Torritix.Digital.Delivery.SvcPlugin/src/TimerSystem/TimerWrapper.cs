using System.Timers;
using Torritix.Digital.Delivery.SvcPlugin.Interfaces;
using ITimer = Torritix.Digital.Delivery.SvcPlugin.Interfaces.ITimer;

namespace Torritix.Digital.Delivery.SvcPlugin.TimerSystem
{
    /// <summary>ITimer over System.Timers.Timer.</summary>
    public sealed class TimerWrapper : ITimer
    {
        private readonly Timer _timer;

        public TimerWrapper() : this(100) { }

        public TimerWrapper(double interval)
        {
            _timer = new Timer(interval);
            _timer.Elapsed += (sender, e) => Elapsed?.Invoke(this);
        }

        public event DDAElapsedEventHandler Elapsed;
        public bool AutoReset { get => _timer.AutoReset; set => _timer.AutoReset = value; }
        public bool Enabled { get => _timer.Enabled; set => _timer.Enabled = value; }
        public double Interval { get => _timer.Interval; set => _timer.Interval = value; }
        public void Close() => _timer.Close();
        public void Start() => _timer.Start();
        public void Stop() => _timer.Stop();
        public void Dispose() => _timer.Dispose();
    }

    public class TimerFactory : ITimerFactory
    {
        public ITimer GetTimer(double interval) => new TimerWrapper(interval);
    }
}
