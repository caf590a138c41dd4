/*
 * Builds the application's settings from a signed cabinet file beside the executing assembly. The
 * static constructor reads the model and SKU number from WMI and checks the cabinet's signature
 * before first use. LoadAppConfig checks the signature again, expands the cabinet into a
 * TempConfig folder on an STA thread, reads IndexConfig.xml, and picks a version config. It then
 * resolves three layer files from that config: default, by model and by SKU number. These are
 * merged in that order, so later layers override earlier ones, and the temp folder is deleted on
 * every path out. _Model, _BiosId and _ProductId are shared static state filled along the way.
 */
using Torritix.Obviria.Logger;
using Torritix.Obviria.Verification;
using TorvoRia;
using Microsoft.Win32;
using ModularDeploymentValidator.Configuration;
using Shell32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Authentication;
using System.Threading;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ModularDeploymentValidator
{
    internal class ModularConfigManager
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ModularConfigManager));

        private const string CORE_SETTINGS_XML = "CoreSettings.xml";

        private const string CAB_FILE_NAME = "AppConfigModularSettings.cab";
        private const string INDEX_CONFIG_FILE_NAME = "IndexConfig.xml";
        private const string TEMP_CONFIG_FOLDER = "TempConfig";
        private const string CONFIG_EXTENSION = ".xml";
        /// <summary>
        /// Matched exactly against each config map's AppVersion in LoadVersionConfig.
        /// </summary>
        private static readonly string _AppConfigVersion = "1.0";

        /// <summary>
        /// Shell copy flags: no progress UI, answer yes to any prompt, and no error dialog, so
        /// extraction never waits on a user.
        /// </summary>
        private const int FOF_SILENT = 0x4;
        private const int FOF_NOCONFIRMATION = 0x10;
        private const int FOF_NOERRORUI = 0x400;

        /// <summary>
        /// These stay at their defaults if WMI returns no rows; LoadLobConfig and
        /// LoadPlatformConfig then skip their layers.
        /// </summary>
        private static string _BiosId = string.Empty;
        private static SystemModel _Model = SystemModel.Unknown;

        /// <summary>
        /// Null until LoadAppConfig has read the index file.
        /// </summary>
        public static string _ProductId { get; private set; }

        /// <summary>
        /// The cabinet and the temp folder both sit in the assembly's own directory, so that
        /// directory must be writable for extraction.
        /// </summary>
        private static readonly string _RootFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        private static readonly string _ConfigPath = Path.Combine(_RootFolder, CAB_FILE_NAME);
        private static readonly string _TempConfigFolderPath = Path.Combine(_RootFolder, TEMP_CONFIG_FOLDER);

        /// <summary>
        /// Runs once before first use. An exception from either step leaves the type unusable, and
        /// later accesses fail with TypeInitializationException.
        /// </summary>
        static ModularConfigManager()
        {
            LoadModelAndBiosId(ref _Model, ref _BiosId);
            // Validate the digital signature
            ValidateTorritixSigned(_ConfigPath);
        }

        private static void LoadModelAndBiosId(ref SystemModel model, ref string biosId)
        {
            try
            {
                // Each returned row overwrites model and biosId, so the last row wins; with no
                // rows both keep their initial values.
                using (var query = new ManagementObjectSearcher(new SelectQuery("Select Model, SystemSKUNumber from Win32_ComputerSystem")))
                {
                    foreach (var response in query.Get())
                    {
                        string familyName;

                        model = PlatformInfo.ConvertToModelID((string)response.GetPropertyValue("Model"), out familyName);
                        biosId = (string)response.GetPropertyValue("SystemSKUNumber");
                    }
                }
            }
            catch
            {
                // Any failure in the query or conversion becomes this generic exception, which
                // propagates out of the static constructor.
                throw new Exception($"{nameof(LoadModelAndBiosId)}: Failed to load LOB or BIOS ID");
            }
        }

        // Must run in an STA Thread
        private static bool ExpandCabFileInStaThread(string cabFile, string destFolder)
        {
            // Written by the worker thread and read only after Join, which guarantees the write is
            // visible here.
            bool result = false;

            try
            {
                // Relative paths are resolved against the current directory so the Shell namespace
                // calls receive full paths.
                if (!Path.IsPathRooted(cabFile))
                {
                    cabFile = Path.Combine(Directory.GetCurrentDirectory(), cabFile);
                }
                if (!Path.IsPathRooted(destFolder))
                {
                    destFolder = Path.Combine(Directory.GetCurrentDirectory(), destFolder);
                }

                Thread shellThread = new Thread(() =>
                {
                    try
                    {
                        // Wiping and recreating the destination ensures that only this cabinet's
                        // files are present afterwards.
                        if (Directory.Exists(destFolder))
                        {
                            Directory.Delete(destFolder, true);
                        }

                        Directory.CreateDirectory(destFolder);
                        Shell shell = (Shell)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("13709620-C279-11CE-A49E-444553540000")));
                        var folder = shell.NameSpace(destFolder);

                        // Opening the cabinet as a shell folder and copying its items into the
                        // destination is what performs the extraction.
                        var cab = shell.NameSpace(cabFile).Items();
                        folder.CopyHere(cab, FOF_SILENT | FOF_NOCONFIRMATION | FOF_NOERRORUI);

                        result = true;
                    }
                    catch (Exception ex)
                    {
                        // Errors inside the thread are logged here and leave result false; they do
                        // not reach the caller's catch.
                        _Logger.Error($"{nameof(ExpandCabFileInStaThread)}: Files cannot be extracted", ex);
                    }
                });
                // The apartment state must be set before Start, because it cannot be changed once
                // the thread is running.
                shellThread.SetApartmentState(ApartmentState.STA);
                shellThread.Start();
                //wait certainly as expected.
                shellThread.Join();

                return result;
            }
            catch (Exception ex)
            {
                // Covers failures to create or start the thread itself.
                _Logger.Error($"{nameof(ExpandCabFileInStaThread)}: Failed to start STA thread to expand.", ex);
                return false;
            }
        }

        public static void LoadAppConfig(out AppConfig config)
        {
            // Assigned before the try, so the out parameter always holds an object even when the
            // method throws.
            config = new AppConfig();

            try
            {
                if (!File.Exists(_ConfigPath))
                {
                    throw new Exception($"{nameof(LoadAppConfig)}: Config {CAB_FILE_NAME} does not exist");
                }

                // Checked again here so the signature covers the cabinet as it stands right before
                // extraction; a missing file has already been rejected above.
                ValidateTorritixSigned(_ConfigPath);

                Directory.CreateDirectory(_TempConfigFolderPath);

                if (!ExpandCabFileInStaThread(_ConfigPath, _TempConfigFolderPath))
                {
                    throw new Exception($"{nameof(LoadAppConfig)}: Failed to expand {CAB_FILE_NAME}");
                }

                IndexConfig indexConfig = LoadIndexConfig();
                if (indexConfig == null)
                {
                    throw new Exception($"{nameof(LoadAppConfig)}: Failed to load {INDEX_CONFIG_FILE_NAME}");
                }

                _ProductId = indexConfig.ProductId;
                _Logger.Info($"{nameof(LoadDefaultConfig)}: ProductId = {_ProductId}");

                AppConfig verConfig = LoadVersionConfig(indexConfig);
                if (verConfig == null)
                {
                    throw new Exception($"{nameof(LoadAppConfig)}: Failed to load version config");
                }

                // These three may return null. MergeConfigs ignores null, so a missing layer is
                // skipped, and only index or version failures abort the load.
                AppConfig defaultConfig = LoadDefaultConfig(verConfig);

                AppConfig lobConfig = LoadLobConfig(verConfig);

                AppConfig platConfig = LoadPlatformConfig(verConfig);

                // Order matters: if the default layer sets a property to "a" and the platform
                // layer sets the same group and property to "b", the result is "b".
                MergeConfigs(config, defaultConfig);
                MergeConfigs(config, lobConfig);
                MergeConfigs(config, platConfig);
            }
            catch (Exception ex)
            {
                _Logger.Error($"{nameof(LoadAppConfig)}: Failed.", ex);
                // Rethrows with the original stack; the finally block still runs first.
                throw;
            }
            finally
            {
                // The temp folder is removed whether loading succeeded or failed. A deletion error
                // is only logged, so it cannot replace the exception being rethrown.
                try
                {
                    if (Directory.Exists(_TempConfigFolderPath))
                    {
                        Directory.Delete(_TempConfigFolderPath, true);
                    }
                }
                catch (Exception e)
                {
                    _Logger.Error($"{nameof(LoadAppConfig)}: Failed to delete {_TempConfigFolderPath} folder.", e);
                }
            }
        }

        private static IndexConfig LoadIndexConfig()
        {
            try
            {
                // DeserializeFromFile already turns missing or invalid files into null; the catch
                // covers anything else.
                return DeserializeFromFile<IndexConfig>(new FileInfo(Path.Combine(_TempConfigFolderPath, INDEX_CONFIG_FILE_NAME)));
            }
            catch (Exception ex)
            {
                _Logger.Error($"{nameof(LoadIndexConfig)}: Failed.", ex);
                return null;
            }
        }

        /// <summary>
        /// load the config file for the specific app version
        /// </summary>
        private static AppConfig LoadVersionConfig(IndexConfig indexConfig)
        {
            AppConfig versionConfig = null;
            try
            {
                // Prefers the map whose AppVersion is "1.0" and otherwise takes the first map.
                // Maps [("0.9","A"),("1.0","B")] give B, and [("0.9","A")] gives A. A null
                // ConfigMaps or AppVersion throws and ends in the catch, returning null.
                string configName = indexConfig.ConfigMaps.FirstOrDefault(c => c.AppVersion.Equals(_AppConfigVersion))?.Text 
                    ?? indexConfig.ConfigMaps.FirstOrDefault()?.Text;

                if (string.IsNullOrEmpty(configName))
                {
                    _Logger.Debug($"{nameof(LoadVersionConfig)}: Failed to get config from any version in {INDEX_CONFIG_FILE_NAME}");
                    return null;
                }

                // The map text is a base name; ".xml" is appended and the file is looked up in the
                // temp folder.
                versionConfig = DeserializeFromFile<AppConfig>(new FileInfo(Path.Combine(_TempConfigFolderPath, configName + CONFIG_EXTENSION)));
            }
            catch (Exception ex)
            {
                _Logger.Error($"{nameof(LoadVersionConfig)}: Failed to get version Config.", ex);
            }

            return versionConfig;
        }

        private static AppConfig LoadDefaultConfig(AppConfig versionConfig)
        {
            AppConfig defaultConfig = null;
            try
            {
                // Follows group "DefaultConfig", then property "Default", then its value text,
                // matching names case-insensitively; any missing link yields null.
                string defaultName = versionConfig?.Groups?.FirstOrDefault(g => "DefaultConfig".Equals(g?.Name, StringComparison.OrdinalIgnoreCase))?
                    .Properties?.FirstOrDefault(p => "Default".Equals(p?.Name, StringComparison.OrdinalIgnoreCase))?
                    .Value?.Text;

                if (string.IsNullOrEmpty(defaultName))
                {
                    _Logger.Debug($"{nameof(LoadDefaultConfig)}: Failed to load DefaultConfig");
                    return null;
                }

                defaultConfig = DeserializeFromFile<AppConfig>(new FileInfo(Path.Combine(_TempConfigFolderPath, defaultName + CONFIG_EXTENSION)));
            }
            catch (Exception ex)
            {
                _Logger.Error($"{nameof(LoadDefaultConfig)}: Failed to get default Config.", ex);
            }

            return defaultConfig;
        }

        private static AppConfig LoadLobConfig(AppConfig versionConfig)
        {
            AppConfig lobConfig = null;
            try
            {
                // The throw is caught below, so an unknown model only logs and skips the model
                // layer.
                if (_Model == SystemModel.Unknown)
                {
                    throw new Exception($"{nameof(LoadLobConfig)}: Failed to load Lob config due to unknown model");
                }

                // The property name must equal the enum name of _Model, ignoring case.
                string lobName = versionConfig.Groups?.FirstOrDefault(g => "ConfigByLOB".Equals(g?.Name, StringComparison.OrdinalIgnoreCase))?
                    .Properties?.FirstOrDefault(p => _Model.ToString().Equals(p?.Name, StringComparison.OrdinalIgnoreCase))?
                    .Value?.Text;

                if (string.IsNullOrEmpty(lobName))
                {
                    _Logger.Debug($"{nameof(LoadLobConfig)}: Failed to get lobConfig");
                    return null;
                }

                lobConfig = DeserializeFromFile<AppConfig>(new FileInfo(Path.Combine(_TempConfigFolderPath, lobName + CONFIG_EXTENSION)));
            }
            catch (Exception ex)
            {
                _Logger.Error($"{nameof(LoadLobConfig)}: Failed to get lobConfig.", ex);
            }

            return lobConfig;
        }

        private static AppConfig LoadPlatformConfig(AppConfig versionConfig)
        {
            AppConfig platformConfig = null;
            try
            {
                if (string.IsNullOrEmpty(_BiosId))
                {
                    // Also caught below: without a SKU number the platform layer is skipped.
                    throw new Exception($"{nameof(LoadPlatformConfig)}: Failed to load platform config due to null or empty BiosId");
                }

                // Looks for a property in "ConfigByPlatform" whose name equals the SKU number read
                // from WMI.
                string platformName = versionConfig.Groups?.FirstOrDefault(g => "ConfigByPlatform".Equals(g?.Name, StringComparison.OrdinalIgnoreCase))?
                    .Properties?.FirstOrDefault(p => _BiosId.Equals(p?.Name, StringComparison.OrdinalIgnoreCase))?.Value?.Text;

                if (string.IsNullOrEmpty(platformName))
                {
                    _Logger.Debug($"{nameof(LoadPlatformConfig)}: Unknown platform: " + _BiosId);
                    return null;
                }

                platformConfig = DeserializeFromFile<AppConfig>(new FileInfo(Path.Combine(_TempConfigFolderPath, platformName + CONFIG_EXTENSION)));
            }
            catch (Exception ex)
            {
                // Only the message is logged here, not the full exception.
                _Logger.Error($"{nameof(LoadPlatformConfig)}: Failed to get Platform Config. " + ex.Message);
            }

            return platformConfig;
        }

        /// <summary>
        /// Merges source into target in place. Groups and properties are matched by name ignoring
        /// case, and source values replace target values. Nameless entries are skipped, and a null
        /// target or source does nothing.
        /// </summary>
        private static void MergeConfigs(AppConfig target, AppConfig source)
        {
            if (target == null || source == null)
            {
                return;
            }

            // Overwritten on each merge, so the version comes from the last non-null layer.
            target.ConfigVersion = source.ConfigVersion;

            if (target.Groups == null)
            {
                // The first layer's groups are copied into a new list, but the Group objects
                // themselves are shared with the source, and later merges modify them.
                target.Groups = new List<Group>(source.Groups);
                return;
            }

            foreach (Group group in source.Groups)
            {
                if (string.IsNullOrEmpty(group.Name))
                {
                    continue;
                }

                Group groupInTarget = target.Groups.FirstOrDefault(g => group.Name.Equals(g.Name, StringComparison.OrdinalIgnoreCase));
                if (groupInTarget == null)
                {
                    // A new Group is built with its own list, although the Property objects inside
                    // it are still shared with the source.
                    target.Groups.Add(new Group()
                    {
                        Name = group.Name,
                        Properties = group.Properties == null ? null : new List<Property>(group.Properties)
                    });
                }
                else
                {
                    if (groupInTarget.Properties == null)
                    {
                        // A target group with no properties takes a copy of the source list; if
                        // the source has none either, it stays null.
                        groupInTarget.Properties = group.Properties == null ? null : new List<Property>(group.Properties);
                    }
                    else if (group.Properties != null)
                    {
                        //merge properties into the existing group

                        foreach (Property item in group.Properties)
                        {
                            if (string.IsNullOrEmpty(item.Name))
                            {
                                continue;
                            }

                            Property propertyInTarget = groupInTarget.Properties.FirstOrDefault(p => item.Name.Equals(p.Name, StringComparison.OrdinalIgnoreCase));
                            if (propertyInTarget == null)
                            {
                                // New properties get their own Value and ValueList wrappers, so
                                // changes to the target do not reach the source's wrappers.
                                groupInTarget.Properties.Add(new Property()
                                {
                                    Name = item.Name,
                                    Value = item.Value == null ? null : new Value(item.Value.Text),
                                    ValueList = item.ValueList == null ? null : new ValueList(new List<Value>(item.ValueList.Values))
                                });
                            }
                            else
                            {
                                //updated the value
                                propertyInTarget.Value = item.Value == null ? null : new Value(item.Value.Text);
                                // Value and ValueList are both replaced, including with null. A
                                // later layer that sets only Value therefore clears an earlier
                                // ValueList.
                                propertyInTarget.ValueList = item.ValueList == null ? null : new ValueList(new List<Value>(item.ValueList.Values));
                            }
                        }
                    }
                }
            }
        }

        private static T DeserializeFromFile<T>(FileInfo xmlFile)
        {
            string msg = null;

            try
            {
                // A missing file returns default(T), which is null for these classes, and is
                // logged only at debug level.
                if (xmlFile == null || string.IsNullOrWhiteSpace(xmlFile.FullName) || !xmlFile.Exists)
                {
                    msg = xmlFile?.FullName ?? string.Empty;
                    _Logger.Debug($"{nameof(DeserializeFromFile)}: The file doesn't exist: " + msg);
                    return default(T);
                }

                XmlSerializer serializer = new XmlSerializer(typeof(T));
                XmlReaderSettings settings = new XmlReaderSettings();
                // Schema validation follows inline schemas and schemaLocation hints. With no
                // validation handler attached, errors raise exceptions that the catch below turns
                // into default(T).
                settings.ValidationType = ValidationType.Schema;
                settings.ValidationFlags |= XmlSchemaValidationFlags.ProcessInlineSchema;
                settings.ValidationFlags |= XmlSchemaValidationFlags.ProcessSchemaLocation;
                settings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
                using (XmlReader reader = XmlReader.Create(xmlFile.FullName, settings))
                {
                    return (T)serializer.Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                _Logger.Error($"{nameof(DeserializeFromFile)}: Failed to deserialize.", ex);
                return default(T);
            }
        }

        private static void ValidateTorritixSigned(string path)
        {
            FileStream stream = null;
            try
            {
                // Opening with FileShare.Read keeps other writers out while the signature is
                // checked. If the file is missing, this call throws, which from the static
                // constructor breaks type initialization.
                stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                if (!VerificationProvider.IsTorritixSigned(path))
                {
                    // An unsigned or invalid file fails with AuthenticationException; the finally
                    // block still closes the stream.
                    throw new AuthenticationException("No valid signature found for \"" + path + "\"");
                }
            }
            finally
            {
                if (stream != null)
                {
                    stream.Dispose();
                }
            }
        }
    }
}
