using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using RalveZa.DthProxy.Interfaces.DtpProxy;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace RalveZa.Plugin.DtpAdapter
{
    /// <summary>
    /// The PluginAttribute is used to assign an ID (GUID), Version
    /// and description to the plugin.
    /// </summary>
    [Plugin(PLUGIN_ID, PLUGIN_NAME, Version = PLUGIN_VERSION, Description = PLUGIN_DESCRIPTION)]
    [Descriptor(Description = PLUGIN_DESCRIPTION)]
    [Publisher(Name = PUBLISH_COMPANY, Website = PUBLISH_WEBSITE, Support = PUBLISHER_SUPPORT)]
    [PublishedInterface(typeof(IDtpSubscriptionBridge))]
    public sealed class DtpSubscriptionBridge : BaseAgentPlugin, IDtpSubscriptionBridge
    {
        /// <summary>
        /// Fixed plugin identity; changing this GUID makes the host treat it as a different plugin.
        /// </summary>
        private const string PLUGIN_ID = "{D4CD6BC9-2874-4FC2-BAA0-0B0C1282697D}";
        private const string PLUGIN_NAME = "DtpSubscriptionBridge";
        private const string PLUGIN_VERSION = "1.0.0.0";
        private const string PLUGIN_DESCRIPTION = "DTP Subscription bridge Plugin";

        private const string PUBLISH_COMPANY = "Example Vendor";
        private const string PUBLISH_WEBSITE = "https://www.vendor.example";
        private const string PUBLISHER_SUPPORT = "This plugin implements IDtpSubscriptionBridge Plugin.";


        #region plugin constructor 
        /// <summary>
        ///  <para> Constructor for the plugin that is called by the Torritix.Client.Framework.Workers.PluginWorker </para>
        /// </summary>
        /// <param name="agent">Agent that hosts the plugin.</param>
        [ExcludeFromCodeCoverage]
        public DtpSubscriptionBridge(IAgent agent)
            : base(agent, PLUGIN_NAME)
        {
        }

        /// <summary>
        /// Not cached: each read resolves the plugin anew, so a callback plugin loaded later is
        /// still found, at the cost of a lookup per batch.
        /// </summary>
        private IDtpSubscriptionCallback DtpSubscriptionCallback
        {
            get
            {
                IDtpSubscriptionCallback subscriptionCallback = null;
                try
                {
                    // The cast assumes the hosting agent exposes a plugin manager; if not, the
                    // resulting exception is caught and logged below and null is returned.
                    subscriptionCallback = ((IPluginManagerExposer)Agent).PluginManager.FindPluginByType(typeof(IDtpSubscriptionCallback), PluginResolution.First) as IDtpSubscriptionCallback;
                    if (subscriptionCallback == null)
                    {
                        Log.Error("can not find dtp subscription callback plugin");
                    }
                }
                catch (System.Exception e)
                {
                    // Lookup failures are logged and swallowed so the caller of ReceiveData never
                    // sees an exception.
                    Log.Error("Exception on getting dtp subscription callback plugin", e);
                }

                return subscriptionCallback;
            }
        }

        #endregion
        #region IDtpSubscriptionBridge Implementation

        /// <summary>
        /// Receive items from the Dtp. 
        /// <para> This is an IDtpSubscriptionBridge callback interface.
        /// The items are passed on to the subscription callback plugin, if one is found. </para>
        /// </summary>
        /// <param name="items">list of items <see cref="System.Collections.Generic.List{T}"/></param>
        public void ReceiveData(List<StampedDatatypeItem> items)
        {
            // The callback plugin is looked up again on every call, so items are silently dropped
            // (after an error is logged) when none is registered.
            DtpSubscriptionCallback?.SubscriptionCallback(items);
        }

        #endregion
    }
}
