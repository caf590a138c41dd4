/*
 * Holds one toast dropdown's id, title id, default selection id and items. NotificationConverter
 * builds one per source dropdown, copying the string ids and handing over the source's item list
 * itself.
 */
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Torritix.UUE.CoreCommon.Notification.Models;

[Serializable]
[ExcludeFromCodeCoverage]
[DataContract(Name = "ToastDropdownModel")]
public class ToastDropdownModel
{
    [DataMember(Name = "DropdownId")]
    public string DropdownId { get; set; }

    [DataMember(Name = "DropdownTitleId")]
    public string DropdownTitleId { get; set; }

    [DataMember(Name = "DropdownDefaultSelectionBoxItemId")]
    public string DropdownDefaultSelectionBoxItemId { get; set; }

    [DataMember(Name = "DropdownItems")]
    public List<ToastDropdownItemModel> DropdownItems { get; set; }
}
