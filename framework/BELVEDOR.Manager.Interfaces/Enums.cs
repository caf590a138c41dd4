namespace BELVEDOR.Manager.Interfaces
{
    public enum NotificationOperationType
    {
        NewNotification,
        UpdateNotification,
        RemoveNotification,
    }

    /// <summary>
    /// What an operation carries. The manager's names (NotificationPayload ...) and the systray's names
    /// (ToastNotificationSource ...) stand for the same kinds.
    /// </summary>
    public enum NotificationSourceType
    {
        ToastNotificationSource = 0,
        NotificationPayload = ToastNotificationSource,
        ToastWithButtonNotificationSource = 1,
        NotificationWithButtons = ToastWithButtonNotificationSource,
        ProgressBarNotificationSource = 2,
        NotificationProgressBar = ProgressBarNotificationSource,
        ProgressBarWithButtonNotificationSource = 3,
        NotificationWithButtonsProgressBar = ProgressBarWithButtonNotificationSource,
        UpdateProgressBarNotificationSource = 4,
        UpdateProgressBar = UpdateProgressBarNotificationSource,
        RemoveNotificationSource = 5,
        MetaDataNotificationSource = 6,
        MetaData = MetaDataNotificationSource,
        MetaDataUpdateNotificationSource = 7,
        UpdateMetaData = MetaDataUpdateNotificationSource,
        CustomNotificationSource = 8,
        UpdateCustomNotificationSource = 9,
        AddCustomPopup = 10,
        PopupWithButtonNotificationSource = AddCustomPopup,
        UpdateCustomPopup = 11,
        PopupConsentWithButtonNotificationSource = UpdateCustomPopup,
        RemoveCustomPopup = 12,
        ModalConsentWithButtonNotificationSource = RemoveCustomPopup,
    }

    /// <summary>
    /// How the systray carried out an operation.
    /// </summary>
    public enum ResultType
    {
        Pending,
        Success,
        Failed,
        NotificationsAllowedSettingDisabled,
        UpdateNotificationNotFound,
        OperationFailedNotificationPluginNotFound,
        CustomNotificationOperationFailed,
        CustomNotificationXMLInvalid,
        CustomTextPopupFailure,
        CustomTextPopupApiPluginNotFound,
        CustomTextPopupDataNull,
        CustomTextPopupMsgIdNull,
        CustomTextPopupNotFoundToUpdate,
    }

    /// <summary>
    /// The last answer a user's systray gave on a notification.
    /// </summary>
    public enum LatestResponseType
    {
        NewAcknowledged,
        UpdateAcknowledged,
        RemoveAcknowledged,
        UserActivated,
    }

    public enum ProtocolVersion
    {
        Version0,
        Version1,
    }
}
