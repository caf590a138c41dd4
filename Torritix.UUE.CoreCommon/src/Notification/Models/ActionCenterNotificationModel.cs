/*
 * Defines the local notification shape that NotificationConverter fills from the framework's toast
 * contract model of the same name. The DataContract and DataMember names fix the serialized
 * element names. The XmlRoot namespace is the framework toast contract namespace, which is the
 * same xmlns that the snooze template in NotificationConstants uses.
 */
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Torritix.UUE.CoreCommon.Notification.Models;

[Serializable]
[ExcludeFromCodeCoverage]
[DataContract(Name = "ActionCenterNotificationModel")]
[XmlRoot(Namespace = "http://schemas.datacontract.org/2004/07/Torritix.Enterprise.Client.Framework.Contract.Toast")]
public class ActionCenterNotificationModel
{
    [DataMember(Name = "Contract")]
    public string Contract { get; set; }

    [DataMember(Name = "FriendlyName")]
    public string FriendlyName { get; set; }

    [DataMember(Name = "Id")]
    public Guid Id { get; set; }

    [DataMember(Name = "Expiry")]
    public TimeSpan Expiry { get; set; }

    [DataMember(Name = "ScenarioOption")]
    public ToastScenarioOption ScenarioOption { get; set; }

    [DataMember(Name = "ActionType")]
    public ToastActionType ActionType { get; set; }

    [DataMember(Name = "DisplayDuration")]
    public ToastDisplayDuration DisplayDuration { get; set; }

    [DataMember(Name = "Priority")]
    public ToastPriority Priority { get; set; }

    [DataMember(Name = "SuppressPopup")]
    public bool SuppressPopup { get; set; }

    [DataMember(Name = "IsUpdate")]
    public bool IsUpdate { get; set; }

    [DataMember(Name = "ExpiresOnReboot")]
    public bool ExpiresOnReboot { get; set; }

    [DataMember(Name = "Url")]
    public string Url { get; set; }

    [DataMember(Name = "AttributionText")]
    public string AttributionText { get; set; }

    [DataMember(Name = "DisplayTimestamp")]
    public DateTime DisplayTimestamp { get; set; }

    [DataMember(Name = "HeroImageId")]
    public string HeroImageId { get; set; }

    /// <summary>
    /// NotificationConverter always sets this to null. The text content of the source's visual
    /// children goes into VisualChildrenTexts instead.
    /// </summary>
    [DataMember(Name = "VisualChildren")]
    public List<string> VisualChildren { get; set; }

    [DataMember(Name = "Buttons")]
    public List<ToastButtonModel> Buttons { get; set; }

    [DataMember(Name = "Dropdowns")]
    public List<ToastDropdownModel> Dropdowns { get; set; }

    /// <summary>
    /// Unlike Buttons and Dropdowns, these two lists use the framework's item types.
    /// NotificationConverter assigns the source lists directly instead of rebuilding them.
    /// </summary>
    [DataMember(Name = "TextBoxes")]
    public List<ToastTextBoxModel> TextBoxes { get; set; }

    [DataMember(Name = "ContextMenu")]
    public List<ToastContextMenuItemModel> ContextMenu { get; set; }

    /// <summary>
    /// This is excluded from data-contract serialization, so the extracted texts are not written
    /// when this model is serialized through its data contract.
    /// </summary>
    [IgnoreDataMember]
    public List<string> VisualChildrenTexts { get; set; }
}
