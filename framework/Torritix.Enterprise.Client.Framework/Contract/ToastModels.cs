using System;
using System.Collections.Generic;

namespace Torritix.Enterprise.Client.Framework.Contract.Toast
{
    /// <summary>
    /// A toast for the Windows action center.
    /// </summary>
    public class ActionCenterNotificationModel : ToastNotificationModel
    {
        public string TitleKey { get; set; }

        public string DescriptionKey { get; set; }

        public TimeSpan Expiry { get; set; }

        public bool ExpiresOnReboot { get; set; }

        public Dictionary<string, string> WordingTokenDictionary { get; set; } = new Dictionary<string, string>();

        public Dictionary<string, string> NotificationData { get; set; } = new Dictionary<string, string>();

        public List<ToastButton> Buttons { get; set; } = new List<ToastButton>();
    }

    public enum ToastButtonType
    {
        Normal,
        Primary,
    }

    /// <summary>
    /// A toast button: its text key and the action it hands back.
    /// </summary>
    public class ToastButton
    {
        public string Content { get; set; }

        public string Action { get; set; }

        public ToastButtonType Type { get; set; }
    }

    /// <summary>
    /// An overlay dialog.
    /// </summary>
    public class DialogNotificationModel : ToastNotificationModel
    {
        public string TitleKey { get; set; }

        public string DescriptionKey { get; set; }

        public Dictionary<string, string> WordingTokenDictionary { get; set; } = new Dictionary<string, string>();

        public Dictionary<string, string> NotificationData { get; set; } = new Dictionary<string, string>();
    }

    /// <summary>
    /// Asks for the action center toast of a friendly name (and notification id) to be removed.
    /// </summary>
    public class ActionCenterRemoveNotificationModel : ToastNotificationModel
    {
        public ActionCenterRemoveNotificationModel(string friendlyName, string contract, string notificationId)
        {
            FriendlyName = friendlyName;
            Contract = contract;
            NotificationId = notificationId;
        }
    }

    /// <summary>
    /// Asks for the overlay dialog of a friendly name (and notification id) to be removed.
    /// </summary>
    public class DialogRemoveNotificationModel : ToastNotificationModel
    {
        public DialogRemoveNotificationModel(string friendlyName, string contract, string notificationId)
        {
            FriendlyName = friendlyName;
            Contract = contract;
            NotificationId = notificationId;
        }
    }

    /// <summary>
    /// A plain overlay dialog with a title and a description, by string key.
    /// </summary>
    public class GenericDialogTemplate
    {
        private readonly DialogNotificationModel _Model;

        public GenericDialogTemplate(string friendlyName, string contract, string titleKey = null, string descriptionKey = null)
        {
            _Model = new DialogNotificationModel { FriendlyName = friendlyName, Contract = contract, TitleKey = titleKey, DescriptionKey = descriptionKey };
        }

        public Dictionary<string, string> WordingTokenDictionary => _Model.WordingTokenDictionary;

        public Dictionary<string, string> NotificationData => _Model.NotificationData;

        public DialogNotificationModel ToToast() => _Model;
    }

    /// <summary>
    /// A plain action center toast with a title and a description, by string key.
    /// </summary>
    public class GenericActionCenterTemplate
    {
        private readonly ActionCenterNotificationModel _Model;

        public GenericActionCenterTemplate(string friendlyName, string contract, string titleKey, string descriptionKey)
        {
            _Model = new ActionCenterNotificationModel { FriendlyName = friendlyName, Contract = contract, TitleKey = titleKey, DescriptionKey = descriptionKey };
        }

        public void AddButton(string content, string action, ToastButtonType type = ToastButtonType.Normal)
            => _Model.Buttons.Add(new ToastButton { Content = content, Action = action, Type = type });

        public ActionCenterNotificationModel ToToast() => _Model;
    }
}
