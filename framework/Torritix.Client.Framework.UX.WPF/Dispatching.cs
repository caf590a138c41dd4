using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Torritix.Client.Framework.UX.WPF
{
    /// <summary>
    /// Runs work on the console's UI thread.
    /// </summary>
    public interface IDispatcherWrapper
    {
        void Invoke(Action action);

        Task InvokeAsync(Action action);
    }

    /// <summary>
    /// A timer that ticks on the console's UI thread.
    /// </summary>
    public interface IDispatcherTimerWrapper
    {
        event EventHandler Elapsed;

        void Start(TimeSpan interval);

        void Stop();
    }

    /// <summary>
    /// <see cref="IDispatcherWrapper"/> over a WPF dispatcher (the application's by default).
    /// </summary>
    public class DispatcherWrapper : IDispatcherWrapper
    {
        private readonly Dispatcher _dispatcher;

        public DispatcherWrapper(Dispatcher dispatcher = null)
        {
            _dispatcher = dispatcher ?? Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
        }

        public void Invoke(Action action) => _dispatcher.Invoke(action);

        public Task InvokeAsync(Action action) => _dispatcher.InvokeAsync(action).Task;
    }

    /// <summary>
    /// <see cref="IDispatcherTimerWrapper"/> over a WPF <see cref="DispatcherTimer"/>.
    /// </summary>
    public class DispatcherTimerWrapper : IDispatcherTimerWrapper
    {
        private readonly DispatcherTimer _timer = new DispatcherTimer();

        public DispatcherTimerWrapper()
        {
            _timer.Tick += (sender, e) => Elapsed?.Invoke(this, e);
        }

        public event EventHandler Elapsed;

        public void Start(TimeSpan interval)
        {
            _timer.Interval = interval;
            _timer.Start();
        }

        public void Stop() => _timer.Stop();
    }
}
