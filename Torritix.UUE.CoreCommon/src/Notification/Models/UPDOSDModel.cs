/*
 * Groups on-screen display options: a visibility setting and a display type from
 * NotificationEnums, plus flags that enable the screen effect and a timeout.
 */
using System.Diagnostics.CodeAnalysis;
using static Torritix.UUE.CoreCommon.Notification.NotificationEnums;

namespace Torritix.UUE.CoreCommon.Notification.Models;

[ExcludeFromCodeCoverage]
public class UPDOSDModel
{
    public OSDandScreenEffectVisibility OSDandScreenEffectVisibility { get; set; }

    public OnScreenDisplayType OnScreenDisplayType { get; set; }

    public bool EnableScreenEffect { get; set; }

    public bool EnableTimout { get; set; }
}
