/*
 * Local form of a toast button's type, id and text. NotificationConverter fills one per source
 * button, and it is serialized under the data-contract member names given here.
 */
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Torritix.UUE.CoreCommon.Notification.Models;

[Serializable]
[ExcludeFromCodeCoverage]
[DataContract(Name = "ToastButtonModel")]
public class ToastButtonModel
{
    [DataMember(Name = "Type")]
    public ToastButtonType Type { get; set; }

    [DataMember(Name = "Id")]
    public string Id { get; set; }

    [DataMember(Name = "Text")]
    public string Text { get; set; }
}
