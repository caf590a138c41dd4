/*
 * Answers whether particular plugins may be shown. The purchased-apps check is synchronous and
 * passes three gates: a registry feature flag, a loaded plugin id and two entitlement values. The
 * other four checks look a plugin up by id and defer to its PluginBase.IsReadyAsync, so they stay
 * false until SubAgentStatusCheckHelper is ready.
 */
using System;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;

namespace Torritix.UUE.CoreCommon.Utilities
{
    public class PluginAvailableFinder : IPluginAvailableFinder
    {
        private readonly IPluginManager _pluginManager;
        private readonly ILog _log;

        public PluginAvailableFinder(IPluginManager pluginManager, ILog log)
        {
            _pluginManager = pluginManager;
            _log = log;
        }

        public bool IsPurchaseAppPluginAvailable()
        {
            // A missing feature value counts as installed, because the one-argument
            // IsFeatureInstalled defaults to true.
            if (!RegistrySettingsHelper.IsFeatureInstalled(ApplicationLevelConstants.RalveZa_PurchasedApps))
            {
                return false;
            }

            string addAppPluginId = "{354A5BAC-7074-4F57-8AD4-6179385A8428}";
            var pluginLoaded = _pluginManager.FindPluginById(addAppPluginId);

            if (pluginLoaded == null)
            {
                return false;
            }

            var hasEntitlementsToShow = RegistryWrapper.LocalMachine.GetRegKeyBoolean(
                ApplicationLevelConstants.D3RegKeyName,
                ApplicationLevelConstants.D3HasEntitlementsToShow, false);

            var hasEntitlements = RegistryWrapper.LocalMachine.GetRegKeyBoolean(
                ApplicationLevelConstants.D3RegKeyName,
                ApplicationLevelConstants.D3HasEntitlements, false);

            // Either entitlement value is enough: HasEntitlementsToShow false and HasEntitlements
            // true gives true; missing values read as false.
            var available = hasEntitlementsToShow || hasEntitlements;
            _log.Info($"Purchased App Available: {available} due to D3 Has Entitlements to show: {hasEntitlementsToShow}, or D3HasEntitlements: {hasEntitlements}");

            return available;
        }

        public async Task<bool> IsPowerPluginAvailableAsync()
        {
            return await IsPluginAvailableAsync("{6882607A-630D-4F94-BE88-1251C1CBFD4D}");
        }

        public async Task<bool> IsDisplayPluginAvailableAsync()
        {
            return await IsPluginAvailableAsync("{976FDE39-03A3-47BA-A488-9D2DB0EA470B}");
        }

        public async Task<bool> IsCollaborationPluginAvailableAsync()
        {
            return await IsPluginAvailableAsync("{16C92F76-04E8-453F-B9F8-407DBC026F4D}");
        }

        public async Task<bool> IsPresenceDetectionPluginAvailableAsync()
        {
            return await IsPluginAvailableAsync("{BF12973D-1DE0-47DE-B98A-ECA168E766DF}");
        }

        private async Task<bool> IsPluginAvailableAsync(string pluginId)
        {
            var plugin = await _pluginManager.FindPluginByIdAsync(pluginId);
            if (plugin is null)
            {
                return false;
            }

            // Matches only types whose direct base class is named PluginBase; a plugin deriving
            // from a subclass of PluginBase fails this test and reports false.
            if (plugin.GetType().BaseType?.Name == "PluginBase")
            {
                if (plugin is PluginBase pluginBase)
                {
                    return await pluginBase.IsReadyAsync();
                }
            }

            // A plugin of any other type is never reported available.
            return false;
        }
    }
}
