/*
 * Keeps one MetersProcess timer per key object and funnels all their ticks into a single
 * UpdateMeterValues event that carries the key, so a subscriber can tell which meter is due. Add
 * creates a timer for a new key. The start and stop methods then switch one keyed timer or all of
 * them, and no member removes an entry.
 */
using System;
using System.Collections.Generic;
using AlriNo;

namespace QuavaviaAudioCommon
{
    class MetersProcessWrapper
    {
        public delegate void UpdateMeterValuesDelegate(object meterValueType);
        public event UpdateMeterValuesDelegate UpdateMeterValues;

        /// <summary>
        /// This is the default tick interval for Add, in milliseconds.
        /// </summary>
        const int MetersProcessDefaultInterval = 30;
        /// <summary>
        /// Each wrapper owns its own dictionary of timers, created in the constructor.
        /// </summary>
        Dictionary<object, MetersProcess> _metersProcess;

        public MetersProcessWrapper()
        {
            _metersProcess = new Dictionary<object, MetersProcess>();
        }

        public void Add(object meterValue, Int32 interval = MetersProcessDefaultInterval,bool startMeter=true)
        {
            try
            {
                // A repeated key is ignored. The existing timer keeps its interval and its running
                // state, and startMeter has no effect on it.
                if (!_metersProcess.ContainsKey(meterValue))
                {
                    MetersProcess metersProcess = new MetersProcess(meterValue, interval);
                    // Every owned timer reports through the same forwarding handler.
                    metersProcess.UpdateMeterValues += MetersProcess_UpdateMeterValues;
                    _metersProcess[meterValue] = metersProcess;
                    if (startMeter)
                    {
                        metersProcess.Start();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public void StartOrStopAllMetersProcess(bool bStart)
        {
            // The dictionary is assigned in the constructor.
            if (_metersProcess != null)
            {
                foreach (var metersProcess in _metersProcess)
                {
                    if (bStart)
                    {
                        metersProcess.Value.Start();
                    }
                    else
                    {
                        metersProcess.Value.Stop();
                    }
                }
            }
          
        }

        public void StartOrStopMetersProcess(object meterValueType, bool bStart)
        {
            // A key that was never added is ignored without error.
            if (_metersProcess.ContainsKey(meterValueType))
            {
                if (bStart)
                {
                    _metersProcess[meterValueType].Start();
                }
                else
                {
                    _metersProcess[meterValueType].Stop();
                }
            }
        }

        /// <summary>
        /// Re-raises a tick from any owned timer with the same key, so outside subscribers never
        /// attach to the individual timers.
        /// </summary>
        private void MetersProcess_UpdateMeterValues(object meterValueType)
        {
            UpdateMeterValues?.Invoke(meterValueType);
        }
    }
}
