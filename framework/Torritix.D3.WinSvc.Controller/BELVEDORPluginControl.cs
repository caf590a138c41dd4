using System.ComponentModel.Composition;
using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Common;

namespace Torritix.D3.WinSvc.Controller
{
    /// <summary>Sends D3 events to the Platinum analytics client; the plugins take it but send nothing through it yet.</summary>
    public interface IPlatinumEventSender
    {
    }

    [Export(typeof(IPlatinumEventSender))]
    public class PlatinumEventSender : IPlatinumEventSender
    {
    }
}

namespace Torritix.D3.WinSvc.Controller.BELVEDORPluginControl
{
    /// <summary>Tells the BELVEDOR (thick-client) plugin that D3's registry state changed.</summary>
    public interface INGAPluginNotification
    {
        void BELVEDORPluginRegistryNotification();
    }

    /// <summary>Raises the agent event the BELVEDOR plugin listens to for D3 registry changes.</summary>
    [Export(typeof(INGAPluginNotification))]
    public class NGAPluginNotification : INGAPluginNotification
    {
        public const string RegistryChangedEvent = "D3RegistryChanged";
        readonly ILog _log;

        [ImportingConstructor]
        public NGAPluginNotification(ILog log) => _log = log;

        public void BELVEDORPluginRegistryNotification()
        {
            _log?.Debug("NGAPluginNotification - BELVEDORPluginRegistryNotification");
            AgentInstance.Current?.RaiseEvent(RegistryChangedEvent, this, EventManagerArgs.Empty);
        }
    }
}
