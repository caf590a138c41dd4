/*
 * Raises UpdateMeterValues from a WPF dispatcher timer and passes back the key object given at
 * construction, so one handler can serve many meters. The timer is created stopped, and Start and
 * Stop switch it on and off. Ticks run on the thread whose dispatcher was current when the
 * instance was built.
 */
using System;
using System.Windows.Threading;
using AlriNo;

namespace QuavaviaAudioCommon
{
    public class MetersProcess
    {
        public delegate void UpdateMeterValuesDelegate(object meterValueType);
        public event UpdateMeterValuesDelegate UpdateMeterValues;

        private DispatcherTimer _meterValuesIsChangedTimer;

        private object _meterValueType;
        public MetersProcess(object meterValueType, int interval)
        {
            _meterValueType = meterValueType;
            _meterValuesIsChangedTimer = new System.Windows.Threading.DispatcherTimer();
            _meterValuesIsChangedTimer.Tick += new EventHandler(MeterValuesIsChangedTimer_Tick);
            // The interval is in milliseconds, so 30 gives about 33 ticks per second.
            _meterValuesIsChangedTimer.Interval = new TimeSpan(0, 0, 0, 0, interval);
        }
        ~MetersProcess()
        {
            _meterValuesIsChangedTimer.Tick -= new EventHandler(MeterValuesIsChangedTimer_Tick);
        }

        public void Start()
        {
            // Calling Start while the timer is already running does nothing.
            if (!_meterValuesIsChangedTimer.IsEnabled)
            {
                _meterValuesIsChangedTimer.Start();
            }
        }

        public void Stop()
        {
            _meterValuesIsChangedTimer.Stop();
        }

        private void MeterValuesIsChangedTimer_Tick(object sender, EventArgs e)
        {
            // Exceptions from subscribers are discarded, so the timer keeps ticking after a
            // handler fails.
            try
            {
                UpdateMeterValues?.Invoke(_meterValueType);
            }
            catch (Exception)
            {
            }
        }
    }
}
