/*
 * Wraps the monitor contract obtained from the repository at construction and forwards setting
 * data and UI event data to it. Each forwarding method catches any exception, logs it under the
 * method's name and returns false. Callers therefore get one boolean for both a refused call and a
 * failed one, and never receive the exception.
 */
using System;
using Torritix.Client.Framework.Common;
using Torritix.UUE.CoreCommon.Monitor.Interfaces;
using Torritix.UUE.CoreCommon.Repositories;
using UiEventData = Torritix.Enterprise.Client.Framework.Contract.Monitor.UiEventData;
using SettingData = Torritix.Enterprise.Client.Framework.Contract.Monitor.SettingData;


namespace Torritix.UUE.CoreCommon.Monitor.Implementations
{
    public class MonitorRepository : IMonitorRepository
    {
        private readonly IRepository _repository;
        private readonly Torritix.Enterprise.Client.Framework.Contract.Monitor.IMonitor _monitor;
        private readonly ILog _log;

        /// <summary>
        /// A null repository or log throws ArgumentNullException. The monitor is fetched once here
        /// and reused by every call, so if it is null, each later call fails inside its try block
        /// and returns false.
        /// </summary>
        public MonitorRepository(IRepository repository, ILog log)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
            _log = log ?? throw new ArgumentNullException(nameof(log));
            _monitor = repository.GetConfiguration<Torritix.Enterprise.Client.Framework.Contract.Monitor.IMonitor>();
        }

        public bool PushSettingData(Torritix.Enterprise.Client.Framework.Contract.Monitor.SettingData settingData, string parentName = "")
        {
            try
            {
                return _monitor.PushSettingData(settingData, parentName);
            }
            catch (Exception e)
            {
                _log.Error("PushSettingData failed", e);
            }

            return false;
        }

        public bool RemoveSettingData(string name)
        {
            try
            {
                return _monitor.RemoveSettingData(name);
            }
            catch (Exception e)
            {
                _log.Error("RemoveSettingData failed",e);
            }

            return false;
        }

        public bool PushUiEventData(Torritix.Enterprise.Client.Framework.Contract.Monitor.UiEventData uiEventData)
        {
            try
            {
                return _monitor.PushUiEventData(uiEventData);
            }
            catch (Exception e)
            {
                _log.Error("PushUiEventData failed", e);
            }

            return false;
        }
    }
}
