namespace Torritix.Enterprise.Client.Framework.Contract.Toast
{
    /// <summary>
    /// A plugin that sends toasts hears through this the id its toast got and the systray's acknowledgement of it.
    /// </summary>
    public interface IToastResponse
    {
        void OnNotificationResponse(string contractName, string friendlyName, string notificationId);

        void OnNotificationOperationAcknowledged(string notificationId, string operationType);
    }
}
