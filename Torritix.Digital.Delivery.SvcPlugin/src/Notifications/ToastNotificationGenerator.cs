/*
 * Builds toast notification XML strings for download and installation events, choosing a layout by
 * notification type. The public entry method sends download-started and download-completed events
 * to a layout with a single view-details button. It sends pending, deferred and mandatory
 * installation events to a layout that lists entitlement app titles and offers a go-to-app button,
 * plus a remind-me-later button unless the install is mandatory. Both layouts build their button
 * arguments from a protocol URI supplied by the caller's protocol plugin, followed by the
 * notification type. Their text comes from a shared resource manager, looked up for the requested
 * culture.
 */
using Torritix.Client.Framework.Common;
using Torritix.Digital.Delivery.Core;
using Torritix.Digital.Delivery.Core.D3MessageData;
using Torritix.Digital.Delivery.SvcPlugin.Interfaces;
using BELVEDOR.Manager.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Torritix.Digital.Delivery.SvcPlugin.Notifications
{
    public class ToastNotificationGenerator : IToastNotificationGenerator
    {
        /// <summary>
        /// Held for the lifetime of the generator; no method shown here reads it, but the
        /// constructor still rejects null.
        /// </summary>
        private readonly ID3Service _d3Service;
        /// <summary>
        /// Shared resource table that supplies every localized title, body and button caption
        /// through the key constants below.
        /// </summary>
        private readonly ResourceManager _resourceManager;
        private readonly ILog _log;

        /// <summary>
        /// Resource names, not display text; each is passed to ResourceManager.GetString together
        /// with the caller's culture.
        /// </summary>
        private const string TitleParameterDownloadingTextKey = "TitleParameterDownloadingText";
        private const string TitleParameterCompletedTextKey = "TitleParameterCompletedText";
        private const string BodyParameterDownloadingTextKey = "BodyParameterDownloadingText";
        private const string BodyParameterCompletedTextKey = "BodyParameterCompletedText";
        private const string TitleParameterDownloadTextKey = "TitleParameterDownloadText";
        private const string BodyParameterDownloadTextKey = "BodyParameterDownloadText";
        private const string ViewDetailsKey = "ViewDetails";
        private const string GoToMyAppButtonTextKey = "GoToMyAppButtonText";
        private const string RemindMeLaterButtonTextKey = "RemindMeLaterButtonText";

        /// <summary>
        /// Both dependencies are required, and a null argument throws ArgumentNullException before
        /// any state is set.
        /// </summary>
        public ToastNotificationGenerator(ID3Service d3Service, ILog log)
        {
            _d3Service = d3Service ?? throw new ArgumentNullException(nameof(d3Service));
            _log = log ?? throw new ArgumentNullException(nameof(log));
            _resourceManager = Torritix.Digital.Delivery.Resource.Resources.ResourceManager;
        }

        /// <summary>
        /// Returns the toast XML as a string, or an empty string for any notification type not
        /// handled below.
        /// </summary>
        public async Task<string> GenerateToastNotificationXmlAsync(CultureInfo culture, ApplicationConstants.NotificationType notificationType, INotificationProtocolURI protocolPlugin, ProtocolInformation info, List<EntitlementInfo> entitlements)
        {
            try
            {
                // Download progress toasts ignore the entitlements list entirely.
                if (notificationType == ApplicationConstants.NotificationType.DownloadStarted || notificationType == ApplicationConstants.NotificationType.DownloadCompleted)
                {
                    return await GenerateAutoDownloadNotificationXmlAsync(culture, notificationType, protocolPlugin, info);
                }

                if (notificationType == ApplicationConstants.NotificationType.DownloadPending || notificationType == ApplicationConstants.NotificationType.InstallationDeferred || notificationType == ApplicationConstants.NotificationType.InstallationPending || notificationType == ApplicationConstants.NotificationType.InstallationMandatory)
                {
                    // More than three entitlements switches to the condensed listing; exactly
                    // three are still all listed individually. A null list fails this test and
                    // falls through to the single-entitlement path, which then renders no app
                    // lines.
                    if (entitlements?.Count > 3)
                    {
                        return await GenerateXmlForMultipleEntitlementsAsync(culture, entitlements, notificationType, protocolPlugin, info);
                    }
                    return await GenerateXmlForSingleEntitlementAsync(culture, entitlements, notificationType, protocolPlugin, info);
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                // The exception is logged and then rethrown with a bare throw, so the caller still
                // sees the original exception and its stack trace.
                _log.Error(ex, "Error generating auto download notification XML.");
                throw;
            }
        }

        private async Task<string> GenerateAutoDownloadNotificationXmlAsync(CultureInfo culture, ApplicationConstants.NotificationType notificationType, INotificationProtocolURI protocolPlugin, ProtocolInformation info)
        {
            // DownloadStarted picks the "downloading" texts; any other type reaching here, which
            // is only DownloadCompleted, picks the "completed" texts.
            string titleTextKey = notificationType == ApplicationConstants.NotificationType.DownloadStarted ? TitleParameterDownloadingTextKey : TitleParameterCompletedTextKey;
            string bodyTextKey = notificationType == ApplicationConstants.NotificationType.DownloadStarted ? BodyParameterDownloadingTextKey : BodyParameterCompletedTextKey;
            string protocolUri = await GetProtocolUriAsync(protocolPlugin, info);
            string viewDetailsText = _resourceManager.GetString(ViewDetailsKey, culture);
            string notificationTypeParam = $"notificationType={notificationType}";

            // Foreground activation hands the arguments to the app when the button is pressed; the
            // value has the form "<protocolUri>;notificationType=DownloadStarted".
            var actionElement = CreateActionElement(viewDetailsText, "foreground", $"{protocolUri};{notificationTypeParam}");

            // A single XElement is passed as actionElement, so the first CreateToastXml overload
            // is the one chosen.
            var toastXml = CreateToastXml(
                notificationType,
                titleText: _resourceManager.GetString(titleTextKey, culture),
                bodyText: _resourceManager.GetString(bodyTextKey, culture),
                actionElement: actionElement
            );

            return toastXml.ToString();
        }

        private async Task<string> GenerateXmlForSingleEntitlementAsync(CultureInfo culture, List<EntitlementInfo> entitlements, ApplicationConstants.NotificationType notificationType, INotificationProtocolURI protocolPlugin, ProtocolInformation info)
        {
            string remindMeArgs = CreateRemindMeLaterArguments();
            var xmlDoc = await CreateNotificationXmlAsync(culture, entitlements, notificationType, protocolPlugin, info, remindMeArgs);

            _log.Debug("XML content generated successfully. XML: {xmlDoc.ToString()}");
            return xmlDoc.ToString();
        }

        /// <summary>
        /// Builds a toast with the same structure as CreateToastXml, but wrapped in an XDocument,
        /// and lists every entitlement title without truncation.
        /// </summary>
        private async Task<XDocument> CreateNotificationXmlAsync(
            CultureInfo culture,
            List<EntitlementInfo> entitlements,
            ApplicationConstants.NotificationType notificationType,
            INotificationProtocolURI protocolUri,
            ProtocolInformation protocolInfo,
            string remindMeLaterArguments)
        {
            string titleText = _resourceManager.GetString(TitleParameterDownloadTextKey, culture);
            string bodyText = _resourceManager.GetString(BodyParameterDownloadTextKey, culture);
            // Deferred query that is enumerated when the visual element is built; a null
            // entitlements list leaves it null, so no group element is emitted.
            var appTextElements = entitlements?.Select(entitlement => CreateTextElement(entitlement.AppTitle, "captionSubtle"));
            var actionElement = await GetNotificationActionAsync(culture, notificationType, protocolUri, protocolInfo, remindMeLaterArguments);
            return new XDocument(
                new XElement("toast",
                    new XAttribute("launch", $"notificationType={notificationType}"),
                    CreateVisualElement(titleText, bodyText, appTextElements),
                    new XElement("actions", actionElement)
                )
            );
        }

        /// <summary>
        /// Returns one or two buttons: go-to-app always, and remind-me-later for every type except
        /// InstallationMandatory, so a mandatory install cannot be postponed from the toast.
        /// </summary>
        private async Task<IEnumerable<XElement>> GetNotificationActionAsync(CultureInfo culture, ApplicationConstants.NotificationType notificationType, INotificationProtocolURI protocolPlugin, ProtocolInformation info, string remindMeLaterArguments)
        {
            string goToMyAppText = _resourceManager.GetString(GoToMyAppButtonTextKey, culture);
            string remindMeLaterText = _resourceManager.GetString(RemindMeLaterButtonTextKey, culture);
            // The protocol plugin is asked for a URI each time this runs, so every call costs one
            // awaited BuildProtocolURI round trip.
            string protocolUri = await GetProtocolUriAsync(protocolPlugin, info);
            string notificationTypeParam = $"notificationType={notificationType}";

            var actionElements = new List<XElement>
            {
                CreateActionElement(goToMyAppText, "foreground", $"{protocolUri};{notificationTypeParam}")
            };

            if (notificationType != ApplicationConstants.NotificationType.InstallationMandatory)
            {
                // Background activation lets the remind-me-later choice be handled without
                // bringing the app forward; the arguments have the form
                // "Snooze=1440;notificationType=InstallationPending".
                actionElements.Add(CreateActionElement(remindMeLaterText, "background", $"{remindMeLaterArguments};{notificationTypeParam}"));
            }
            return actionElements;
        }

        /// <summary>
        /// Only reached with more than three entitlements, so the list here is non-null with a
        /// count of at least four.
        /// </summary>
        private async Task<string> GenerateXmlForMultipleEntitlementsAsync(
            CultureInfo culture,
            List<EntitlementInfo> entitlementInfos,
            ApplicationConstants.NotificationType notificationType,
            INotificationProtocolURI notificationProtocolUri,
            ProtocolInformation protocolInfo)
        {
            string remindMeLaterArguments = CreateRemindMeLaterArguments();

            string titleText = _resourceManager.GetString(TitleParameterDownloadTextKey, culture);
            string bodyText = _resourceManager.GetString(BodyParameterDownloadTextKey, culture);

            // Shows the first two titles; for example, with five entitlements, the first two are
            // listed and the overflow line reads "and 3 more Apps".
            var appTextElements = entitlementInfos.Take(2)
                .Select(app => CreateTextElement(app.AppTitle, "captionSubtle"));

            if (entitlementInfos.Count > 2)
            {
                appTextElements = appTextElements.Append(CreateTextElement($"and {entitlementInfos.Count - 2} more {(entitlementInfos.Count - 2 == 1 ? "App" : "Apps")}", "captionSubtle"));
            }

            await GetProtocolUriAsync(notificationProtocolUri, protocolInfo);
            // Passes an IEnumerable of actions, which selects the second CreateToastXml overload.
            var actionElement = await GetNotificationActionAsync(culture, notificationType, notificationProtocolUri, protocolInfo, remindMeLaterArguments);

            // Generate the XML toast with the provided appTextElements (with or without "and X more")
            var toastXml = CreateToastXml(
                notificationType,
                titleText: titleText,
                bodyText: bodyText,
                actionElement,
                appTextElements
            );

            return toastXml.ToString(); // Return final XML
        }
        #region Common Methods

        /// <summary>
        /// Retrieves the protocol URI using the provided protocol plugin and information.
        /// </summary>
        /// <param name="protocolPlugin">The protocol plugin to build the URI.</param>
        /// <param name="info">The protocol information.</param>
        /// <returns>The constructed protocol URI as a string.</returns>
        private async Task<string> GetProtocolUriAsync(INotificationProtocolURI protocolPlugin, ProtocolInformation info)
        {
            // The fixed GUID identifies the protocol parameters given to the plugin; its value is
            // passed as is and is not interpreted here.
            var parameters = new ProtocolParameters(new Guid("{354A5BAC-7074-4F57-8AD4-6179385A8428}"));
            return await protocolPlugin.BuildProtocolURI(parameters, info);
        }

        /// <summary>
        /// Produces one toast button; content, activationType and arguments all become attributes,
        /// so a null argument here would throw from the XAttribute constructor.
        /// </summary>
        private XElement CreateActionElement(string content, string activationType, string arguments)
        {
            return new XElement("action",
                new XAttribute("content", content),
                new XAttribute("activationType", activationType),
                new XAttribute("arguments", arguments)
            );
        }

        /// <summary>
        /// Every text line shares the same hints; only the font weight varies, with 600 for the
        /// "base" style used by titles and 400 for everything else.
        /// </summary>
        private XElement CreateTextElement(string text, string style)
        {
            return new XElement("text",
                new XAttribute("hint-wrap", "true"),
                new XAttribute("hint-style", style),
                new XAttribute("hint-align", "left"),
                new XAttribute("hint-fontFamily", "Segoe UI Variable"),
                new XAttribute("hint-fontSize", "14"),
                new XAttribute("hint-fontWeight", style == "base" ? "600" : "400"),
                new XAttribute("hint-lineHeight", "20"),
                new XAttribute("hint-backgroundColor", "#000000E4"),
                new XAttribute("hint-foreground", "#000000"),
                text
            );
        }

        /// <summary>
        /// Title and body are always the first two text lines; the app list is nested in a group
        /// and subgroup only when present, and a null child is skipped by LINQ to XML.
        /// </summary>
        private XElement CreateVisualElement(string titleText, string bodyText, IEnumerable<XElement> appTextElements)
        {
            return new XElement("visual",
                new XElement("binding",
                    new XAttribute("template", "ToastGeneric"),
                    CreateTextElement(titleText, "base"),
                    CreateTextElement(bodyText, "captionSubtle"),
                    appTextElements != null
                        ? new XElement("group", new XElement("subgroup", appTextElements))
                        : null
                )
            );
        }

        /// <summary>
        /// Overload for layouts with one button; the launch attribute carries the notification type
        /// so that tapping the toast body identifies which event raised it.
        /// </summary>
        private XElement CreateToastXml(
            ApplicationConstants.NotificationType notificationType,
            string titleText,
            string bodyText,
            XElement actionElement,
            IEnumerable<XElement> appTextElements = null)
        {
            return new XElement("toast",
                new XAttribute("launch", $"notificationType={notificationType}"), // Common launch attribute
                CreateVisualElement(titleText, bodyText, appTextElements),  // Pass the output of the common method
                new XElement("actions", actionElement)
            );
        }

        /// <summary>
        /// Same output shape as the overload above, but the actions element holds every button in
        /// the sequence.
        /// </summary>
        private XElement CreateToastXml(
           ApplicationConstants.NotificationType notificationType,
           string titleText,
           string bodyText,
           IEnumerable<XElement> actionElements,
           IEnumerable<XElement> appTextElements = null)
        {
            return new XElement("toast",
                new XAttribute("launch", $"notificationType={notificationType}"), // Common launch attribute
                CreateVisualElement(titleText, bodyText, appTextElements),  // Pass the output of the common method
                new XElement("actions", actionElements)
            );
        }

        private string CreateRemindMeLaterArguments()
        {
            // Computed as 24 * 60, so the resulting argument is always "Snooze=1440".
            string snoozeValue = (24 * 60).ToString();
            return $"Snooze={snoozeValue}";
        }

        #endregion
    }
}
