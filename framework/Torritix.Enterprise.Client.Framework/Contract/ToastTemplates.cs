using System;
using System.Collections.Generic;

namespace Torritix.Enterprise.Client.Framework.Contract.Toast
{
    // The notification a plugin hands to IToast.Add, and the templates the plugins build it with
    // (BiosAlert, BatteryExtender, DynamicCharge, Privacy, VoipApps ...).

    public enum ToastKind
    {
        ActionCenter,
        Overlay,
    }

    public enum ToastButtonType
    {
        Normal,
        Primary,
    }

    public enum GenericToastAction
    {
        TOAST_USER_CONSENT,
        Reboot,
        RebootLater,
        Close,
    }

    public enum GenericToastInputKey
    {
        Suppressions,
        BiadToastAlertMuteKey,
    }

    public enum GenericToastDropdownItemKey
    {
        Disable,
        BiadToastAlertMuteNo,
        BiadToastAlertMuteYes,
    }

    public class ToastButton
    {
        public string Content { get; set; }
        public string Action { get; set; }
        public ToastButtonType Type { get; set; }
    }

    public class ToastDropdown
    {
        public string Title { get; set; }
        public string InputKey { get; set; }
        public string DefaultItemKey { get; set; }
        public List<KeyValuePair<string, string>> Items { get; set; } = new List<KeyValuePair<string, string>>();
    }

    public partial class ToastNotificationModel
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string FriendlyName { get; set; }
        public string Contract { get; set; }
        public ToastKind Kind { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public TimeSpan? Expiry { get; set; }
        public bool ExpiresOnReboot { get; set; }
        public string Url { get; set; }
        public List<ToastButton> Buttons { get; set; } = new List<ToastButton>();
        public List<ToastDropdown> Dropdowns { get; set; } = new List<ToastDropdown>();
        public Dictionary<string, string> Keys { get; set; } = new Dictionary<string, string>();
    }

    /// <summary>
    /// An action center toast: title, description, buttons and dropdowns.
    /// </summary>
    public class GenericActionCenterTemplate
    {
        private readonly ToastNotificationModel _Toast;

        public GenericActionCenterTemplate(string friendlyName, string contract, string title, string description)
        {
            _Toast = new ToastNotificationModel { FriendlyName = friendlyName, Contract = contract, Kind = ToastKind.ActionCenter, Title = title, Description = description };
        }

        public TimeSpan? Expiry { get => _Toast.Expiry; set => _Toast.Expiry = value; }

        public bool ExpiresOnReboot { get => _Toast.ExpiresOnReboot; set => _Toast.ExpiresOnReboot = value; }

        public string Url { get => _Toast.Url; set => _Toast.Url = value; }

        public void AddButton(string content, string action, ToastButtonType type = ToastButtonType.Normal)
        {
            _Toast.Buttons.Add(new ToastButton { Content = content, Action = action, Type = type });
        }

        public void AddDropdown(string title, string inputKey, string defaultItemKey, IEnumerable<(string Key, string Content)> items)
        {
            var dropdown = new ToastDropdown { Title = title, InputKey = inputKey, DefaultItemKey = defaultItemKey };
            foreach (var (key, content) in items)
            {
                dropdown.Items.Add(new KeyValuePair<string, string>(key, content));
            }

            _Toast.Dropdowns.Add(dropdown);
        }

        public ToastNotificationModel ToToast() => _Toast;
    }

    /// <summary>
    /// Base of a plugin's own toast template, built on a GenericActionCenterTemplate.
    /// </summary>
    public abstract class ActionCenterTemplate
    {
        protected ActionCenterTemplate(GenericActionCenterTemplate genericToastTemplate)
        {
            GenericToastTemplate = genericToastTemplate;
        }

        protected GenericActionCenterTemplate GenericToastTemplate { get; }

        public ToastNotificationModel ToToast() => GenericToastTemplate.ToToast();
    }

    /// <summary>
    /// An overlay dialog (OSD): title and description keys and the keys it shows.
    /// </summary>
    public class GenericDialogTemplate
    {
        private readonly ToastNotificationModel _Toast;

        public GenericDialogTemplate(string friendlyName, string contract, string titleKey = "", string descriptionKey = "")
        {
            _Toast = new ToastNotificationModel { FriendlyName = friendlyName, Contract = contract, Kind = ToastKind.Overlay, Title = titleKey, Description = descriptionKey };
        }

        public void AddKey(string key, string value) => _Toast.Keys[key] = value;

        public ToastNotificationModel ToToast() => _Toast;
    }
}
