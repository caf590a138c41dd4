/*
 * Builds the application's effective configuration, saves it to disk, and exposes install, policy
 * and feature flags read from the registry. Initialize, under _Locker, either reuses the group
 * files and Metadata.xml saved in the Current folder or rebuilds them from the installed archive.
 * A rebuild checks the archive's signature, copies it to Temporary and expands it into Extracted
 * on an STA thread. It then layers the default, LOB and platform configs chosen through
 * IndexConfig.xml and the version config. The loaders record chosen file names and the product id
 * in the shared _Metadata, which SaveAppConfig writes back. The static constructor reads the app
 * version, model and SKU first, because the LOB and platform loaders depend on them.
 */
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.Logger;
using ILog = Torritix.Obviria.Logger.ILog;
using Torritix.Obviria.Verification;
using Torritix.Client.Framework.Common;
using Torritix.Enterprise.Client.Framework.Configuration;
using Torritix.Enterprise.Client.Framework.Serialization;
using TorvoRia;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml;

namespace LorveVan
{
    /// <summary>
    /// All state is static, and _Metadata is shared between Initialize and every loader it calls;
    /// Initialize is the only member that takes _Locker.
    /// </summary>
    public static class ConfigurationManager
    {
        private const string ROOT_FOLDER = "AppConfig";
        private const string TEMP_FOLDER = "Temporary";
        private const string EXTRACTED_FOLDER = "Extracted";
        private const string CURRENT_FOLDER = "Current";
        private const string METADATA_XML = "Metadata.xml";
        private const string CORE_SETTINGS_XML = "CoreSettings.xml";
        /// <summary>
        /// The archive name is used both under the install folder and under Temporary; expansion
        /// only ever reads the Temporary copy, never the installed file.
        /// </summary>
        private const string CAB_FILE_NAME = "AppConfigSettings.cab";
        /// <summary>
        /// Read from Extracted after expansion; it supplies the product id and the maps from app
        /// version to version-config file name.
        /// </summary>
        private const string INDEX_CONFIG_FILE_NAME = "IndexConfig.xml";
        /// <summary>
        /// Appended to every config name recorded in _Metadata (version, default, LOB, platform)
        /// and to each group name when saving.
        /// </summary>
        private const string CONFIG_EXTENSION = ".xml";
        private const string SCHEDULER_FOLDER = "Schedule";
        /// <summary>
        /// The install folder holds the shipped archive, while the environment folder holds the
        /// AppConfig working folders Temporary, Extracted and Current.
        /// </summary>
        private static readonly string _InstallFolder = ApplicationData.InstallFolder;
        private static readonly string _EnvironmentFolder = ApplicationData.EnvironmentFolder;
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ConfigurationManager));
        /// <summary>
        /// Applied to the archive path before anything is copied or expanded; a false result makes
        /// LoadAppConfig return with only the DefaultConfig instance.
        /// </summary>
        private static readonly Func<string, bool> _IsTorritixSigned = VerificationProvider.IsTorritixSigned;

        private static string InstalledConfigPath => Path.Combine(_InstallFolder, ROOT_FOLDER, CAB_FILE_NAME);
        /// <summary>
        /// These properties are recomputed on each access and resolve to AppConfig\Temporary,
        /// AppConfig\Extracted and AppConfig\Current under the environment folder.
        /// </summary>
        private static string TempConfigFolderPath => Path.Combine(_EnvironmentFolder, ROOT_FOLDER, TEMP_FOLDER);
        private static string TempConfigPath => Path.Combine(TempConfigFolderPath, CAB_FILE_NAME);
        private static string ExtractedFolderPath => Path.Combine(_EnvironmentFolder, ROOT_FOLDER, EXTRACTED_FOLDER);
        private static string CurrentFolderPath => Path.Combine(_EnvironmentFolder, ROOT_FOLDER, CURRENT_FOLDER);

        /// <summary>
        /// Replaced by the AppVersion app setting in the static constructor; LoadVersionConfig
        /// compares it to ConfigMap.AppVersion with ordinal, case-sensitive string equality.
        /// </summary>
        private static readonly string _AppVersion = "1.0"; 
        /// <summary>
        /// Filled once by LoadModelAndBiosId; if the query fails these stay empty and Unknown, and
        /// the LOB and platform layers are then skipped.
        /// </summary>
        private static string _BiosId = string.Empty;
        private static SystemModel _Model = SystemModel.Unknown;
        /// <summary>
        /// Either replaced wholesale by the saved Metadata.xml or filled field by field during a
        /// rebuild, then serialized by SaveAppConfig.
        /// </summary>
        private static Metadata _Metadata = new Metadata();
        private static readonly object _Locker = new object();
        private static readonly IPathValidator _PathValidator = new PathValidator();
        /// <summary>
        /// Each ?. step yields null when a key level is missing, so this field and the two below
        /// can be null; all three are opened writable under LocalMachine.
        /// </summary>
        private static readonly RegistryKey _RalveZaRegistryKey = Registry.LocalMachine.OpenSubKey("Software", true)?.OpenSubKey("Torritix", true)?.OpenSubKey("RalveZa", true);
        private static readonly RegistryKey _ConfigPolicyRegistryKey = Registry.LocalMachine.OpenSubKey("Software", true)?.OpenSubKey("Torritix", true)?.OpenSubKey("RalveZa", true)?.OpenSubKey("ConfigPolicy", true);
        private static readonly RegistryKey _FeatureRegistryKey = Registry.LocalMachine.OpenSubKey("Software", true)?.OpenSubKey("Torritix", true)?.OpenSubKey("RalveZa", true)?.OpenSubKey("Features", true);

        /// <summary>
        /// Each feature maps to comma-separated plugin names that GetExclusionList splits, so
        /// turning Power off excludes three plugins; features not in the map exclude nothing.
        /// </summary>
        private static readonly Dictionary<SelectedFeature.FeatureName, string> _FeatureNamePluginMap = new Dictionary<SelectedFeature.FeatureName, string>
        {
            { SelectedFeature.FeatureName.Analytics, "IAnalytics" },
            { SelectedFeature.FeatureName.Applications, "IAppPerformance" },
            { SelectedFeature.FeatureName.Audio, "IAudio" },
            { SelectedFeature.FeatureName.Network, "INetwork" },
            { SelectedFeature.FeatureName.Power, "IBatteryExtender,IDynamicCharge,ISystemPowerConfiguration" },
            { SelectedFeature.FeatureName.PresenceDetection, "IProximitySensor" },
            { SelectedFeature.FeatureName.Collaboration, "ICollaboration" },
        };

        /// <summary>
        /// Runs before any member is first used, so the version, model and SKU are set before
        /// Initialize can load the archive.
        /// </summary>
        static ConfigurationManager()
        {
            // A missing or empty AppVersion setting leaves the 1.0 default in place.
            string version = System.Configuration.ConfigurationManager.AppSettings.Get("AppVersion");
            if (!string.IsNullOrEmpty(version))
            {
                _AppVersion = version;
            }
            LoadModelAndBiosId(ref _Model, ref _BiosId);
        }
        
        /// <summary>
        /// Ends by pushing ProductId to the registry on both branches; any exception inside the
        /// lock is logged and swallowed, leaving _Metadata as it was at that point.
        /// </summary>
        public static void Initialize()
        {
            try
            {
                lock (_Locker)
                {
                    // Current must exist before Metadata.xml is read and before SaveAppConfig
                    // writes group files into it.
                    Directory.CreateDirectory(CurrentFolderPath);

                    // The condition below treats a null result the same as settings that were
                    // never saved.
                    Metadata currentMetadata = Xml.Deserialize<Metadata>(new FileInfo(Path.Combine(CurrentFolderPath, METADATA_XML)));
                    FileInfo installedFile = new FileInfo(InstalledConfigPath);
                    // ToFileTime gives the creation time as a UTC FILETIME tick count, the same
                    // form stored in Metadata.Timestamp, so the two values compare numerically.
                    long? installedTimestamp = installedFile.Exists ? installedFile.CreationTime.ToFileTime() : (long?)null;
                    // Current settings are reused only when Metadata.xml holds a checksum and a
                    // timestamp, and that timestamp is not older than the installed archive's creation
                    // time. If the archive is missing, its timestamp is null, so saved settings
                    // stay in use. Example: saved 132000 and installed 132000 keeps the saved
                    // settings; saved 131000 and installed 132000 reloads the archive.
                    if (currentMetadata != null && !string.IsNullOrEmpty(currentMetadata.Checksum) && currentMetadata.Timestamp != null && !(installedTimestamp != null && Convert.ToInt64(currentMetadata.Timestamp) < installedTimestamp))
                    {
                        _Metadata = currentMetadata;    // Update _Metadata by Metadata.xml in Current folder if metadata has been saved and installed config is not updated.
                    }
                    else
                    {
                        // Even on failure, appConfig holds at least the DefaultConfig instance
                        // that LoadAppConfig creates first, and it is saved regardless.
                        if (!LoadAppConfig(InstalledConfigPath, out AppConfig appConfig))
                        {
                            _Logger.Error($"Initialize: Failed to load {CAB_FILE_NAME}. Use hard-coded default config.");
                        }

                        // Stamping the archive's creation time makes the next start reuse these
                        // files until a newer archive appears. A missing archive stores null,
                        // which forces another reload next time.
                        _Metadata.Timestamp = installedTimestamp?.ToString();
                        SaveAppConfig(appConfig);
                    }

                    // On the reuse path the id comes from the saved metadata; on the rebuild path
                    // it comes from the IndexConfig.xml just read.
                    UpdateProductId(ProductId);
                }
            }
            catch (Exception ex)
            {
                _Logger.Error($"{nameof(ConfigurationManager)}: Failed to initialize by installed config: {CAB_FILE_NAME}", ex);
            }
        }

        /// <summary>
        /// Exceptions are logged and not rethrown, so a registry failure never aborts Initialize.
        /// </summary>
        private static void UpdateProductId(string productId)
        {
            try
            {
                _RalveZaRegistryKey.SetRegKeyString("ProductId", productId);
            }
            catch (Exception ex)
            {
                _Logger.Error("Failed to update productId.", ex);
            }
        }

        /// <summary>
        /// Meaningful only after Initialize has reused or rebuilt _Metadata; before that it returns
        /// whatever a new Metadata holds.
        /// </summary>
        public static string ProductId
        {
            get
            {
                return _Metadata.ProductId;
            }
        }

        /// <summary>
        /// Binds PersistentSettings to a local Configuration.cfg through an XML file storage and a
        /// first-read/last-write selector; errors are logged and not rethrown.
        /// </summary>
        public static void ConfigureSettingsFile()
        {
            try
            {
                var localFile = new XmlFileStorage(ApplicationData.GetLocalPathName("Configuration.cfg"));
                var selector = new Torritix.Obviria.Configuration.Selector.FirstReadLastWriteSelector(localFile);
                ConfigManager.Configure(typeof(PersistentSettings), selector, true);
                _Logger.Info("ConfigureSettingsFile - Persistent settings file configured.");
            }
            catch (Exception ex)
            {
                _Logger.Error("ConfigureSettingsFile: Failed to configure persistent settings file. Exception: ", ex);
            }
        }

        /// <summary>
        /// The registry value name is the enum member's name, and its text is parsed
        /// case-insensitively: a value "true" for HeadlessMode yields True. Empty, missing or
        /// unparseable text, or any exception, returns defaultValue. Enum.TryParse also accepts
        /// numeric text.
        /// </summary>
        public static ConfigPolicy.ConfigPolicyValue GetConfigPolicy(ConfigPolicy.ConfigPolicyType configPolicy, ConfigPolicy.ConfigPolicyValue defaultValue = ConfigPolicy.ConfigPolicyValue.NotFound)
        {
            try
            {                
                if (Enum.TryParse(_ConfigPolicyRegistryKey.GetRegKeyString(Enum.GetName(typeof(ConfigPolicy.ConfigPolicyType), configPolicy), ""), true, out ConfigPolicy.ConfigPolicyValue configPolicyValue))
                    return configPolicyValue;
                else
                    return defaultValue;
            }
            catch (Exception ex)
            {
                _Logger.Error($"Failed to get config policy {configPolicy}, return default value {defaultValue}", ex);
                return defaultValue;
            }
        }

        /// <summary>
        /// Performs the same name-based, case-insensitive lookup as GetConfigPolicy, but against
        /// the Features key.
        /// </summary>
        public static SelectedFeature.FeatureValue GetSelectedFeature(SelectedFeature.FeatureName featureName, SelectedFeature.FeatureValue defaultValue = SelectedFeature.FeatureValue.NotFound)
        {
            try
            {
                if (Enum.TryParse(_FeatureRegistryKey.GetRegKeyString(Enum.GetName(typeof(SelectedFeature.FeatureName), featureName), ""), true, out SelectedFeature.FeatureValue selectedFeature))
                    return selectedFeature;
                else
                    return defaultValue;
            }
            catch (Exception ex)
            {
                _Logger.Error($"Failed to get feature selection for {featureName}, return default value {defaultValue}", ex);
                return defaultValue;
            }
        }

        /// <summary>
        /// This overload takes the value name verbatim, so it can read features that have no
        /// FeatureName member.
        /// </summary>
        public static SelectedFeature.FeatureValue GetSelectedFeature(string featureName, SelectedFeature.FeatureValue defaultValue = SelectedFeature.FeatureValue.NotFound)
        {
            try
            {
                if (Enum.TryParse(_FeatureRegistryKey.GetRegKeyString(featureName, ""), true, out SelectedFeature.FeatureValue selectedFeature))
                    return selectedFeature;
                else
                    return defaultValue;
            }
            catch (Exception ex)
            {
                _Logger.Error($"Failed to get feature selection for {featureName}, return default value {defaultValue}", ex);
                return defaultValue;
            }
        }

        /// <summary>
        /// An absent value reads as "true". Text other than true or false, in any case, makes
        /// TryParse return false, so the result is false.
        /// </summary>
        public static bool IsDefaultInstallType()
        {
            bool.TryParse(_FeatureRegistryKey.GetRegKeyString("IsDefaultMode", "true"), out bool isDefault);
            return isDefault;
        }

        /// <summary>
        /// Convert.ToBoolean throws on any text other than true or false; the catch turns that, or
        /// a registry failure, into false.
        /// </summary>
        public static bool IsSilentInstall()
        {
            try
            {
                return Convert.ToBoolean(_RalveZaRegistryKey.GetRegKeyString("SilentInstall", bool.FalseString));
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Uses the same parsing and fallback as IsSilentInstall; DeleteFactoryConfig removes this
        /// value, after which this returns false.
        /// </summary>
        public static bool IsFactory()
        {
            try
            {
                return Convert.ToBoolean(_RalveZaRegistryKey.GetRegKeyString("Factory", bool.FalseString));
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns an empty string both when the value is absent and when reading fails.
        /// </summary>
        public static string GetInstallMode()
        {
            try
            {
                return _RalveZaRegistryKey.GetRegKeyString("InstallMode", string.Empty);
            }
            catch
            {
                return string.Empty;
            }
        }

        public static string GetPreviousProductVersion()
        {
            try
            {
                return _RalveZaRegistryKey.GetRegKeyString("PreviousVersion", string.Empty);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// A missing Factory value is ignored because throwOnMissingValue is false, and a null key
        /// skips the call entirely.
        /// </summary>
        public static void DeleteFactoryConfig()
        {
            _RalveZaRegistryKey?.DeleteValue("Factory", false);
        }

        /// <summary>
        /// Returns an empty string when the value is absent but null on error, so callers must
        /// handle both results.
        /// </summary>
        public static string GetInstallDateTime()
        {
            try
            {
                return _RalveZaRegistryKey.GetRegKeyString("InstallDateTime", "");
            }
            catch (Exception ex)
            {
                _Logger.Error("Failed to get install date time.", ex);
                return null;
            }
        }

        public static string GetUpdateDateTime()
        {
            try
            {
                return _RalveZaRegistryKey.GetRegKeyString("UpdateDateTime", "");
            }
            catch (Exception ex)
            {
                _Logger.Error("Failed to get update date time.", ex);
                return null;
            }
        }

        /// <summary>
        /// Collects plugin names to skip: headless mode adds four fixed names, and each feature set
        /// to False adds its mapped names. The HashSet removes repeats, so headless mode plus
        /// Audio=False yields IAudio once. The returned order is not defined. Any error returns an
        /// empty list, which excludes nothing.
        /// </summary>
        public static List<string> GetExclusionList()
        {
            try
            {
                var exclusionList = new HashSet<string>();

                if (GetConfigPolicy(ConfigPolicy.ConfigPolicyType.HeadlessMode, LorveVan.ConfigPolicy.ConfigPolicyValue.NotFound) == ConfigPolicy.ConfigPolicyValue.True)
                {
                    exclusionList.Add("IProximitySensor");
                    exclusionList.Add("IAudio");
                    exclusionList.Add("IAnalytics");
                    exclusionList.Add("ICollaboration");
                }


                // Only features explicitly set to False count; NotFound or True add nothing.
                foreach (SelectedFeature.FeatureName featureName in Enum.GetValues(typeof(SelectedFeature.FeatureName)))
                {
                    if (GetSelectedFeature(featureName, SelectedFeature.FeatureValue.NotFound) == SelectedFeature.FeatureValue.False && _FeatureNamePluginMap.ContainsKey(featureName))
                    {
                        foreach (string plugin in _FeatureNamePluginMap[featureName].Split(','))
                        {
                            exclusionList.Add(plugin);
                        }
                    }
                }

                if (exclusionList.Any())
                    _Logger.Info("GetExclusionList: " + string.Join(", ", exclusionList.ToArray()) + " excluded per policy");

                return exclusionList.ToList();
            }
            catch (Exception ex)
            {
                _Logger.Error("Failed to get exclusion list. " + ex.Message, ex);
                return new List<string>();
            }
        }

        /// <summary>
        /// Removes the named policy value from the ConfigPolicy key; a null key or a missing value
        /// is a no-op.
        /// </summary>
        public static void DeleteConfigPoligy(ConfigPolicy.ConfigPolicyType configPolicyType)
        {
            if (_ConfigPolicyRegistryKey == null)
            {
                return;
            }

            // Enum.GetName returns null for a value with no named member, and that skips the
            // delete.
            var configPolicyEntryName = EnumGetName(configPolicyType);

            if (!string.IsNullOrEmpty(configPolicyEntryName))
            {
                _ConfigPolicyRegistryKey.DeleteValue(configPolicyEntryName, false);
            }
        }

        private static string EnumGetName<T>(T value) where T : Enum
        {
            return Enum.GetName(typeof(T), value);
        }

        /// <summary>
        /// The steps run in a fixed order: existence check, signature check, copy, expand, index,
        /// version config, then the three layers. Any failure before merging returns false with
        /// config as a bare DefaultConfig. The finally block deletes Temporary on every exit,
        /// including the early returns.
        /// </summary>
        private static bool LoadAppConfig(string filePath, out AppConfig config)
        {
            config = new DefaultConfig();

            try
            {
                if (!File.Exists(filePath))
                {
                    _Logger.Error($"{nameof(LoadAppConfig)}: Config {CAB_FILE_NAME} does not exist");
                    return false;
                }

                //verify config is proper signed
                if (!_IsTorritixSigned(filePath))
                {
                    _Logger.Error($"{nameof(LoadAppConfig)}: Config {CAB_FILE_NAME} is not properly signed");
                    return false;
                }

                // Overwriting any archive left from an earlier run keeps the expansion input
                // identical to the installed file.
                Directory.CreateDirectory(TempConfigFolderPath);
                File.Copy(filePath, TempConfigPath, true);

                if (!ExpandCabFileInStaThread(TempConfigPath, ExtractedFolderPath))
                {
                    return false;
                }

                // Also sets _Metadata.ProductId as a side effect.
                IndexConfig indexConfig = LoadIndexConfig();
                if (indexConfig == null)
                {
                    _Logger.Error($"{nameof(LoadAppConfig)}: Failed to load {INDEX_CONFIG_FILE_NAME}");
                    return false;
                }

                // Sets _Metadata.VersionConfig; a null result means no usable map entry, or a file
                // that failed path validation or parsing.
                AppConfig versionConfig = LoadVersionConfig(indexConfig);
                if (versionConfig == null)
                {
                    _Logger.Error($"{nameof(LoadAppConfig)}: Failed to load version config {_Metadata.VersionConfig}");
                    return false;
                }

                // Each loader returns null when its entry or file is missing, and MergeConfigs
                // skips a null source, so the load still succeeds with fewer layers.
                AppConfig defaultConfig = LoadDefaultConfig(versionConfig);
                AppConfig lobConfig = LoadLobConfig(versionConfig);
                AppConfig platformConfig = LoadPlatformConfig(versionConfig);

                // Combine defaultConfig, lobConfig and platformConfig by this order. Later configs will override former configs.
                MergeConfigs(config, defaultConfig);
                // If the default layer sets property X in group G to 1 and the platform layer sets
                // it to 2, the merged result holds 2.
                MergeConfigs(config, lobConfig);
                MergeConfigs(config, platformConfig);

                return true;
            }
            catch (Exception ex)
            {
                _Logger.Error($"{nameof(LoadAppConfig)}: Failed to load {CAB_FILE_NAME}", ex);
                return false;
            }
            finally
            {
                // Only Temporary and its copied archive are removed; Extracted keeps the expanded
                // files, and a delete failure is logged without changing the result.
                try
                {
                    if (Directory.Exists(TempConfigFolderPath))
                    {
                        Directory.Delete(TempConfigFolderPath, true);
                    }
                }
                catch (Exception ex)
                {
                    _Logger.Error($"{nameof(LoadAppConfig)}: Failed to delete Temporary folder", ex);
                }
            }
        }

        // Merge source config into target config whose basic unit is Property.
        private static void MergeConfigs(AppConfig target, AppConfig source)
        {
            // Groups, and properties within a group, are matched by name case-insensitively;
            // source entries with empty names are dropped.
            if (target == null || source == null)
            {
                return;
            }

            // Replace current Config Version by new version loaded.
            target.ConfigVersion = source.ConfigVersion;

            // When target has no groups, the new list holds the same Group objects as the source
            // instead of copies, unlike the per-group paths below.
            if (target.Groups == null)
            {
                target.Groups = new List<Group>(source.Groups);
                return;
            }

            foreach (Group group in source.Groups)
            {
                if (string.IsNullOrEmpty(group.Name))
                {
                    continue;
                }

                Group existGroup = target.Groups.FirstOrDefault(g => group.Name.Equals(g.Name, StringComparison.OrdinalIgnoreCase));

                if (existGroup == null)
                {
                    // A group missing from target gets a new property list, but that list holds
                    // the same Property objects as the source.
                    target.Groups.Add(new Group(group.Name, group.Properties == null ? null : new List<Property>(group.Properties)));
                    continue;
                }

                // A target group without a property list takes a copy of the source list, or stays
                // null if the source has none.
                if (existGroup.Properties == null)
                {
                    existGroup.Properties = group.Properties == null ? null : new List<Property>(group.Properties);
                    continue;
                }

                if (group.Properties == null)
                {
                    continue;
                }

                foreach (Property property in group.Properties)
                {
                    if (string.IsNullOrEmpty(property.Name))
                    {
                        continue;
                    }

                    Property existProperty = existGroup.Properties.FirstOrDefault(p => property.Name.Equals(p.Name, StringComparison.OrdinalIgnoreCase));

                    // For an existing property, Value and ValueList are both replaced. If target X
                    // has ValueList [a,b] and source X has only Value 1, the merged X has Value 1
                    // and a null ValueList.
                    if (existProperty == null)
                    {
                        existGroup.Properties.Add(new Property(property.Name, property.Value == null ? null : new Value(property.Value.Text), property.ValueList == null ? null : new ValueList(new List<Value>(property.ValueList.Values))));
                    }
                    else
                    {
                        existProperty.Value = property.Value == null ? null : new Value(property.Value.Text);
                        existProperty.ValueList = property.ValueList == null ? null : new ValueList(new List<Value>(property.ValueList.Values));
                    }
                }
            }
        }

        /// <summary>
        /// Any exception, including the one thrown when the deserialized result is null, is logged
        /// and returns null.
        /// </summary>
        private static IndexConfig LoadIndexConfig()
        {
            try
            {
                IndexConfig indexConfig = Xml.Deserialize<IndexConfig>(new FileInfo(Path.Combine(ExtractedFolderPath, INDEX_CONFIG_FILE_NAME)));
                _Metadata.ProductId = indexConfig.ProductId;
                return indexConfig;
            }
            catch
            {
                _Logger.Error($"{nameof(LoadIndexConfig)}: Failed to get Index Config");
                return null;
            }
        }

        private static AppConfig LoadVersionConfig(IndexConfig indexConfig)
        {
            AppConfig versionConfig = null;

            try
            {
                // Get version config by comparing current Application version and ConfigMap.AppVersion.
                // Use the first config file if not found, or use the matched config file.
                ConfigMap configMap = indexConfig.ConfigMaps.FirstOrDefault(c => c.AppVersion.Equals(_AppVersion));
                // With maps listed for 2.0 then 1.0 and an app version of 3.0, no map matches, so
                // the 2.0 entry's Text becomes the file name.
                _Metadata.VersionConfig = configMap?.Text ?? indexConfig.ConfigMaps.FirstOrDefault()?.Text;

                if (string.IsNullOrEmpty(_Metadata.VersionConfig))
                {
                    _Logger.Error($"LoadVersionConfig: Failed to get config from any version in {INDEX_CONFIG_FILE_NAME}");
                    return null;
                }

                // The name comes from archive content, so only a path that ValidateExistedFilePath
                // accepts under Extracted is deserialized; otherwise the result stays null.
                if (_PathValidator.ValidateExistedFilePath(ExtractedFolderPath, _Metadata.VersionConfig + CONFIG_EXTENSION, out var validatedPath, true))
                {
                    versionConfig = Xml.Deserialize<AppConfig>(new FileInfo(validatedPath));
                }
            }
            catch
            {
                _Logger.Error($"{nameof(LoadVersionConfig)}: Failed to get version Config");
            }

            return versionConfig;
        }

        private static AppConfig LoadDefaultConfig(AppConfig versionConfig)
        {
            AppConfig defaultConfig = null;

            try
            {
                // The file name is the Value text of property Default in group DefaultConfig, both
                // matched case-insensitively; any missing link in the chain gives null.
                _Metadata.DefaultConfig = versionConfig?.Groups?.FirstOrDefault(g => "DefaultConfig".Equals(g?.Name, StringComparison.OrdinalIgnoreCase))?.Properties?.FirstOrDefault(p => "Default".Equals(p?.Name, StringComparison.OrdinalIgnoreCase))?.Value?.Text;

                if (string.IsNullOrEmpty(_Metadata.DefaultConfig))
                {
                    _Logger.Error($"{nameof(LoadDefaultConfig)}: Failed to load {_Metadata.DefaultConfig}{CONFIG_EXTENSION}");
                    return null;
                }

                if (_PathValidator.ValidateExistedFilePath(ExtractedFolderPath, _Metadata.DefaultConfig + CONFIG_EXTENSION, out var validatedPath, true))
                {
                    defaultConfig = Xml.Deserialize<AppConfig>(new FileInfo(validatedPath));
                }
            }
            catch
            {
                _Logger.Error($"{nameof(LoadDefaultConfig)}: Failed to get default Config");
            }

            return defaultConfig;
        }

        private static AppConfig LoadLobConfig(AppConfig versionConfig)
        {
            AppConfig lobConfig = null;

            try
            {
                // An Unknown model has no property name to match in ConfigByLOB, so this layer is
                // skipped.
                if (_Model == SystemModel.Unknown)
                {
                    _Logger.Error($"{nameof(LoadLobConfig)}: Failed to load Lob config due to unknown model");
                    return null;
                }

                Group group = versionConfig.Groups?.FirstOrDefault(g => "ConfigByLOB".Equals(g?.Name, StringComparison.OrdinalIgnoreCase));
                // The property name is the SystemModel member name, compared case-insensitively.
                _Metadata.LobConfig = group?.Properties?.FirstOrDefault(p => _Model.ToString().Equals(p?.Name, StringComparison.OrdinalIgnoreCase))?.Value?.Text;

                if (string.IsNullOrEmpty(_Metadata.LobConfig))
                {
                    // An unmatched model is logged as info and only drops this layer from the
                    // merge.
                    _Logger.Info($"{nameof(LoadLobConfig)}: Failed to get lobConfig");
                    return null;
                }

                if (_PathValidator.ValidateExistedFilePath(ExtractedFolderPath, _Metadata.LobConfig + CONFIG_EXTENSION, out var validatedPath, true))
                {
                    lobConfig = Xml.Deserialize<AppConfig>(new FileInfo(validatedPath));
                }
            }
            catch
            {
                _Logger.Error($"{nameof(LoadLobConfig)}: Failed to get lobConfig");
            }

            return lobConfig;
        }

        private static AppConfig LoadPlatformConfig(AppConfig versionConfig)
        {
            AppConfig platformConfig = null;

            try
            {
                // Platform entries in ConfigByPlatform are keyed by the SKU number, so an empty
                // SKU means nothing can match.
                if (string.IsNullOrEmpty(_BiosId))
                {
                    _Logger.Error($"{nameof(LoadPlatformConfig)}: Failed to load platform config due to null or empty BiosId");
                    return null;
                }

                // Matches the group name case-insensitively, then a property whose name equals the
                // SKU, also case-insensitively.
                Property property = versionConfig.Groups?.FirstOrDefault(g => "ConfigByPlatform".Equals(g?.Name, StringComparison.OrdinalIgnoreCase))?.Properties?.FirstOrDefault(p => _BiosId.Equals(p?.Name, StringComparison.OrdinalIgnoreCase));
                _Metadata.PlatformConfig = property?.Value?.Text;

                if (string.IsNullOrEmpty(_Metadata.PlatformConfig))
                {
                    _Logger.Info($"{nameof(LoadPlatformConfig)}: Unknown platform: " + _BiosId);
                    return null;
                }
                if (_PathValidator.ValidateExistedFilePath(ExtractedFolderPath, _Metadata.PlatformConfig + CONFIG_EXTENSION, out var validatedPath, true))
                {
                    platformConfig = Xml.Deserialize<AppConfig>(new FileInfo(validatedPath));
                }
            }
            catch
            {
                _Logger.Error($"{nameof(LoadPlatformConfig)}: Failed to get Platform Config");
            }

            return platformConfig;
        }

        // Load current Model ID and BIOS ID.
        // see https://docs.microsoft.com/en-us/windows/win32/cimwin32prov/win32-computersystem
        //
        // The Model ID is converted from the computer model name and the "system sku number" is used as BIOS ID.
        [ExcludeFromCodeCoverage]
        private static void LoadModelAndBiosId(ref SystemModel model, ref string biosId)
        {
            // The out string from ConvertToModelID is not used.
            string dummyModelString = default;

            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"Select Model, SystemSKUNumber from Win32_ComputerSystem"))
                {
                    // Both refs are overwritten on each row, so the last row wins; with no rows
                    // they keep Unknown and the empty string.
                    foreach (ManagementBaseObject mbo in searcher.Get())
                    {
                        model = PlatformInfo.ConvertToModelID((string)mbo.GetPropertyValue("Model"), out dummyModelString);
                        // A null SKU property casts to null, which LoadPlatformConfig treats the
                        // same as an empty string.
                        biosId = (string)mbo.GetPropertyValue("SystemSKUNumber");
                    }
                }
            }
            catch (Exception ex)
            {
                _Logger.Error($"{nameof(LoadModelAndBiosId)}: Failed to load LOB or BIOS ID. {ex.Message}");
            }
        }

        /// <summary>
        /// Runs the shell copy on a dedicated STA thread and joins it, so the call blocks until
        /// extraction ends. The worker thread writes result, and this method reads it after Join.
        /// </summary>
        private static bool ExpandCabFileInStaThread(string cabFile, string destFolder)
        {
            bool result = false;
            try
            {
                // Relative paths are resolved against the process's current directory before the
                // thread starts.
                if (!Path.IsPathRooted(cabFile))
                {
                    cabFile = Path.Combine(Directory.GetCurrentDirectory(), cabFile);
                }
                if (!Path.IsPathRooted(destFolder))
                {
                    destFolder = Path.Combine(Directory.GetCurrentDirectory(), destFolder);
                }

                Thread extractorThread = new Thread(() =>
                {
                    try
                    {
                        // Wiping and recreating Extracted keeps files from an earlier archive from
                        // mixing with the new ones.
                        if (Directory.Exists(destFolder))
                        {
                            Directory.Delete(destFolder, true);
                        }
                        Directory.CreateDirectory(destFolder);

                        // The instance is cast to Shell32.Shell; its NameSpace on the archive
                        // lists the items that CopyHere copies into the destination folder.
                        var Shell = (Shell32.Shell)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("13709620-C279-11CE-A49E-444553540000")));
                        // FOF_SILENT | FOF_NOCONFIRMATION | FOF_NOERRORUI
                        Shell.NameSpace(destFolder).CopyHere(Shell.NameSpace(cabFile).Items(), 1044);
                        // Set only when CopyHere returns without throwing; a failure leaves result
                        // false.
                        result = true;
                    }
                    catch (Exception ex)
                    {
                        _Logger.Error($"{nameof(ExpandCabFileInStaThread)}: Files cannot be extracted", ex);
                    }

                });

                // The apartment state must be set before Start.
                extractorThread.SetApartmentState(ApartmentState.STA);
                extractorThread.Start();
                extractorThread.Join();

                return result;
            }
            catch (Exception ex)
            {
                _Logger.Error($"{nameof(ExpandCabFileInStaThread)}: Failed to start STA thread to expand {CAB_FILE_NAME}", ex);
                return false;
            }
        }

        /// <summary>
        /// Update new config by AppConfig into its original xml file.
        /// </summary>
        /// <param name="appConfig">New config.</param>
        private static void SaveAppConfig(AppConfig appConfig)
        {
            try
            {
                // The full path is resolved once and used for every group file and for
                // Metadata.xml.
                var currentFolderPath = Path.GetFullPath(CurrentFolderPath);

                // Save loaded configs as xml files in Current folder, one file per group.
                foreach (Group group in appConfig.Groups)
                {
                    // Each group is wrapped in its own AppConfig, so a group named Audio is
                    // written as Current\Audio.xml.
                    AppConfig newAppConfig = new AppConfig()
                    {
                        Groups = new List<Group>()
                        {
                            group
                        }
                    };
                    string groupConfigFileName = group.Name + CONFIG_EXTENSION;
                    // Path.Combine would discard the Current folder if given a rooted name, so a
                    // group whose name forms a rooted path is not written.
                    if (!Path.IsPathRooted(groupConfigFileName))
                        Xml.Serialize(newAppConfig, new FileInfo(Path.Combine(currentFolderPath, groupConfigFileName)));
                }

                // Save metadata into meta data file in Current folder.
                _Metadata.ConfigVersion = appConfig.ConfigVersion;
                // Initialize reads this file back on the next start to decide whether the saved
                // group files can be reused.
                Xml.Serialize(_Metadata, new FileInfo(Path.Combine(currentFolderPath, METADATA_XML)));
            }
            catch (Exception ex)
            {
                // Errors are logged only, so Initialize still goes on to update ProductId.
                _Logger.Error($"{nameof(SaveAppConfig)}: Failed to update configuration", ex);
            }
        }
    }
}
