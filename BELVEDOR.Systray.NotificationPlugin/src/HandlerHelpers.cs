using System;
using System.Linq;
using System.Text;
using BELVEDOR.Manager.Interfaces;
using Windows.Data.Xml.Dom;
using Torritix.Client.Framework.Common;

namespace BELVEDOR.Systray.NotificationPlugin
{
    /// <summary>
    /// Handle HandlerHelper class to all the AddNotificationHandlers
    /// </summary>
    internal static class HandlerHelpers
    {
        /// <summary>
        /// Top level element of the launch values
        /// </summary>
        private const string ToastTagName = "toast";

        /// <summary>
        /// Action element of the launch values
        /// </summary>
        private const string ActionTagName = "action";

        /// <summary>
        /// Launch attribute element string
        /// </summary>
        private const string LaunchAttributeName = "launch";

        /// <summary>
        /// Activation type attribute element string
        /// </summary>
        private const string ActivationTypeName = "activationType";

        /// <summary>
        /// PluginId string for Plugin Id attribute
        /// </summary>
        private const string PluginIdText = "pluginid=";

        /// <summary>
        /// Activation type protocol string
        /// </summary>
        private const string ActivationTypeProtocolText = "protocol";

        /// <summary>
        /// StrategyId string for StrategyId attribute
        /// </summary>
        private const string StrategyIdText = "strategyid=";

        /// <summary>
        /// ToastGuid string for ToastGuid attribute
        /// </summary>
        private const string ToastGuid = "toastGuid=";

        /// <summary>
        /// Arguments : is the attribute which holds all the notification meta data and its values
        /// </summary>
        private const string ArgumentAttributeName = "arguments";

        /// <summary>
        /// AddAttributesToXmlPayload will add attributes necessary for Toaster center to get applied
        /// </summary>
        /// <param name="op">Toast payload for activation</param>
        /// <param name="xmlPayload">A toast xml string to get processed</param>
        /// <param name="log">log provider to log any error or trace messages</param>
        /// <exception cref="ArgumentException">Thrown when the xml payload cannot be parsed or processed</exception>
        /// <returns>Processed xml string</returns>
        public static string AddAttributesToXmlPayload(INotificationOperation op, string xmlPayload, ILog log)
        {
            Microsoft.Requires.NotNull(op, nameof(op));
            Microsoft.Requires.NotNull(log, nameof(log));

            log.Info($"AddAttributesToXmlPayload started");
            XmlDocument doc = new ();
            try
            {
                doc.LoadXml(xmlPayload);

                XmlNodeList toastNodes = doc.GetElementsByTagName(ToastTagName);
                // The leading ";" separates this entry from any launch text already present; for
                // example, an existing launch of "a=1" becomes "a=1;pluginid=<guid>".
                var pluginId = $";{PluginIdText}{op.NotificationParameters.PluginId}";

                var launchValues = new StringBuilder();

                toastNodes.Select(node => node.Attributes).Where(n => n != null).ToList().ForEach(node =>
                {
                    var activationType = node.GetNamedItem(ActivationTypeName);
                    // Protocol activation uses the launch or arguments value as a URI, so the
                    // plugin id is never appended to it.
                    bool isProtocolActivationType = activationType?.NodeValue.Equals(ActivationTypeProtocolText) ?? false;

                    var launch = node.GetNamedItem(LaunchAttributeName);
                    if (launch == null)
                    {
                        // Prepend pluginId attribute for toast
                        XmlAttribute launchAttribute = doc?.CreateAttribute(LaunchAttributeName);
                        if (launchAttribute == null)
                        {
                            // Returning from the lambda skips only this toast node, not the
                            // remaining nodes.
                            return;
                        }

                        // Don't apply if its protocol toast activation
                        if (!isProtocolActivationType)
                        {
                            // A new launch on a non-protocol toast holds only the ";pluginid="
                            // entry, starting with the separator; on a protocol toast it is
                            // created empty.
                            launchAttribute.InnerText = launchValues.Append(pluginId).ToString();
                        }

                        node.SetNamedItem(launchAttribute);
                    }
                    else
                    {
                        // Caller-provided launch text may not already carry pluginid, strategyid
                        // or toastGuid keys; an ArgumentException is thrown instead of letting
                        // them reach activation.
                        ValidateXmlPayload(op, launch);

                        // Prepend pluginId attribute returned by notification manager, if already present
                        launchValues.Append(launch.InnerText);

                        // Don't apply if its protocol toast activation
                        if (!isProtocolActivationType)
                        {
                            launchValues.Append(pluginId);
                        }

                        launch.InnerText = launchValues.ToString();
                    }

                    // The builder is shared across nodes, so it is cleared to keep one toast's
                    // launch text out of the next.
                    launchValues.Clear();
                });

                // There would either be action nodes or toast nodes, but never both.
                // Append the values to the previous value if Argument attribute already exists
                var actionNodes = doc.GetElementsByTagName(ActionTagName);

                foreach (var node in actionNodes)
                {
                    if (node == null)
                    {
                        continue;
                    }

                    var activationType = node.Attributes.GetNamedItem(ActivationTypeName);

                    bool isProtocolActivationType = activationType?.NodeValue.Equals(ActivationTypeProtocolText) ?? false;
                    if (!isProtocolActivationType)
                    {
                        ValidateXmlPayload(op, node.Attributes.GetNamedItem(ArgumentAttributeName));
                        var args = node.Attributes.GetNamedItem(ArgumentAttributeName)?.NodeValue?.ToString();
                        // If an action has no arguments attribute, this dereference throws and the
                        // whole payload is rejected as an ArgumentException below.
                        node.Attributes.GetNamedItem(ArgumentAttributeName).NodeValue = $"{args}{pluginId}";
                    }
                }
            }
            catch (Exception ex)
            {
                var exMsg = $"{op.NotificationParameters.NotificationId}: Exception while parsing/reading xmlPayload, " +
                            $"{xmlPayload}, " +
                            $"{ex.Message}";
                log.Error(ex, exMsg);
                // The original exception is logged but not passed on as InnerException; callers
                // see only the message, which includes the full payload.
                throw new ArgumentException(exMsg);
            }

            return doc.GetXml();
        }

        /// <summary>
        /// Validates the Xml attributes to make sure the ansynchronously processed toast notification correctly matches with the original toast call
        /// NotificationPlugin won't allow the developers to insert these key words to be in payload due to security reasons
        /// </summary>
        /// <param name="op">INotificationOperation notification operation instance</param>
        /// <param name="launchNode">node containing launch attribute</param>
        private static void ValidateXmlPayload(INotificationOperation op, IXmlNode launchNode)
        {
            // Checks are case-insensitive, so "PluginId=" is rejected just like "pluginid=".
            if (launchNode.InnerText.Contains(PluginIdText, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException(
                    $"{op.NotificationParameters.NotificationId} already contains {nameof(PluginIdText)} in xmlPayload");
            }

            if (launchNode.InnerText.Contains(StrategyIdText, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException(
                    $"{op.NotificationParameters.NotificationId} already contains {nameof(StrategyIdText)} in xmlPayload");
            }

            if (launchNode.InnerText.Contains(ToastGuid, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException(
                    $"{op.NotificationParameters.NotificationId} already contains {nameof(ToastGuid)} in xmlPayload");
            }
        }
    }
}
