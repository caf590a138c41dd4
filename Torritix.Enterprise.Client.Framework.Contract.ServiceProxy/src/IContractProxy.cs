namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    /// <summary>
    /// What the router can ask of any service-side proxy.
    /// </summary>
    public interface IContractProxy
    {
        /// <summary>
        /// False when the proxy was built without a callee.
        /// </summary>
        bool CalleeExists { get; }
    }
}
