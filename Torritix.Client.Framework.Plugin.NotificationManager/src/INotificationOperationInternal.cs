/*
 * Extends INotificationOperation with the content used to build a notification: parameter objects
 * for a plain body, buttons, a new progress bar, a progress bar with buttons and a progress
 * update, plus a raw XML payload and string bind values. Each default property has a matching
 * dictionary keyed by CultureInfo, so one operation can carry several localized variants beside
 * its defaults; which culture is picked, and the fallback to the default, is up to the code
 * reading these properties.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Interfaces;
using BELVEDOR.Manager.Interfaces;
using System.Collections.Generic;

namespace BELVEDOR.NotificationPlugin
{
    public interface INotificationOperationInternal : INotificationOperation
    {
        BodyParameters DefaultBodyParameters { get; }
        NewNotificationWithButtonsParameters DefaultNewNotificationWithButtonsParameters { get; }
        NewProgressBarParameters DefaultNewProgressBarParameters { get; }
        NewProgressBarWithButtonsParameters DefaultNewProgressBarWithButtonsParameters { get; }
        UpdateProgressBarParameters DefaultUpdateProgressBarParameters { get; }
        string DefaultXmlPayload { get; }
        Dictionary<string, string> DefaultBindValues { get; }
        /// <summary>
        /// Per-culture counterparts of the defaults above, in the same order; a culture missing
        /// from a dictionary has no localized variant of that part.
        /// </summary>
        Dictionary<System.Globalization.CultureInfo, BodyParameters> LocalizedBodyParameters { get; }
        Dictionary<System.Globalization.CultureInfo, NewNotificationWithButtonsParameters> LocalizedNewNotificationWithButtonsParameters { get; }
        Dictionary<System.Globalization.CultureInfo, NewProgressBarParameters> LocalizedNewProgressBarParameters { get; }
        Dictionary<System.Globalization.CultureInfo, NewProgressBarWithButtonsParameters> LocalizedNewProgressBarWithButtonsParameters { get; }
        Dictionary<System.Globalization.CultureInfo, UpdateProgressBarParameters> LocalizedUpdateProgressBarParameters { get; }
        Dictionary<System.Globalization.CultureInfo, string> LocalizedXmlPayload { get; }
        Dictionary<System.Globalization.CultureInfo, Dictionary<string, string>> LocalizedBindValues { get; }

    }
}
