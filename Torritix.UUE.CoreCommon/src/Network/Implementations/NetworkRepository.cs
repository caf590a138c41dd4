/*
 * Fronts the network contract fetched from the repository at construction, forwarding the SSID
 * list queries, the preferred SSID list and the traffic priority to it. It also works out the
 * current network mode from stored settings and a registry value. Most forwarding methods log an
 * entry line. Every one logs any exception and rethrows it unchanged, so callers still see the
 * original failure. Traffic priorities cross this class as strings and are converted to and from
 * the contract's TrafficType enum by member name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Torritix.Client.Framework.Common;
using Torritix.UUE.CoreCommon.Network.Interfaces;
using Torritix.UUE.CoreCommon.Network.Models;
using Torritix.UUE.CoreCommon.Repositories;
using Torritix.UUE.CoreCommon.Utilities;
using INetwork = Torritix.Enterprise.Client.Framework.Contract.Network.INetwork;
using TrafficType = Torritix.Enterprise.Client.Framework.Contract.Network.TrafficType;

namespace Torritix.UUE.CoreCommon.Network.Implementations
{
    public class NetworkRepository : INetworkRepository
    {
        /// <summary>
        /// Registry key path and value name read by GetNetworkMode; a ProductMode of 1 is the only
        /// value that leads to the ICM or ICPS mode.
        /// </summary>
        private const string _torritixModeKey = "SYSTEM\\CurrentControlSet\\Services\\IntelConnectService";
        private const string _productModeValue = "ProductMode";

        private readonly IRepository _repository;
        private readonly ILog _log;
        /// <summary>
        /// Fetched once in the constructor and reused by every forwarding call.
        /// </summary>
        private INetwork _network;

        public NetworkRepository(IRepository repository, ILog log)
        {
            _repository = repository;
            _log = log;
            _network = _repository.GetConfiguration<INetwork>();
        }

        [ExcludeFromCodeCoverage]
        private NetworkMode GetNetworkMode()
        {
            _log?.Info("CoreCommon - NetworkRepository - GetNetworkMode - Enter");
            var networkState = _repository.GetSettingsValue<bool?>("INetwork.State");
            if (networkState.HasValue)
            {
                try
                {
                    var modeValue = RegistrySettingsHelper.GetRegistryValue<int>(_torritixModeKey, _productModeValue);
                    if (modeValue == 1)
                    {
                        var icmValue = _repository.GetSettingsValue<bool>("INetwork.ICMMode");
                        if (icmValue)
                        {
                            _log?.Info("CoreCommon - NetworkRepository - GetNetworkMode - Exit");
                            return NetworkMode.ICM;
                        }
                        _log?.Info("CoreCommon - NetworkRepository - GetNetworkMode - Exit");
                        return NetworkMode.ICPS;
                    }
                    _log?.Info("CoreCommon - NetworkRepository - GetNetworkMode - Exit");
                    return NetworkMode.None;
                }
                catch (Exception ex)
                {
                    _log?.Error($"Network GetNetworkMode raised an exception {ex}");
                    throw;
                }
            }
            else
            {
                _log?.Info("CoreCommon - NetworkRepository - GetNetworkMode - Exit");
                return NetworkMode.None;
            }
        }
        public List<string> GetNetworkSSIDWithinRangeList()
        {
            _log?.Info("CoreCommon - NetworkRepository - GetNetworkSSIDWithinRangeList - Enter");
            try
            {
                return _network.GetNetworkSSIDWithinRangeList();
            }
            catch (Exception ex)
            {
                _log?.Error($"Network GetNetworkSSIDWithinRangeList raised an exception {ex}");
                throw;
            }
        }

        public List<string> GetNetworkSSIDOutOfRangeList()
        {
            _log?.Info("CoreCommon - NetworkRepository - GetNetworkSSIDOutOfRangeList - Enter");
            try
            {
                return _network.GetNetworkSSIDOutOfRangeList();
            }
            catch (Exception ex)
            {
                _log?.Error($"Network GetNetworkSSIDOutOfRangeList raised an exception {ex}");
                throw;
            }
        }
        public bool SetNetworkSSIDPreferredList(List<string> preferredSSIDList)
        {
            _log?.Info("CoreCommon - NetworkRepository - SetNetworkSSIDPreferredList - Enter");
            try
            {
                // Returns the contract's own boolean result as it is, unlike
                // SetNetworkTrafficPriority below.
                return _network.SetNetworkSSIDPreferredList(preferredSSIDList);
            }
            catch (Exception ex)
            {
                _log?.Error($"Network SetNetworkSSIDPreferredList raised an exception {ex}");
                throw;
            }
        }

        public List<string> GetNetworkSSIDPreferredList()
        {
            _log?.Info("CoreCommon - NetworkRepository - GetNetworkSSIDPreferredList - Enter");
            try
            {
                return _network.GetNetworkSSIDPreferredList();
            }
            catch (Exception ex)
            {
                _log?.Error($"Network GetNetworkSSIDPreferredList raised an exception {ex}");
                throw;
            }
        }

        /// <summary>
        /// Logs no entry line, and its error text names the contract method GetConnectedNetworkSSID
        /// rather than this one.
        /// </summary>
        public List<string> GetNetworkConnectedSSID()
        {
            try
            {
                return _network.GetConnectedNetworkSSID();
            }
            catch (Exception ex)
            {
                _log?.Error($"Network GetConnectedNetworkSSID raised an exception {ex}");
                throw;
            }
        }

        /// <summary>
        /// Recomputed on every read, so each access reads the settings and the registry again and
        /// may throw.
        /// </summary>
        public NetworkMode NetworkMode => GetNetworkMode();

        public List<string> GetNetworkTrafficPriority()
        {
            _log?.Info("CoreCommon - NetworkRepository - GetNetworkTrafficPriority - Enter");
            try
            {
                // Each TrafficType becomes its member name, so callers get strings they can pass
                // back to SetNetworkTrafficPriority unchanged.
                return _network.GetNetworkTrafficPriority().ConvertAll(x => x.ToString());
            }
            catch (Exception ex)
            {
                _log?.Error($"CoreCommon - NetworkRepository - GetNetworkTrafficPriority - Failed", ex);
                throw;
            }
        }

        public bool SetNetworkTrafficPriority(List<string> trafficTypeOrderedList)
        {
            _log?.Info("CoreCommon - NetworkRepository - SetNetworkTrafficPriority - Enter");
            try
            {
                // Each string must be a TrafficType member name (case-sensitive) or a numeric
                // value, or Enum.Parse throws; a null list also throws. Either failure is logged
                // and rethrown before anything reaches the contract. The method returns true
                // whenever the contract call does not throw.
                var trafficPriority = trafficTypeOrderedList.ConvertAll<TrafficType>(Enum.Parse<TrafficType>);
                _network.SetNetworkTrafficPriority(trafficPriority);
                return true;
            }

            catch (Exception ex)
            {
                _log?.Error($"CoreCommon - NetworkRepository - SetNetworkTrafficPriority - Failed", ex);
                throw;
            }
        }
    }
}
