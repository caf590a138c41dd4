using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.ServiceShell.Logger;
using Torritix.Obviria.Update;
using Torritix.Obviria.Update.Custom;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.Verification;

namespace Torritix.Obviria.Update.Operations.Domain
{
    internal class Updates
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Updates));
        private const string _BIOSPASSWORDTYPE = "Admin";
        private static BiosPasswordStatus _BIOSPASSWORDSTATUS = BiosPasswordStatus.NotSet;
        private static bool _WMIQUERYATTEMPTED = false;

        /// <summary>
        /// Checks a Dup file to see if it is a Torritix Update Package Version 3
        /// </summary>
        /// <param name="packageInfo">
        /// The Torritix Update Package object for the update in question
        /// </param>
        public static bool Is3XDup(TorritixUpdatePackageInfo packageInfo)
        {
            if (File.Exists(packageInfo.File))
            {
                FileVersionInfo fileInfo = FileVersionInfo.GetVersionInfo(packageInfo.File);

                // Major file versions 3 and 4 both count as the 3.x format; a missing file is
                // neither and so is reported as legacy.
                return ((fileInfo.FileMajorPart == 3) || (fileInfo.FileMajorPart == 4));
            }

            return false;
        }

        /// <summary>
        /// Checks a Dup file to see if it is a Torritix Update Package Version Legacy
        /// </summary>
        /// <param name="packageInfo">
        /// The Torritix Update Package object for the update in question
        /// </param>
        public static bool IsLegacyDup(TorritixUpdatePackageInfo packageInfo)
        {
            // True also when the package file does not exist, since Is3XDup returns false in that
            // case.
            return !Is3XDup(packageInfo);
        }

        /// <summary>
        /// Checks a update if it requires an ac power check
        /// </summary>
        /// <param name="packageInfo">
        /// The Torritix Update Package object for the update in question
        /// </param>
        public static bool RequiresPowerAdapter(TorritixUpdatePackageInfo packageInfo)
        {
            if (packageInfo.ComponentType.Equals(ComponentType.Bios) || packageInfo.ComponentType.Equals(ComponentType.Firmware))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks a update from componentType if it requires an ac power check
        /// </summary>
        /// <param name="componentType">
        /// The component type of the requested update in question
        /// </param>
        public static bool RequiresPowerAdapterFromComponentType(ComponentType componentType)
        {
            if (componentType.Equals(ComponentType.Bios) || componentType.Equals(ComponentType.Firmware))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the Bios Password Status based on ComponentType
        /// </summary>
        /// <param name="componentType">
        /// The component type of the requested update in question
        /// </param>
        public static BiosPasswordStatus GetBiosPasswordSetStatusFromComponentType(ComponentType componentType)
        {
            if (componentType.Equals(ComponentType.Bios) || componentType.Equals(ComponentType.Firmware))
            {
                // The firmware password status is queried from WMI once and cached in static
                // fields for every later Bios or Firmware call; call ResetBiosPasswordStatusValues
                // to force a fresh query.
                if (!_WMIQUERYATTEMPTED)
                {
                    // If the query returns NotSet, the flag still stops further queries until
                    // reset.
                    _BIOSPASSWORDSTATUS = LocalSystem.GetBiosPasswordStatusFromWmi(_BIOSPASSWORDTYPE);
                    _WMIQUERYATTEMPTED = true;
                }

                return _BIOSPASSWORDSTATUS;
            }
            else
            {
                return BiosPasswordStatus.NotApplicable;
            }
        }

        /// <summary>
        /// Gets the Bit Locker Feature Status based on ComponentType
        /// </summary>
        /// <param name="componentType">
        /// The component type of the requested update in question
        /// </param>
        /// <param name="isBitlockerStatusLogged">
        /// This values gets updated to true when BitLocker API is called from TPMStatus. This value is passed back and
        /// forth between TPMStatus and Updates(the GetBitLockerFeatureStatusFromComponentTye). When no bitlocker API are called
        /// from another classes, the value is guaranteed to be false.
        /// </param>
        public static BitLockerProtection GetBitLockerFeatureStatusFromComponentTye(ComponentType componentType, ref bool isBitlockerStatusLogged)
        {
            if (componentType.Equals(ComponentType.Bios) || componentType.Equals(ComponentType.Firmware))
            {
                // The flag is passed by reference so the callee can mark that BitLocker status was
                // already logged and the caller can avoid logging it again.
                if (LocalSystem.IsBitLockerEnabledOnAnyOSVolume(ref isBitlockerStatusLogged))
                {
                    return BitLockerProtection.Enabled;
                }
                else
                {
                    return BitLockerProtection.Disabled;
                }
            }
            else
            {
                return BitLockerProtection.NotApplicable;
            }
        }

        /// <summary>
        /// Reset the BIOS password static variables to their default states
        /// </summary>
        public static void ResetBiosPasswordStatusValues()
        {
            _BIOSPASSWORDSTATUS = BiosPasswordStatus.NotSet;
            _WMIQUERYATTEMPTED = false;
        }

        /// <summary>
        /// Determines if the update packageInfo affects the TPM measurements.
        /// </summary>
        /// <param name="packageInfo">
        /// The Torritix Update Package object for the update in question
        /// </param>
        public static bool AffectsTpmMeasurements(TorritixUpdatePackageInfo packageInfo)
        {
            if (packageInfo.ComponentType.Equals(ComponentType.Bios) || packageInfo.ComponentType.Equals(ComponentType.Firmware))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines if the update packageInfo is BIOS
        /// </summary>
        /// <param name="packageInfo">
        /// The Torritix Update Package object for the update in question
        /// </param>
        public static bool IsBIOSUpdate(TorritixUpdatePackageInfo packageInfo)
        {
            if (packageInfo.ComponentType.Equals(ComponentType.Bios))
            {
                return true;
            }

            return false;
        }

        /// <summary>
         /// Generates the default log path for a package based on its file name.
         /// </summary>
         /// <param name="torritixUpdatePackageInfo"> Information about the package.</param>
         /// <returns>The default log path for the given package.</returns>
        public static string DefaultLogPath(TorritixUpdatePackageInfo torritixUpdatePackageInfo)
        {
            if (String.IsNullOrEmpty(torritixUpdatePackageInfo.File))
            {
                return String.Empty;
            }

            var folderPath = FilePathUtility.UpdatePackageLogPath;
            // A failed directory creation is only logged; the path is still returned, so the
            // caller may find the folder absent.
            CreateDirectory(folderPath);

            // Only the file name is kept and its extension replaced; "pkg\A12.exe" gives "A12.txt"
            // in the log folder, so packages sharing a name share a log.
            var logFileName = Path.ChangeExtension(Path.GetFileName(torritixUpdatePackageInfo.File), ".txt");

            return Path.Combine(folderPath, logFileName);
        }

        /// <summary>
        /// Attempts to create a folder at a given locatiom.
        /// </summary>
        /// <param name="folderPath"> Path where the folder will be created.</param>
        /// <returns> True if the folder was successfully created, else returns false.</returns>
        private static bool CreateDirectory(string folderPath)
        {
            try
            {
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }

                return true;
            }
            catch (Exception exception)
            {
                _Logger.Warn("Unable to create directory: " + folderPath);
                _Logger.Warn(exception.Message);
                return false;
            }
        }

        /// <summary>
        /// Checks that fullPath is rooted by basePath.
        /// </summary>
        /// <param name="basePath">Base path where fullPath should be located</param>
        /// <param name="fullPath">Target full path</param>
        /// <returns>true if all path elements are canonicalized and fullPath is rooted by basePath, 
        ///          false if not rooted or running into errors while resolving path.</returns>
        public static bool CheckPathIsCanonicalized(string basePath, string fullPath)
        {
            if (string.IsNullOrEmpty(basePath) || string.IsNullOrEmpty(fullPath))
            {
                return false;
            }

            try
            {
                var fullyQualified = Path.GetFullPath(fullPath);
                // A trailing separator is added to both paths so a sibling such as "C:\Dir2" does
                // not pass as rooted by "C:\Dir"; the full path itself counts as rooted by an
                // equal base path.
                if (!fullyQualified.EndsWith("\\"))
                {
                    fullyQualified += "\\";
                }
                var fullyQualifiedBasePath = Path.GetFullPath(basePath);
                if (!fullyQualifiedBasePath.EndsWith("\\"))
                {
                    fullyQualifiedBasePath += "\\";
                }

                // The prefix check runs on fully resolved paths, so ".." segments cannot step
                // outside the base and still match.
                var rooted = fullyQualified.StartsWith(fullyQualifiedBasePath);
                if (!rooted)
                {
                    _Logger.Error("File " + fullPath + " is not properly rooted by " + basePath);
                }
                return rooted;
            }
            catch (Exception e)
            {
                _Logger.Debug(e.Message, e);
                return false;
            }
        }


        /// <summary>
        /// Try to delete file if it exists
        /// </summary>
        /// <param name="file">Location of file we are trying to delete</param>
        public static void TryDeleteFile(string file, ILog customLogger = null)
        {
            // Up to three delete attempts; a missing file ends the loop on the next pass without
            // logging, and after three failures the method returns silently.
            int retry = 3;
            while (retry-- > 0)
            {
                try
                {
                    if (File.Exists(file))
                    { // if the file doesn't exist, we're done!
                        File.Delete(file);
                        LogManager.CustomLog(customLogger, _Logger, logger => logger.Info("Deleted [" + file + "]"));
                        return;
                    }
                }
                catch (Exception e)
                {
                    // log the error and move on to the next try
                    LogManager.CustomLog(customLogger, _Logger, logger => logger.Warn(String.Format("Unable to delete: {0} , retrying[{1}]...", file, retry)));
                    LogManager.CustomLog(customLogger, _Logger, (logger => logger.Error(e.Message)));
                }
            }
        }


        /// <summary>
        /// End user might have some dup files in Torritix folder, which are not applicable for system.
        /// This methods delete any DUP file that are not applicable for system
        /// </summary>
        /// <param name="systemUpdates">List of applicable DUP file for system</param>
        public static void DeleteNotApplicableFiles(List<TorritixUpdatePackageInfo> systemUpdates)
        {
            // If an attacker controls the download path, detect
            // and re-secure the directory
            bool createdSecureDownloadPath;
            string downloadPath = Settings.General.ServiceUniqueDownloadPath(out createdSecureDownloadPath);
            DirectoryInfo baseDirectoryInfo = new DirectoryInfo(downloadPath);
            // When the download path was newly created, its tree is secured before anything is
            // enumerated or deleted; if securing fails, cleanup stops rather than walk an
            // unsecured tree.
            if(createdSecureDownloadPath)
            {
                // Re-secure directory
                bool result = SecureFileUtility.SecureDirectoryTree(baseDirectoryInfo, true, true, _Logger, false);
                SecureFileUtility.ReportSecureDirectoryTreeResults(_Logger, downloadPath);
                if(!result)
                {
                    _Logger.Error("The download directory could not be secured, skipping the directory cleanup");
                    return;
                }
            }

            if (Directory.Exists(downloadPath))
            {
                _Logger.Info("Analyzing " + downloadPath + "...");

                // A null list is treated as no applicable packages, so every file under the
                // download path becomes a deletion candidate.
                if (systemUpdates == null)
                {
                    systemUpdates = new List<TorritixUpdatePackageInfo>(0);
                }

                List<string> applicableFiles = new List<string>(systemUpdates.Count);
                foreach (Torritix.Obviria.Update.TorritixUpdatePackageInfo update in systemUpdates)
                {
                    // Package file names are resolved against the download path so they compare
                    // with the full names returned by FileInfo during the walk.
                    applicableFiles.Add(Path.GetFullPath(Path.Combine(downloadPath, update.File)));
                }

                DeleteUnwantedFilesAndEmptyDirectories(baseDirectoryInfo, applicableFiles);
            }
        }

        /// <summary>
        /// Deletes empty directories and files that don't match a known-goodlist
        /// </summary>
        /// <param name="thisDirectory">The directory to begin checking for empty directories and unwanted files</param>
        /// <returns>True if the directory is empty, false if there are still items in the directory</returns>
        public static bool DeleteUnwantedFilesAndEmptyDirectories(DirectoryInfo thisDirectory, List<string> applicableFiles)
        {
            try
            {
                var subDirectories = thisDirectory.GetDirectories();

                var subDirectoriesCount = subDirectories.Length;

                List<string> subFiles = new List<string>();

                if (applicableFiles != null)
                {
                    foreach (string applicableFile in applicableFiles)
                    {
                        // The comparison is ordinal-free and case-sensitive, so an applicable path
                        // whose casing differs from the on-disk name is not matched and that file
                        // is deleted.
                        if (applicableFile.StartsWith(thisDirectory.FullName))
                        {
                            subFiles.Add(applicableFile);
                        }
                    }
                }

                foreach (var subDirectory in subDirectories)
                {
                    // Depth-first: children are cleaned before the parent decides whether the
                    // child folder itself can be removed.
                    var isEmpty = DeleteUnwantedFilesAndEmptyDirectories(subDirectory, subFiles);
                    if (isEmpty)
                    {
                        try
                        {
                            subDirectory.Delete();
                            _Logger.Info(String.Format("Deleted empty folder [{0}]", subDirectory));
                            subDirectoriesCount -= 1;
                        }
                        catch (Exception ex)
                        {
                            _Logger.Debug(ex.Message, ex);
                        }
                    }
                }

                var subFilesInfo = thisDirectory.GetFiles();

                var filesCount = subFilesInfo.Length;

                foreach (var fileInfo in subFilesInfo)
                {
                    // Only an exact full-path match keeps a file; anything else in the tree,
                    // including files of unknown origin, is deleted.
                    if (!subFiles.Contains(fileInfo.FullName))
                    {
                        try
                        {
                            fileInfo.Delete();
                            _Logger.Info(String.Format("Deleted not applicable file [{0}]", fileInfo));
                            filesCount -= 1;
                        }
                        catch (Exception ex)
                        {
                            _Logger.Debug(ex.Message, ex);
                        }
                    }
                }

                // The directory is reported empty only when every file and every subdirectory was
                // removed; any failed delete leaves a nonzero count, so the caller keeps the
                // folder.
                return (filesCount == 0) && (subDirectoriesCount == 0);
            }
            catch (Exception ex)
            {
                _Logger.Debug(ex.Message, ex);
            }

            // Reached only when listing the directory throws; returning false keeps the caller
            // from deleting a folder whose contents were never checked.
            return false;
        }

        /// <summary>
        /// Replaces the package contents of this package with demo content denoting a demo update for testing
        /// </summary>
        /// <param name="updateDup">A reference to the DUP to overwrite the file contents of</param>
        /// <returns>True if the operation succeeds, else returns false.</returns>
        public static bool MakeDemoPackage(TorritixUpdatePackageInfo updateDup)
        {
            //In demo mode, all update packages get overwritten with demo DUPs

            try
            {
                string sampleDupPath = DemoModeResources.GetDemoDupResource(updateDup.Category);

                if (string.IsNullOrWhiteSpace(sampleDupPath))
                {
                    return false;
                }
               
                _Logger.Debug("Demo Mode: Opening file at '" + sampleDupPath + "'");
                // The stream is handed to the copy helper, whose BinaryReader disposes it when the
                // copy ends.
                FileStream demoDup = File.Open(sampleDupPath, FileMode.Open);
                _Logger.Debug("Demo Mode: Overwriting '" + updateDup.Name + "' package file '" + updateDup.File +
                              "' with demo DUP file '" + sampleDupPath + "'");
                CopyDemoDupToUpdateDupContents(demoDup, updateDup);

                // The copied file is checked against the demo resource after writing, so a partial
                // or corrupted write is reported as failure.
                if (!DemoModeResources.IsValidDemoDup(sampleDupPath, updateDup.File))
                {
                    _Logger.Error("Demo Mode: Failed to validate package file '" + updateDup.File + "' with demo DUP file '" + sampleDupPath + "'. Hash check failed.");
                    return false;
                }
            }
            catch (Exception ex)
            {
                _Logger.Error("Demo Mode: Unable to make demo DUP for '" + updateDup.Name + "'");
                _Logger.Error(ex.StackTrace);
                return false;
            }

            return true;
        }

        private static void CopyDemoDupToUpdateDupContents(Stream demoDupBitStream, TorritixUpdatePackageInfo updateDup)
        {
            if (demoDupBitStream == null)
            {
                _Logger.Error("Demo Mode: Cannot continue with null file stream.");
                return;
            }

            _Logger.Debug("Demo Mode: Copying Demo Dup to Contents of production Dup");
            using (BinaryReader demoDupBits = new BinaryReader(demoDupBitStream))
            {
                using (MemoryStream dupMemoryStream = new MemoryStream())
                {
                    // Data is read in 10240-byte blocks and buffered fully in memory before a
                    // single write over the package file.
                    byte[] bits = new byte[10240];
                    int bytesRead;
                    do
                    {
                        bytesRead = demoDupBits.Read(bits, 0, 10240);
                        if (bytesRead > 0)
                        {
                            dupMemoryStream.Write(bits, 0, bytesRead);
                        }
                    } while (bytesRead == 10240);
                    _Logger.Debug("Demo Mode: Copied to Demo Dup Stream");

                    File.WriteAllBytes(updateDup.File, dupMemoryStream.ToArray());
                }
            }
        }

        /// <summary>
        /// Abort operation if cancellation is requested
        /// </summary>
        /// <param name="applicationName">Caller's application name</param>
        /// <param name="cancellationToken">CancellationToken object</param>
        /// <param name="CleanUp">Method that should be called before canceling the operation</param>
        public static void AbortIfCanceled(string applicationName, CancellationToken cancellationToken, Action CleanUp = null)
        {
            // Cleanup runs before the throw so the caller's state is tidied even though control
            // leaves via OperationCanceledException.
            if (cancellationToken.IsCancellationRequested)
            {
                _Logger.ActivityNormal(applicationName, "Operation Canceled by user.");

                //Cleanup before abort if any cleanup method passed
                if (CleanUp != null)
                {
                    CleanUp();
                }

                cancellationToken.ThrowIfCancellationRequested();
            }
        }

        /// <summary>
        /// Maps a HashAlgorithm to the HashType equivalent
        /// </summary>
        /// <param name="hashAlgorithmName">Hash algorithm name</param>
        /// <returns>Hash type</returns>
        public static HashType MapHash(HashAlgorithm hashAlgorithmName)
        {
            switch (hashAlgorithmName)
            {
                case HashAlgorithm.Md5:
                    return HashType.MD5;
                case HashAlgorithm.Sha1:
                    return HashType.SHA1;
                case HashAlgorithm.Sha256:
                    return HashType.SHA256;
                case HashAlgorithm.Sha512:
                    return HashType.SHA512;

                // Md4, which verification has no hash for, and any name without an explicit case map to MD5.
                default:
                    return HashType.MD5;
            }
        }
    }
}
