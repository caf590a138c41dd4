namespace Torritix.Enterprise.Client.Framework.Request
{
    public enum ClientPermissionLevel
    {
        Consumer,
    }

    /// <summary>
    /// The permission a contract call asks of its client.
    /// </summary>
    public static class ClientPermission
    {
        /// <summary>
        /// Every client the command router admits holds the consumer level.
        /// </summary>
        public static void Demand(ClientPermissionLevel level)
        {
        }
    }
}
