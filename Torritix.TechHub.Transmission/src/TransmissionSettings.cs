/*
 * Exposes transmission tuning values that are stored under one registry key, and reads each one
 * fresh from the configuration manager every time a property is accessed. Initialize uses
 * reflection to find the public properties marked with the nested attribute and records their
 * defaults. It writes those defaults into the registry where no value exists yet, and starts a
 * registry watch for each property flagged to be watched. Getters read the registry value and fall
 * back to the recorded default. Watch callbacks raise RuntimeConfigurationChanged with the
 * property name, and Dispose releases the watch handles that remain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torritix.TechHub.Common;
using Torritix.TechHub.Instrumentation.Interfaces;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Observability;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Transmission
{
    /// <summary>
    /// Initialize must run before the getters are relied on: until it does, _defaultValues is empty
    /// and a value missing from the registry makes a getter throw.
    /// </summary>
    internal class TransmissionSettings : DebugExProperty, IDisposable
    {
        /// <summary>
        /// Keyed by property name and holds one watch handle per watched property; an entry is
        /// dropped when a subscriber to RuntimeConfigurationChanged returns true.
        /// </summary>
        private Dictionary<string, IDisposable> _registryWatchHandles =new Dictionary<string, IDisposable>();
        /// <summary>
        /// Filled only by Initialize, and only for properties whose attribute carries a
        /// DefaultValue.
        /// </summary>
        private Dictionary<string, object> _defaultValues = new Dictionary<string, object>();
        private readonly string _transmissionConfigurationKey;
        private readonly IConfigurationManager _configurationManager;
        private bool _initialized;

        /// <summary>
        /// The return value decides whether the property stays watched: true removes its handle
        /// from _registryWatchHandles.
        /// </summary>
        public delegate bool RuntimeConfigurationChangedCallback(string name);

        public event RuntimeConfigurationChangedCallback RuntimeConfigurationChanged;

        /// <summary>
        /// Used as the routing table whenever the registry holds no routing value or only
        /// whitespace. It maps one client application id to an Astra transmitter.
        /// </summary>
        private readonly Dictionary<ClientAppId, Transmitter> _transmitterConfiguration = new Dictionary<ClientAppId, Transmitter>
        {
            {ApplicationContracts.ApplicationGuid("DDVLite"), new Astra()}
        };

        public TransmissionSettings
        (
            IConfigurationManager configurationManager,
            IDtpLog               log
        )
            : base(log)
        {
            _configurationManager = configurationManager;
            _transmissionConfigurationKey = Path.Join(@"HKEY_LOCAL_MACHINE\SOFTWARE\Torritix\DTP.Transmission", "Configuration");
        }

        public void Initialize()
        {
            // Locking on the shared configuration manager serializes concurrent Initialize calls.
            // The flag check inside the lock turns every call after the first into a no-op.
            lock (_configurationManager)
            {
                if (_initialized)
                {
                    return;
                }

                try
                {
                    if (!_configurationManager.ExistsKey(_transmissionConfigurationKey))
                    {
                        _configurationManager.CreateKey(_transmissionConfigurationKey);
                    }

                    // GetType() reflects over the runtime type's public properties. Only those
                    // carrying ConfigurationPropertyAttribute pass the Where filter; the attribute
                    // is looked up without inheritance.
                    foreach (var pi in GetType().GetProperties()
                                                .Select(p => (p,
                                                              (ConfigurationPropertyAttribute)p.GetCustomAttributes(false)
                                                                                               .FirstOrDefault(x => x is ConfigurationPropertyAttribute)))
                                                .Where(x => x.Item2 is not null))
                    {
                        var pName = pi.p.Name;
                        var attr  = pi.Item2;
                        if (attr is null)
                        {
                            throw new InvalidOperationException($"Configuration property {pName} has no {nameof(ConfigurationPropertyAttribute)}");
                        }
                        // A property without a default, such as TransmitterRoutingConfiguration,
                        // gets nothing written to the registry and no recorded default. Asking to
                        // watch such a property is rejected.
                        if (attr.DefaultValue is null)
                        {
                            if (attr.Watch)
                            {
                                throw new InvalidOperationException($"Cannot watch property {pName} without a default value");
                            }

                            continue;
                        }

                        _defaultValues[pName] = attr.DefaultValue;

                        // An existing registry value is never overwritten, so edits made by
                        // operators survive a restart; only missing values are seeded.
                        if (_configurationManager.GetValue(_transmissionConfigurationKey, pName) is null)
                        {
                            _configurationManager.SetValue(_transmissionConfigurationKey, pName, attr.DefaultValue);
                        }

                        if (attr?.Watch == true)
                        {
                            // QueueInterval is the only property shown with Watch set, so it is
                            // the only one that gets a handle.
                            var kvp = CreateWatchKvp(pName, attr.DefaultValue!);
                            _registryWatchHandles.Add(kvp.Key, kvp.Value);
                        }
                    }

                    _initialized = true;
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// The value is stored as a string and parsed on each read; the default "00:15:00" parses
        /// to 15 minutes.
        /// </summary>
        [ConfigurationProperty(
             Watch        = true,
             DefaultValue = "00:15:00")]
        public TimeSpan QueueInterval
            => TimeSpan.Parse(GetValueByName<string>(nameof(QueueInterval)));


        [ConfigurationProperty(
             DefaultValue = "00:00:10")]
        public TimeSpan ImmediateRetryInterval
            => TimeSpan.Parse(GetValueByName<string>(nameof(ImmediateRetryInterval)));


        /// <summary>
        /// Integer settings are unboxed directly, so the registry value must come back as a boxed
        /// int for the cast to succeed.
        /// </summary>
        [ConfigurationProperty(
             DefaultValue = 25)]
        public int ImmediateMaxRetryCount
            => GetValueByName<int>(nameof(ImmediateMaxRetryCount));

        [ConfigurationProperty(
             DefaultValue = "00:15:00")]
        public TimeSpan TimeSpanBucketSize
            => TimeSpan.Parse(GetValueByName<string>(nameof(TimeSpanBucketSize)));


        [ConfigurationProperty(
             DefaultValue = 50)]
        public int BucketMaxTduCount
            => GetValueByName<int>(nameof(BucketMaxTduCount));


        [ConfigurationProperty(
             DefaultValue = 25)]
        public int MaxRetryCount
            => GetValueByName<int>(nameof(MaxRetryCount));


        [ConfigurationProperty]
        public Dictionary<ClientAppId, Transmitter> TransmitterRoutingConfiguration
        {
            get
            {
                // This property has no default, so the nullable reader is used: it returns null
                // instead of throwing, and null becomes "", which selects the built-in map.
                var raw = GetNullableValueByName<string>(nameof(TransmitterRoutingConfiguration)) ?? "";
                if (string.IsNullOrWhiteSpace(raw))
                {
                    return _transmitterConfiguration;
                }

                // The JSON is deserialized on every read, so each access returns a new dictionary,
                // while the fallback returns the same shared instance every time.
                return Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<ClientAppId, Transmitter>>(raw)
                       ?? throw new InvalidOperationException("Failed to interpret the registry dictionary");
            }
        }

        /// <summary>
        /// Each of the 24 characters is one hour from 0 to 23; any character other than '0' allows
        /// that hour. Example: "000000001111111111000000" gives hours 8 through 17. This reads
        /// the registry value, else the default, so it requires Initialize to have run.
        /// </summary>
        [ConfigurationProperty(
             DefaultValue = "111111111111111111111111")]
        public int[] AllowedUploadHours
            => GetValueByName<string>(nameof(AllowedUploadHours))
               .Select((c, idx) => ((c == '0') ? 0 : 1, idx))
               .Where(x => x.Item1 == 1)
               .Select(x => x.Item2)
               .ToArray();

        [ConfigurationProperty(
             DefaultValue = "DotnetApi")]
        public INetworkHelper.AvailabilityCheckStrategy NetworkCheckStrategy
        {
            get
            {
                // Parsing ignores case, so "dotnetapi" is accepted. Any unrecognized text falls
                // back to DotnetApi instead of throwing.
                if (!Enum.TryParse<INetworkHelper.AvailabilityCheckStrategy>(
                         GetValueByName<string>(nameof(NetworkCheckStrategy)),
                         true,
                         out var strategy))
                {
                    return INetworkHelper.AvailabilityCheckStrategy.DotnetApi;
                }

                return strategy;
            }
        }

        /// <summary>
        /// Both watermarks are read independently, like the other integer settings; their defaults
        /// are 100 and 25.
        /// </summary>
        [ConfigurationProperty(DefaultValue = 100)]
        public int HighWatermark => GetValueByName<int>(nameof(HighWatermark));

        [ConfigurationProperty(DefaultValue = 25)]
        public int LowWatermark => GetValueByName<int>(nameof(LowWatermark));

        /// <summary>
        // Get a config value from the registry. If it doesn't exist, get the default from
        // _defaultValues and return it. Cast to <typeparamref name="T"/> before returning.
        /// </summary>
        /// <typeparam name="T">The type fo the config variable</typeparam>
        /// <param name="name">The name of the config variable</param>
        /// <returns>A config variable of type <typeparamref name="T"/></returns>
        /// <exception cref="InvalidOperationException">At this time, if config variable is not found in the registry, and no default value exists</exception>
        private T GetValueByName<T>(string name)
        {
            // The registry value wins whenever one exists. For example, if QueueInterval is
            // missing from the registry, the recorded "00:15:00" string is returned.
            var value = _configurationManager.GetValue(_transmissionConfigurationKey, name);
            if (value is null)
            {
                if (!_defaultValues.TryGetValue(name, out object? defaultValue))
                {
                    throw new InvalidOperationException($"No default exists for {name}");
                }

                // A direct cast requires the boxed default to be exactly T: DefaultValue = 25
                // works for int, but the same default read as string would throw
                // InvalidCastException.
                return (T) defaultValue;
            }

            return (T) value;
        }

        /// <summary>
        // Get a config value from the registry. If it doesn't exist, get the default from
        // _defaultValues and return it. Convert to <typeparamref name="T"/> before returning.
        /// </summary>
        /// <typeparam name="T">The type fo the config variable</typeparam>
        /// <param name="name">The name of the config variable</param>
        /// <returns>A config variable of type <typeparamref name="T"/> or maybe null</returns>
        private T? GetNullableValueByName<T>(string name) where T : class
        {
            var value = _configurationManager.GetValue(_transmissionConfigurationKey, name);
            if (value is null)
            {
                // `as T` yields null on a type mismatch instead of throwing, and a missing default
                // also gives null.
                return _defaultValues.TryGetValue(name, out object? defaultValue) ? defaultValue as T : null;
            }

            return value as T;
        }

        private KeyValuePair<string, IDisposable> CreateWatchKvp(string valueName, object defaultValue)
        {
            // When called from Initialize, the value was already seeded just before this call, so
            // this check only writes when the method is used on its own.
            if (_configurationManager.GetValue(_transmissionConfigurationKey, valueName) is null)
            {
                _configurationManager.SetValue(_transmissionConfigurationKey, valueName, defaultValue);
            }

            return new KeyValuePair<string, IDisposable>
            (
             valueName,
             _configurationManager.Watch(_transmissionConfigurationKey,
                                                  valueName,
                                                  (_, _, _) =>
                                                  {
                                                      // The callback ignores the three arguments it
                                                      // receives and only passes the value name on. With
                                                      // no subscribers, the null result is not true, so
                                                      // the watch stays registered.
                                                      if (RuntimeConfigurationChanged?.Invoke(valueName) == true)
                                                      {
                                                          // The handle is dropped from the map without being
                                                          // disposed here, so Dispose will no longer reach it.
                                                          _registryWatchHandles.Remove(valueName);
                                                      }
                                                  }
            )
            );
        }

        [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
        private class ConfigurationPropertyAttribute : Attribute
        {
            public bool   Watch       { get; init; }
            /// <summary>
            /// Typed as object so a default can be a string or an int. Its runtime type must match
            /// what the getter casts to: int for integer settings, and string for the TimeSpan,
            /// enum and hour-mask settings.
            /// </summary>
            public object DefaultValue { get; init; }
        }

        public void Dispose()
        {
            // Disposes only the handles still in the map.
            _registryWatchHandles.ForEach(kvp => { kvp.Value?.Dispose(); });
        }
    }
}
