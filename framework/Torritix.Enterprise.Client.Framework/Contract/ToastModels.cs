using System;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.Enterprise.Client.Framework.Contract.Toast
{
    // The toast models the contracts send as data-contract XML (plain data classes: members in name order, base first),
    // with the members the clients read when they build the Windows toast.

    public class ToastContentNotificationModel : ToastNotificationModel
    {
        public bool IgnoreTextTranslation { get; set; }
        public Dictionary<string, string> NotificationData { get; set; } = new Dictionary<string, string>();
        public string TitleKey { get; set; }
        public string DescriptionKey { get; set; }
        public Dictionary<string, string> WordingTokenDictionary { get; set; } = new Dictionary<string, string>();
    }

    public class ActionCenterNotificationModel : ToastContentNotificationModel
    {
        public ToastActionType ActionType { get; set; }
        public string AttributionText { get; set; }
        public List<ToastButtonModel> Buttons { get; set; } = new List<ToastButtonModel>();
        public List<ToastContextMenuItemModel> ContextMenu { get; set; }
        public DateTime DisplayTimestamp { get; set; }
        public ToastDisplayDuration DisplayDuration { get; set; }
        public List<ToastDropdownModel> Dropdowns { get; set; }
        public bool ExpiresOnReboot { get; set; }
        public TimeSpan Expiry { get; set; }
        public string HeroImageId { get; set; }
        public bool IsUpdate { get; set; }
        public ToastLogoImageHintCrop LogoHintCrop { get; set; }
        public string LogoImageId { get; set; }
        public ToastPriority Priority { get; set; }
        public ToastScenarioOption ScenarioOption { get; set; }
        public bool SuppressPopup { get; set; }
        public List<ToastTextBoxModel> TextBoxes { get; set; }
        public string Url { get; set; }
        public List<object> VisualChildren { get; set; }
    }

    public class ToastButtonModel
    {
        public string Id { get; set; }
        public string Text { get; set; }
        public ToastButtonType Type { get; set; }
    }

    public class ToastDropdownModel
    {
        public string DropdownDefaultSelectionBoxItemId { get; set; }
        public string DropdownId { get; set; }
        public List<ToastDropdownItemModel> DropdownItems { get; set; }
        public string DropdownTitleId { get; set; }
    }

    public class ToastDropdownItemModel
    {
        public string ItemId { get; set; }
        public string Text { get; set; }
    }

    public class ToastTextBoxModel
    {
        public string Id { get; set; }
        public string PlaceholderText { get; set; }
        public string Title { get; set; }
    }

    public class ToastContextMenuItemModel
    {
        public string Id { get; set; }
        public string Text { get; set; }
    }

    public class ToastAdaptiveText
    {
        public ToastAdaptiveTextAlign HintAlign { get; set; }
        public int? HintMaxLines { get; set; }
        public int? HintMinLines { get; set; }
        public ToastAdaptiveTextStyle HintStyle { get; set; }
        public bool? HintWrap { get; set; }
        public string Text { get; set; }
    }

    public class ToastAdaptiveProgressBar
    {
        public string Status { get; set; }
        public string Title { get; set; }
        public string Value { get; set; }
        public string ValueStringOverride { get; set; }
    }

    public class ToastAdaptiveImage
    {
        public string AlternateText { get; set; }
        public ToastAdaptiveImageAlign HintAlign { get; set; }
        public ToastAdaptiveImageCrop HintCrop { get; set; }
        public bool? HintRemoveMargin { get; set; }
        public string Source { get; set; }
    }

    public class ToastAdaptiveGroup
    {
        public List<ToastAdaptiveSubgroup> Children { get; set; } = new();
    }

    public class ToastAdaptiveSubgroup
    {
        public List<object> Children { get; set; } = new();
        public ToastSubgroupTextStacking HintTextStacking { get; set; }
        public int? HintWeight { get; set; }
    }

    public enum ToastActionType { Custom, SnoozeAndDismiss }

    public enum ToastButtonType { Normal, Session, Snooze, Dismiss }

    public enum ToastScenarioOption { Default, Reminder, Alarm, IncomingCall }

    public enum ToastDisplayDuration { Short, Long }

    public enum ToastPriority { Default, High }

    public enum ToastLogoImageHintCrop { Default, None, Circle }

    public enum ToastAdaptiveTextAlign { Default, Auto, Left, Center, Right }

    public enum ToastAdaptiveTextStyle
    {
        Default, Caption, Body, Base, Subtitle, Title, Subheader, Header, TitleNumeral, SubheaderNumeral, HeaderNumeral,
        CaptionSubtle, BodySubtle, BaseSubtle, SubtitleSubtle, TitleSubtle, TitleNumeralSubtle, SubheaderSubtle
    }

    public enum ToastAdaptiveImageAlign { Default, Stretch, Left, Center, Right }

    public enum ToastAdaptiveImageCrop { Default, None, Circle }

    public enum ToastSubgroupTextStacking { Default, Top, Center, Bottom }

    /// <summary>
    /// An overlay dialog.
    /// </summary>
    public class DialogNotificationModel : ToastContentNotificationModel
    {
        public List<ToastKeyModel> Keys { get; set; } = new List<ToastKeyModel>();
        public List<ToastButtonModel> Buttons { get; set; } = new List<ToastButtonModel>();
        public List<ToastToggleButtonModel> ToggleButtons { get; set; } = new List<ToastToggleButtonModel>();
    }

    /// <summary>
    /// An on/off switch of an overlay dialog, with its text and state.
    /// </summary>
    public class ToastToggleButtonModel
    {
        public string Id { get; set; }
        public string Text { get; set; }
        public bool IsOn { get; set; }
    }

    /// <summary>
    /// A key that answers an overlay dialog, with the text shown for it.
    /// </summary>
    public class ToastKeyModel
    {
        public string Id { get; set; }
        public string Text { get; set; }
        public PressKey Key { get; set; }
    }

    public enum PressKey { Esc, Enter }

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

        public void AddKey(string id, string text, PressKey key = PressKey.Esc) => _Model.Keys.Add(new ToastKeyModel { Id = id, Text = text, Key = key });

        public void AddButton(string content, string action, ToastButtonType type = ToastButtonType.Normal)
            => _Model.Buttons.Add(new ToastButtonModel { Id = action, Text = content, Type = type });

        public void AddToggleButton(string id, string content, bool isOn) => _Model.ToggleButtons.Add(new ToastToggleButtonModel { Id = id, Text = content, IsOn = isOn });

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
            => _Model.Buttons.Add(new ToastButtonModel { Id = action, Text = content, Type = type });

        public Dictionary<string, string> WordingTokenDictionary => _Model.WordingTokenDictionary;

        public TimeSpan Expiry { get => _Model.Expiry; set => _Model.Expiry = value; }

        public bool ExpiresOnReboot { get => _Model.ExpiresOnReboot; set => _Model.ExpiresOnReboot = value; }

        public string Url { get => _Model.Url; set => _Model.Url = value; }

        /// <summary>
        /// A dropdown of (id, text) items under <paramref name="title"/>, <paramref name="defaultItemId"/> selected.
        /// </summary>
        public void AddDropdown(string title, string dropdownId, string defaultItemId, (string Id, string Text)[] items)
            => (_Model.Dropdowns ??= new List<ToastDropdownModel>()).Add(new ToastDropdownModel
            {
                DropdownTitleId = title,
                DropdownId = dropdownId,
                DropdownDefaultSelectionBoxItemId = defaultItemId,
                DropdownItems = items.Select(item => new ToastDropdownItemModel { ItemId = item.Id, Text = item.Text }).ToList(),
            });

        public ActionCenterNotificationModel ToToast() => _Model;
    }

    /// <summary>
    /// An action center toast with a title, a description and one button, by string key.
    /// </summary>
    public class OneButtonToastTemplate : GenericActionCenterTemplate
    {
        public OneButtonToastTemplate(string friendlyName, string contract, string descriptionKey, string titleKey, string buttonAction, string buttonContentKey)
            : base(friendlyName, contract, titleKey, descriptionKey)
        {
            AddButton(buttonContentKey, buttonAction);
        }
    }

    /// <summary>
    /// A toast built on a generic action center template that a plugin fills in.
    /// </summary>
    public abstract class ActionCenterTemplate
    {
        protected ActionCenterTemplate(GenericActionCenterTemplate genericToastTemplate)
        {
            GenericToastTemplate = genericToastTemplate;
        }

        protected GenericActionCenterTemplate GenericToastTemplate { get; }

        public ActionCenterNotificationModel ToToast() => GenericToastTemplate.ToToast();
    }
}
