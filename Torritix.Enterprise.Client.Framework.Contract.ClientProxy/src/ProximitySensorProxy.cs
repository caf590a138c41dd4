/*
 * Implements IProximitySensor by forwarding each member by string name to the inherited Execute,
 * choosing Execute<T> wherever a value, enum or Task comes back. The proxy keeps no state, so each
 * query such as GetSensorType or IsODSnoozeEnabled goes through Execute every time rather than
 * being cached.
 */
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.ProximitySensor;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using System.Threading.Tasks;

namespace Torritix.Enterprise.Client.Framework.Contract.ClientProxy
{
    internal sealed class ProximitySensorProxy : Proxy<IProximitySensor>, IProximitySensor, IContract
{
        public ProximitySensorProxy(ClientInfo clientInfo, ICommandRouter commandRouter)
            : base(clientInfo, commandRouter)
        {
        }

        public void SetOnboardingCompletionStatus(bool value)
        {
            // The flag goes across as the only argument and no result is read.
            Execute("SetOnboardingCompletionStatus", value);
        }

        public SensorType GetSensorType()
        {
            return Execute<SensorType>("GetSensorType");
        }

        public PlatformType GetPlatform()
        {
            return Execute<PlatformType>("GetPlatform");
        }

        public ServiceType GetService()
        {
            return Execute<ServiceType>("GetService");
        }

        public SensorCategory GetSensorCategory()
        {
            return Execute<SensorCategory>("GetSensorCategory");
        }

        public bool IsDPeMInstalled()
        {
            return Execute<bool>("IsDPeMInstalled");
        }

        public string GetDPeMPath()
        {
            return Execute<string>("GetDPeMPath");
        }

        public bool IsODSnoozeEnabled()
        {
            return Execute<bool>("IsODSnoozeEnabled");
        }

        public Task StopODSnooze()
        {
            // Execute<Task> is asked for a Task object and that object is handed back, so awaiting
            // the result waits on whatever Task Execute returns.
            return Execute<Task>("StopODSnooze");
        }

        /// <summary>
        /// Unlike StopODSnooze, this returns a bool synchronously from Execute&lt;bool&gt;.
        /// </summary>
        public bool StartODSnooze()
        {
            return Execute<bool>("StartODSnooze");
        }

        public SystemInfo GetSystemInfo()
        {
            return Execute<SystemInfo>("GetSystemInfo");
        }

        public void OnUserAction(ActionInfo actionInfo)
        {
            Execute("OnUserAction", actionInfo);
        }

        public PluginStateInfo GetPluginState()
        {
            return Execute<PluginStateInfo>("GetPluginState");
        }
    }
}
