/*
 * Exposes the network module's persisted switches as instance bool properties, each reading and
 * writing a static member of NetworkPersistConfiguration through implicit ConfigValue<bool>
 * conversions, and reports that type so a loader can bind it. All instances share the values.
 */
using System;
using Torritix.UUE.CoreCommon.Configurations;

namespace Torritix.UUE.CoreCommon.Network.Configurations
{
    public class NetworkConfiguration : ConfigurationBase, INetworkConfiguration
    {
        public const string FileName = "Network.cfg";

        /// <summary>
        /// Maps to the differently named NetworkEnabled member, so a search for the stored name
        /// will not find this property.
        /// </summary>
        public bool ModuleEnabled
        {
            get => NetworkPersistConfiguration.NetworkEnabled;
            set => NetworkPersistConfiguration.NetworkEnabled = value;
        }
        public bool SetToggleDefaultValues
        {
            get => NetworkPersistConfiguration.SetToggleDefaultValues;
            set => NetworkPersistConfiguration.SetToggleDefaultValues = value;
        }
        public bool SimultaneousDatatransferToggleDefaultValue
        {
            get => NetworkPersistConfiguration.SimultaneousDatatransferToggleDefaultValue;
            set => NetworkPersistConfiguration.SimultaneousDatatransferToggleDefaultValue = value;
        }

        public bool ConferenceBandWidthToggleDefaultValue
        {
            get => NetworkPersistConfiguration.ConferenceBandWidthToggleDefaultValue;
            set => NetworkPersistConfiguration.ConferenceBandWidthToggleDefaultValue = value;
        }

        public bool AutoNetworkSwitchToggleDefaultValue
        {
            get => NetworkPersistConfiguration.AutoNetworkSwitchToggleDefaultValue;
            set => NetworkPersistConfiguration.AutoNetworkSwitchToggleDefaultValue = value;
        }


        public bool OptimizenetworkTrafficToggleDefaultValue
        {
            get => NetworkPersistConfiguration.OptimizenetworkTrafficToggleDefaultValue;
            set => NetworkPersistConfiguration.OptimizenetworkTrafficToggleDefaultValue = value;
        }

        public bool SetNetworkListDefaultValues
        {
            get => NetworkPersistConfiguration.SetNetworkListDefaultValues;
            set => NetworkPersistConfiguration.SetNetworkListDefaultValues = value;
        }
        /// <summary>
        /// Returns the static store's type rather than this class's type, because the persisted
        /// values live there.
        /// </summary>
        public override Type GetInternalConfigurationType()
        {
            return typeof(NetworkPersistConfiguration);
        }

    }
}
