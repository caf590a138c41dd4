using System.Collections.Generic;
using Microsoft;

namespace BELVEDOR.Systray.Interfaces;
/// <summary>
/// Contains result from <see cref="ICustomNotificationPlugin.NewCustomNotification"/>
/// </summary>
public class NewCustomNotificationResult
{
    /// <summary>
    /// Toast xml payload to pass to Notification Tool. This xml can additionally have PH tags, for which bindValues will be replaced in notification
    /// </summary>
    public string XmlPayload { get; }

    /// <summary>
    /// Key value pair of tags that need to be replaced in the <see cref="XmlPayload"/> before showing the notification
    /// </summary>
    public Dictionary<string, string> BindValues { get; }

    /// <summary>
    /// Plugin must create result for new custom notification with this constructor
    /// </summary>
    /// <param name="xmlPayload">Toast specific xml payload</param>
    /// <param name="bindValues">Key value pair of PH tags that need to replaced in given xml</param>
    public NewCustomNotificationResult(string xmlPayload, Dictionary<string, string>? bindValues = null)
    {
        // Only null is rejected here; an empty payload string passes this check.
        Requires.NotNull(xmlPayload, nameof(xmlPayload));
        XmlPayload = xmlPayload;
        // BindValues stays null when the argument is omitted, so readers must handle a null
        // dictionary as well as an empty one.
        BindValues = bindValues;
    }
}
