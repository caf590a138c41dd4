using Torritix.Client.Framework.Common;

namespace Torritix.Client.Framework.Interfaces.AgentEvents
{
    /// <summary>
    /// A power broadcast of Windows (the PBT_* codes).
    /// </summary>
    public enum PowerBroadcastStatusChange
    {
        Suspend = 4,
        ResumeAutomatic = 18,
    }

    /// <summary>
    /// The power event the agent raises (id {0C8444C4-22DF-4C24-86DE-0198B828DEEF}).
    /// </summary>
    public class PowerBroadcastEventArgs : EventManagerArgs
    {
        public PowerBroadcastEventArgs(PowerBroadcastStatusChange status)
            : base(status)
        {
            Status = status;
        }

        public PowerBroadcastStatusChange Status { get; }
    }
}
