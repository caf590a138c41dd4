/*
 * A disposable timer abstraction whose Elapsed handler receives only the sender, with settable
 * interval, auto-reset and enabled state.
 */
using System;

namespace Torritix.Digital.Delivery.SvcPlugin.Interfaces
{
    public delegate void DDAElapsedEventHandler(object sender);

    public  interface ITimer : IDisposable
    {
        event DDAElapsedEventHandler Elapsed;
        void Close();
        void Start();
        void Stop();
        bool AutoReset { get; set; }
        bool Enabled { get; set; }
        double Interval { get; set; }
    }
}
