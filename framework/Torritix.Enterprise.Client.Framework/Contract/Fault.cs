using Torritix.Enterprise.Client.Framework.Contract.Common;

namespace Torritix.Enterprise.Client.Framework.Contract.Fault
{
    /// <summary>
    /// The detail of a fault a contract call raises when its plugin is not in a state to answer.
    /// </summary>
    public class InvalidPluginStateDetail
    {
        public PluginState State { get; set; }
    }

    /// <summary>
    /// The detail of a fault raised when a plugin's dependency failed: its state and the failure.
    /// </summary>
    public class DependencyFailurePluginStateDetail : InvalidPluginStateDetail
    {
        public FailCode FailCode { get; set; }
    }
}
