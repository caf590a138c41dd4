/*
 * Command-line tool with two modes, chosen by name=value arguments. With rmsymlink=true it strips
 * symlink and mount-point reparse points from a fixed ProgramData path, from each of that path's
 * ancestors and from everything beneath it. Otherwise it reads the Plugins group from the app
 * configuration, turns the licensed and unlicensed plugin names that are not blocked into feature
 * names, drops the features the hardware lacks, and prints the result as features=... on the
 * console. The factory argument only feeds the log path setup, and Main returns 0 on success or 1
 * after a caught error.
 */
using Torritix.Obviria.Logger;
using ModularDeploymentValidator.Configuration;
using ModularDeploymentValidator.Symlink;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ModularDeploymentValidator
{
    internal sealed class Program
    {
        /// <summary>
        /// Looks for a factory=value argument, matching key and value case-insensitively; the first
        /// factory key decides, so factory=TRUE gives true and factory=no gives false without
        /// reading further arguments. An argument with no '=' or with more than one, such as
        /// factory=true=1, does not split into two parts and is skipped.
        /// </summary>
        private static bool ShouldLogInWorkingDirectory(string[] args)
        {
            foreach (var argument in args)
            {
                var values = argument.Split('=');
                if (values.Length == 2 && string.Compare(values[0], "factory", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return string.Compare(values[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                }
            }

            return false;
        }

        /// <summary>
        /// Same parsing as ShouldLogInWorkingDirectory, applied to the rmsymlink key; an absent key
        /// or any value other than true gives false.
        /// </summary>
        private static bool ShouldRemoveSymlink(string[] args)
        {
            foreach (var argument in args)
            {
                var values = argument.Split('=');
                if (values.Length == 2 && string.Compare(values[0], "rmsymlink", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return string.Compare(values[1], "true", StringComparison.OrdinalIgnoreCase) == 0;
                }
            }

            return false;
        }

        /// <summary>
        /// Removes reparse points depth first: first from the directory itself, then from each
        /// subdirectory, then from its own files. A directory that does not exist is skipped.
        /// </summary>
        private static void DeleteReparsePointRecursive(DirectoryInfo directoryInfo)
        {
            if (!directoryInfo.Exists)
            {
                return;
            }

            // The directory's own reparse data is removed before enumerating it, so a linked
            // directory is walked as the plain directory left behind rather than through its link.
            var reparsePoint = directoryInfo.GetReparsePoint();
            if (reparsePoint.IsSymlink())
            {
                reparsePoint.Delete();
            }

            // Recursively process subdirectories
            foreach (var subDirectory in directoryInfo.EnumerateDirectories())
            {
                DeleteReparsePointRecursive(subDirectory);
            }

            // Process files
            foreach (var fileInfo in directoryInfo.GetFiles())
            {
                reparsePoint = fileInfo.GetReparsePoint();
                if (reparsePoint.IsSymlink())
                {
                    reparsePoint.Delete();
                }
            }
        }

        /// <summary>
        /// Walks from the target path up through each parent to the drive root. Every level that
        /// IsSymlink reports has its reparse data removed and the leftover entry deleted, and
        /// afterwards the target's contents are swept with DeleteReparsePointRecursive. Any
        /// exception stops the work, logs its message and returns 1.
        /// </summary>
        private static int RemoveSymlink()
        {
            try
            {
                var directoryInfo = new DirectoryInfo(_SymlinkTargetPath);
                while (directoryInfo != null)
                {
                    var reparsePoint = directoryInfo.GetReparsePoint();
                    if (reparsePoint.IsSymlink())
                    {
                        reparsePoint.Delete();

                        // Once the reparse data is gone the path is an ordinary directory or file,
                        // so it is deleted with the matching call; DirectoryInfo.Delete without
                        // arguments is not recursive and throws if entries remain.
                        if (Directory.Exists(directoryInfo.FullName))
                        {
                            new DirectoryInfo(directoryInfo.FullName).Delete();
                        }
                        else
                        {
                            File.Delete(directoryInfo.FullName);
                        }
                    }

                    // Parent is null at the root, which ends the loop.
                    directoryInfo = directoryInfo.Parent;
                }

                // If the target itself was a link it was deleted above, so this sweep finds it
                // missing and returns at once.
                DeleteReparsePointRecursive(new DirectoryInfo(_SymlinkTargetPath));
            }
            catch (Exception ex)
            {
                _Logger.Error(ex.Message);
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Builds the feature set and prints it. For example, Licensed = IBatteryExtender,
        /// IDynamicCharge with Blocked = IDynamicCharge leaves IBatteryExtender, which maps to
        /// Power; if every hardware check passes, the output holds Display, PurchasedApps and
        /// Power.
        /// </summary>
        private static int ModularDeploymentValidator()
        {
            const string pluginsGroupName = "Plugins";
            try
            {
                ModularConfigManager.LoadAppConfig(out var appConfig);

                // The group name is matched exactly and case-sensitively; a missing group raises
                // an error that the catch below turns into error=... and exit code 1.
                var groupPlugins = appConfig.Groups.FirstOrDefault(x => x.Name == pluginsGroupName);
                if (groupPlugins == null)
                {
                    throw new Exception("Cannot find the plugin list");
                }

                // A missing property or a missing Values list gives an empty list, so only lists
                // that are present contribute names.
                var unlicensed = groupPlugins.Properties.FirstOrDefault(x => x.Name == "Unlicensed")?.ValueList.Values?.Select(x => x.Text).ToList() ?? new List<string>();
                var licensed = groupPlugins.Properties.FirstOrDefault(x => x.Name == "Licensed")?.ValueList.Values?.Select(x => x.Text).ToList() ?? new List<string>();
                var blocked = groupPlugins.Properties.FirstOrDefault(x => x.Name == "Blocked")?.ValueList.Values?.Select(x => x.Text).ToList() ?? new List<string>();
                // Except drops every blocked name and also removes duplicates from the combined
                // list.
                var additionalFeatures = unlicensed.Concat(licensed).Except(blocked).ToList();

                // Display and PurchasedApps start in the set; being a HashSet, it keeps one entry
                // when several plugin names map to the same feature, as the three power interfaces
                // do.
                var features = new HashSet<string>()
                {
                    FeatureName.Display.ToString(),
                    FeatureName.PurchasedApps.ToString(),
                };

                foreach (var additionalFeature in additionalFeatures)
                {
                    // Plugin names without a mapping add nothing.
                    if (_FeatureMapping.ContainsKey(additionalFeature))
                    {
                        features.Add(_FeatureMapping[additionalFeature].ToString());
                    }
                }

                // Hardware checks only remove entries, and Remove does nothing when the feature
                // was never added; Display can be removed below even though it is always in the
                // starting set.
                if (!HardwareValidator.IsPowerFeatureSupported())
                {
                    features.Remove(FeatureName.Power.ToString());
                }

                if (!HardwareValidator.IsPresenceDetectionFeatureSupported())
                {
                    features.Remove(FeatureName.PresenceDetection.ToString());
                }

                if (!HardwareValidator.IsCollaborationTouchPadSupported())
                {
                    features.Remove(FeatureName.Collaboration.ToString());
                }
                if (!HardwareValidator.IsVideoSupported())
                {
                    features.Remove(FeatureName.Display.ToString());
                }

                var message = $"features={string.Join(",", features)}";
                _Logger.Debug(message);
                Console.WriteLine(message);
                return 0;
            }
            catch (Exception ex)
            {
                // The inner exception's message is used when there is one, otherwise the
                // exception's own; it goes to both the log and the console.
                var message = $"error={ex.InnerException?.Message ?? ex.Message}";
                _Logger.Error(message);
                Console.WriteLine(message);
                return 1;
            }
        }

        /// <summary>
        /// Logging is set up before either mode runs; when rmsymlink=true is given, the validator
        /// mode does not run at all.
        /// </summary>
        public static int Main(string[] args)
        {
            Log.SetLogPathName(ShouldLogInWorkingDirectory(args));
            Log.Configure<Program>();
            if (ShouldRemoveSymlink(args))
            {
                return RemoveSymlink();
            }

            return ModularDeploymentValidator();
        }
        #region Private Members

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Program));
        /// <summary>
        /// Keys must equal plugin names exactly, since the dictionary uses the default
        /// case-sensitive comparer.
        /// </summary>
        private static readonly Dictionary<string, FeatureName> _FeatureMapping = new Dictionary<string, FeatureName>
        {
            {"IBatteryExtender", FeatureName.Power},
            {"IDynamicCharge", FeatureName.Power},
            {"ISystemPowerConfiguration", FeatureName.Power},
            {"IProximitySensor", FeatureName.PresenceDetection},
            {"ICollaboration", FeatureName.Collaboration}
        };

        /// <summary>
        /// Resolves to &lt;CommonApplicationData&gt;\Torritix\RalveZa, typically under
        /// ProgramData.
        /// </summary>
        private static readonly string _SymlinkTargetPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Torritix\RalveZa");

        #endregion
    }
}
