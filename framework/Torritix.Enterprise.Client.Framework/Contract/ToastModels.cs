using System;
using System.Collections.Generic;

namespace Torritix.Enterprise.Client.Framework.Contract.Toast
{
    // The toast models the contracts send as data-contract XML (plain data classes: members in name order, base first),
    // with the members the clients read when they build the Windows toast.

    public class ToastContentNotificationModel : ToastNotificationModel
    {
        public string Contract { get; set; }
        public string FriendlyName { get; set; }
        public Guid Id { get; set; }
        public bool IgnoreTextTranslation { get; set; }
        public Dictionary<string, string> NotificationData { get; set; }
        public Dictionary<string, string> WordingTokenDictionary { get; set; }
    }

    public class ActionCenterNotificationModel : ToastContentNotificationModel
    {
        public ToastActionType ActionType { get; set; }
        public string AttributionText { get; set; }
        public List<ToastButtonModel> Buttons { get; set; }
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
}
