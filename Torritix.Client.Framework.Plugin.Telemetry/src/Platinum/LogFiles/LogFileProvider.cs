/*
 * Uploads log files, and flat folders of log files, through LogFileClient so that they survive
 * failures and restarts. When an event is queued, IsValidEvent checks the source, copies it into
 * the backup folder, and writes a .event XML record named by a file-time timestamp; the upload
 * then reads the copy, not the original. A successful SendAsync deletes the copy and the record,
 * while a failed one schedules a requeue after ten minutes. The constructor replays every .event
 * record left on disk. On those resends IsValidEvent checks the copy instead, and gives up once it
 * is invalid or more than three days old.
 */
using Torritix.Client.Framework.Interfaces;
using Torritix.Enterprise.Client.Framework.Configuration;
using Torritix.Enterprise.Client.Framework.Contract.Telemetry;
using Torritix.Enterprise.Client.Framework.Serialization;
using Torritix.Obviria.FrameworkCore.ObjectExtension;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.Enterprise.Client.Framework.Plugin.Telemetry.Platinum.LogFiles
{
    internal class LogFileProvider : PlatinumProvider, IDisposable
    {
        /// <summary>
        /// Extension of the XML records in the events folder; each record is named after its
        /// event's Timestamp plus this extension.
        /// </summary>
        private const string EVENT_EXTENSION = ".event";
        private readonly DirectoryInfo _eventsPath;
        private readonly DirectoryInfo _backupPath;

        /// <summary>
        /// Age limit for resends, compared against the record's Timestamp in IsExpiredOrInvalid.
        /// </summary>
        private static readonly TimeSpan ThreeDayTimeSpan = TimeSpan.FromDays(3);
        /// <summary>
        /// Only these extensions pass IsFileValid; the extension is lower-cased before the check,
        /// so .TXT is accepted too.
        /// </summary>
        private static readonly string[] SupportedFileFormats = { ".csv", ".txt" };
        private const int EXCEPTIONALLY_LARGE_FILE_DELAY = 7200;
        /// <summary>
        /// Seconds to wait before requeueing after a failed upload; DelayResendEvent multiplies it
        /// by 1000, giving 600000 ms, which is ten minutes.
        /// </summary>
        private const int LOG_FILE_CLIENT_EXCEPTION_RETRY_DELAY = 600;
        private const int PROXY_SETTING_EXCEPTION_RETRY_DELAY = 10;
        // 50 MB
        private const long MAX_FILE_OR_FOLDER_SIZE = 50 * 1024 * 1024;


        /// <summary>
        /// Both folders are set up first and any exception there is rethrown, so construction fails
        /// rather than going on without them.
        /// </summary>
        public LogFileProvider(IAgent agent, RENLABEX.Client.Platinum.IPlatinumClientSdk clientSdk, LogFileConfig config)
        {
            try
            {
                _backupPath = config.BackupPath;
                _backupPath.SafeCreate();

                _eventsPath = config.EventsPath;
                _eventsPath.SafeCreate();
            }
            catch
            {
                Logger.Error("Failed to create folders for platinum provider.");
                throw;
            }

            // LogFileClient is static, so this replaces the SDK client for every user of it and
            // registers no status handler.
            LogFileClient.Initialize(clientSdk, null);

            // Starts empty so that a missing events folder means nothing to replay.
            var events = new FileInfo[] { };
            try
            {
                if (config.EventsPath != null)
                {
                    events = _eventsPath.GetFiles();
                }
            }
            catch
            {
                Logger.Error("Failed to get files from event folder");
                throw;
            }

            // Replays records left by uploads that never finished. Each record already has
            // BackupPath set, so Queue takes IsValidEvent's resend branch and checks the copy and
            // its age, not the original file. Retries is not stored in the XML, so it restarts at
            // zero.
            foreach (var eventFile in events)
            {
                try
                {
                    // The file is parsed before its extension is checked, so any file in this
                    // folder is read; a parse failure is caught below and only logged, and the
                    // loop moves on.
                    var platinumEvent = Framework.Serialization.Xml.Deserialize<PlatinumEvent>(eventFile);
                    if (Path.GetExtension(eventFile.FullName).ToLower() == EVENT_EXTENSION
                        && platinumEvent != null)
                    {
                        if (Queue(platinumEvent))
                        {
                            Logger.Info($"Backup event for {platinumEvent?.BackupPath} queued on initialization. Path: {eventFile}");
                        }
                        else
                        {
                            Logger.Error($"Failed to queue backup event for {platinumEvent?.BackupPath} on initialization. Path: {eventFile}");
                        }
                    }
                }
                catch
                {
                    Logger.Error($"Failed to get platinum event from event file. Path: {eventFile}");
                }
            }
        }

        /// <summary>
        /// Logs the failure, then schedules a resend in LOG_FILE_CLIENT_EXCEPTION_RETRY_DELAY
        /// seconds; DelayResendEvent returns at once for a null event.
        /// </summary>
        private void HandleException(Exception exception, PlatinumEvent platinumEvent = null)
        {
            Logger.Error("Threw exception " + exception.Message, exception);
            DelayResendEvent(platinumEvent, LOG_FILE_CLIENT_EXCEPTION_RETRY_DELAY);
        }

        /// <summary>
        /// Retries is only counted and logged, not capped. The chain ends when IsValidEvent finds
        /// the backup invalid or older than three days and deletes it. The timer runs in the
        /// background, so this returns at once, and the last log line is written at scheduling
        /// time, before the resend happens.
        /// </summary>
        private void DelayResendEvent(PlatinumEvent platinumEvent, int delay)
        {
            if (platinumEvent == null)
                return;

            var fileEvent = platinumEvent.Event as FileEvent;
            var eventDetail = platinumEvent.GetType().Name + " FilePath: " + fileEvent?.FilePath;
            platinumEvent.Retries++;
            // The continuation requeues through the public Queue, so the event passes IsValidEvent
            // again before a pool thread sends it. If that queueing fails, only a log line results
            // and no further retry is scheduled.
            Task.Delay(delay * 1000).ContinueWith(t =>
            {
                Logger.Info($"Resend event {platinumEvent.Retries} times. {eventDetail}");
                this.Queue(platinumEvent);
            });
            Logger.Info($"Resent event {eventDetail} after {delay} seconds");
        }

        /// <summary>
        /// Rejects a missing event. For file and folder events it either prepares the backup on the
        /// first pass or checks it on a resend. Any other Event type returns true untouched, and
        /// since SendAsync has no case for it, nothing is uploaded.
        /// </summary>
        private bool IsValidEvent(PlatinumEvent platinumEvent)
        {
            var @event = platinumEvent?.Event;
            if (@event == null)
            {
                Logger.Error("Cannot send a null log event");
                return false;
            }

            if (@event is FileEvent fileEvent)
            {
                try
                {
                    //  Resend occurs
                    if (!string.IsNullOrEmpty(platinumEvent.BackupPath))
                    {
                        // Delete and exit if backup file is not valid or expired
                        if (!IsFileValid(platinumEvent.BackupPath) || IsExpiredOrInvalid(platinumEvent.Timestamp))
                        {
                            // On a resend the copy is checked with the same rules as a new file,
                            // so the backup folder must itself lie under
                            // ApplicationData.LocalFolder; otherwise the resend deletes it here.
                            Logger.Warn("FileEvent is invalid or expired. Stop retrying and delete backup " + platinumEvent.BackupPath);
                            // Deleting both the record and the copy ends this retry chain and
                            // keeps the next start from replaying it.
                            File.Delete(Path.Combine(_eventsPath.FullName, platinumEvent.Timestamp + EVENT_EXTENSION));
                            File.Delete(platinumEvent.BackupPath);
                            return false;
                        }
                    }
                    else
                    {
                        // A null or missing source path is rejected here with its own message,
                        // before the fuller IsFileValid rules run.
                        if (!File.Exists(fileEvent.FilePath) || fileEvent.FilePath == null)
                        {
                            Logger.Error("Cannot send FileEvent with invalid file path " + fileEvent.FilePath);
                            return false;
                        }

                        if (!IsFileValid(fileEvent.FilePath))
                            return false;

                        // ToFileTime gives the current time as a count of 100-nanosecond ticks,
                        // written as a decimal string. It names both the copy and the record and
                        // is read back by IsExpiredOrInvalid.
                        var timestamp = Convert.ToString(System.DateTime.Now.ToFileTime());
                        platinumEvent.Timestamp = timestamp;

                        // Backup file
                        var backupFilePath = Path.Combine(_backupPath.FullName,
                            timestamp + "_" + Path.GetFileName(fileEvent.FilePath));
                        // The copy is what gets uploaded, so changing or deleting the original no
                        // longer affects a pending send. File.Copy without overwrite throws if the
                        // target name exists, and the catch below turns that into false.
                        File.Copy(fileEvent.FilePath, backupFilePath);

                        // Set before serializing, so the record on disk carries the backup path
                        // that the resend branch and the constructor's replay depend on.
                        platinumEvent.BackupPath = backupFilePath;

                        // Back event file
                        Framework.Serialization.Xml.Serialize(platinumEvent, new FileInfo(Path.Combine(_eventsPath.FullName, timestamp + EVENT_EXTENSION)));
                        // Confirms the record was actually written before the event goes out, so
                        // that a restart can find it.
                        if (!File.Exists(Path.Combine(_eventsPath.FullName, timestamp + EVENT_EXTENSION)))
                        {
                            Logger.Error("Failed to backup a FileEvent");
                            return false;
                        }
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    Logger.Error("Failed to pre-process a FileEvent.", ex);
                    return false;
                }
            }

            // Same two branches as for files, applied to a folder: a resend checks the copied
            // folder, and a first pass validates the source, copies its files and writes the
            // record.
            if (@event is FolderEvent folderEvent)
            {
                try
                {
                    //  Resend occurs
                    if (!string.IsNullOrEmpty(platinumEvent.BackupPath))
                    {
                        // Delete and exit if backup folder is not valid or expired
                        if (!IsFolderValid(platinumEvent.BackupPath) || IsExpiredOrInvalid(platinumEvent.Timestamp))
                        {
                            Logger.Warn("FolderEvent is invalid or expired. Stop retrying and delete backup " + platinumEvent.BackupPath);
                            File.Delete(Path.Combine(_eventsPath.FullName, platinumEvent.Timestamp + EVENT_EXTENSION));
                            // The recursive delete removes the copied folder together with its
                            // files.
                            Directory.Delete(platinumEvent.BackupPath, true);
                            return false;
                        }
                    }
                    else
                    {
                        var folderPath = folderEvent.FolderPath;
                        if (!IsFolderValid(folderPath))
                            return false;

                        var timestamp = Convert.ToString(System.DateTime.Now.ToFileTime());
                        platinumEvent.Timestamp = timestamp;

                        // Backup folder
                        var backupFolderPath = Path.Combine(_backupPath.FullName,
                            timestamp + "_" + Path.GetFileName(folderPath));
                        // A null result from SafeDirectoryInfo skips creating the folder; any
                        // exception from the copies that follow lands in this method's catch.
                        var backupFolderInfo = SafeDirectoryInfo(backupFolderPath);
                        backupFolderInfo?.SafeCreate();

                        // Only top-level files are copied; IsFolderValid has already refused
                        // folders that contain subfolders.
                        var files = Directory.GetFiles(folderPath);
                        foreach (var file in files)
                            File.Copy(file,
                                Path.Combine(backupFolderPath, Path.GetFileName(file)));

                        platinumEvent.BackupPath = backupFolderPath;

                        // Back event file
                        Framework.Serialization.Xml.Serialize(platinumEvent, new FileInfo(Path.Combine(_eventsPath.FullName, timestamp + EVENT_EXTENSION)));
                        if (!File.Exists(Path.Combine(_eventsPath.FullName, timestamp + EVENT_EXTENSION)))
                        {
                            Logger.Error("Failed to backup a FolderEvent");
                            return false;
                        }
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    Logger.Error("Failed to pre-process a FolderEvent.", ex);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Treats a missing or unparsable timestamp as expired, so a damaged record is deleted
        /// rather than retried. Example: a timestamp taken four days ago is older than three days
        /// and gives true, while one taken two days ago gives false.
        /// </summary>
        private static bool IsExpiredOrInvalid(string timestamp)
        {
            try
            {
                if (string.IsNullOrEmpty(timestamp))
                {
                    Logger.Error("Null or empty name " + timestamp);
                    return true;
                }
                // FromFileTime turns the tick count back into local time to match DateTime.Now.
                // Convert.ToInt64 throws on text that is not a whole number or that overflows a
                // long, and that lands in the catch.
                var fileTime = DateTime.FromFileTime(Convert.ToInt64(timestamp));

                return DateTime.Now.Subtract(fileTime) > ThreeDayTimeSpan;
            }
            catch (Exception ex)
            {
               Logger.Error("Invalid name format " + timestamp + ".", ex);
                return true;
            }
        }

        /// <summary>
        /// Applies four checks in order and stops at the first failure: the file exists, its
        /// extension is .csv or .txt, it is at most 52,428,800 bytes, and its full path lies under
        /// ApplicationData.LocalFolder.
        /// </summary>
        private static bool IsFileValid(string filePath)
        {
            // file is not existed or not a file
            if (!File.Exists(filePath))
            {
                Logger.Error(filePath + " is not existed or not a file");
                return false;
            }

            // extension is not in white list
            var ext = Path.GetExtension(filePath)?.ToLower();
            if (SupportedFileFormats.All(s => s != ext))
            {
                Logger.Error("Not supported file extension " + ext + " in path " + filePath);
                return false;
            }

            // size is too big
            var fileInfo = new FileInfo(filePath);
            if (fileInfo.Length > MAX_FILE_OR_FOLDER_SIZE)
            {
                Logger.Error("Size of file " + filePath + " is too big");
                return false;
            }

            // ACL control
            var fileAttrFullPath = Path.GetFullPath(filePath);
            // Both paths are made absolute with GetFullPath, which also resolves .. segments:
            // C:\Data\Local\..\x.txt becomes C:\Data\x.txt and fails the test below.
            var legalFolderFullPath = Path.GetFullPath(ApplicationData.LocalFolder);
            // A trailing separator makes the test match whole folder names: with a local folder of
            // C:\Data\Local, the path C:\Data\LocalOther\a.txt does not start with C:\Data\Local\
            // and is rejected.
            var legalFolderPrefix = legalFolderFullPath.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? legalFolderFullPath
                : legalFolderFullPath + Path.DirectorySeparatorChar;
            // Ordinal prefix match, ignoring case.
            if (!fileAttrFullPath.StartsWith(legalFolderPrefix, System.StringComparison.OrdinalIgnoreCase))
            {
                Logger.Error(fileAttrFullPath + " need be located in " + legalFolderFullPath +
                    " to prevent an unauthorized attacker from accessing restricted files.");
                return false;
            }

            // file is valid
            return true;
        }

        /// <summary>
        /// Accepts only an existing, non-empty folder without subfolders whose files each pass
        /// IsFileValid and together total at most 52,428,800 bytes.
        /// </summary>
        private static bool IsFolderValid(string folderPath)
        {
            // folder is not existed or not a folder
            if (!Directory.Exists(folderPath))
            {
                Logger.Error(folderPath + " is not existed or not a folder");
                return false;
            }

            // sub-folder is not allowed
            string[] files;
            try
            {
                // Errors from listing the folder, such as denied access, are logged and count as
                // an invalid folder.
                var subDirectories = Directory.GetDirectories(folderPath);
                if (subDirectories.Length != 0)
                {
                    Logger.Error(folderPath + " cannot contain sub-folder");
                    return false;
                }

                files = Directory.GetFiles(folderPath);
            }
            catch
            {
                Logger.Error("Failed to get directories or files from input folder");
                return false;
            }

            // empty folder is not allowed
            if (files.Length == 0)
            {
                Logger.Error("Cannot send an empty folder " + folderPath);
                return false;
            }

            // need contains valid file only
            if (!files.All(IsFileValid))
            {
                Logger.Error(folderPath + " contains invalid file");
                return false;
            }

            // size is too big
            long totalSize = 0;
            // The running sum stops at the first file that pushes it over the limit. For example,
            // files of 30 MB and 25 MB each pass alone, but together reach 55 MB, which is above
            // 50 MB, so the check fails on the second file.
            foreach (var file in files)
            {
                var fileInfo = new FileInfo(file);
                totalSize += fileInfo.Length;
                if (totalSize > MAX_FILE_OR_FOLDER_SIZE)
                {
                    Logger.Error("Size of folder " + folderPath + " is too big");
                    return false;
                }
            }

            // folder is valid
            return true;
        }

        /// <summary>
        /// Returns true once the event is validated, backed up and on the thread pool; the upload
        /// result comes later.
        /// </summary>
        public bool Queue(Event @event)
        {
            if (QueuePlatinumEvent(new PlatinumEvent(@event)))
                return true;

            Logger.Error("Failed to queue a Telemetry " + ((@event as SimpleEvent)?.Tag?.Value ?? @event?.GetType().Name) + " event");
            return false;
        }

        /// <summary>
        /// Entry point for events that already carry BackupPath and Timestamp, as used by the
        /// startup replay and by DelayResendEvent.
        /// </summary>
        public bool Queue(PlatinumEvent @event)
        {
            if (QueuePlatinumEvent(@event))
                return true;

            Logger.Error("Failed to queue a Telemetry " + ((@event.Event as SimpleEvent)?.Tag?.Value ?? @event?.GetType().Name) + " event");
            return false;
        }

        private bool QueuePlatinumEvent(PlatinumEvent platinumEvent)
        {
            try
            {
                // IsValidEvent runs on the caller's thread and copies and writes the record before
                // the work item is scheduled. If scheduling then fails, the backup and record stay
                // on disk and are replayed at the next start.
                return IsValidEvent(platinumEvent) && ThreadPool.QueueUserWorkItem(Send, platinumEvent);
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to queue a " + platinumEvent?.Event?.GetType().FullName + " event.", ex);
                return false;
            }
        }

        /// <summary>
        /// Static, so uploads from all LogFileProvider instances run one at a time; EventProvider
        /// uses a separate lock.
        /// </summary>
        private static readonly object Lock = new object();

        /// <summary>
        /// Blocks the pool thread with Wait while holding the lock, so uploads run strictly one
        /// after another.
        /// </summary>
        private void Send(object @event)
        {
            lock (Lock)
            {
                SendAsync((PlatinumEvent)@event).Wait();
            }
        }

        /// <summary>
        /// Uploads from BackupPath, the copy made by IsValidEvent, and never from the original
        /// path. An exception goes to HandleException, which schedules a resend.
        /// </summary>
        private async Task SendAsync(PlatinumEvent platinumEvent)
        {
            var sent = false;
            try
            {
                var @event = platinumEvent.Event;
                switch (@event)
                {
                    case FileEvent fileEvent:
                        var fileMetadata = new List<KeyValuePair<string, string>>();
                        // When Metadata is null an empty list is sent; otherwise each entry is
                        // copied into a KeyValuePair for the SDK call.
                        fileEvent.Metadata?.ForEach(m => fileMetadata.Add(new KeyValuePair<string, string>(m.Key, m.Value)));

                        var transmissionId = await LogFileClient.UploadTextLogFileAsync(platinumEvent.BackupPath, fileMetadata).ConfigureAwait(false);
                        Logger.Info($"Send FileEvent. [{string.Join(", ", fileMetadata)}], TID: {transmissionId}");
                        break;
                    case FolderEvent folderEvent:
                        var folderMetadata = new List<KeyValuePair<string, string>>();
                        folderEvent.Metadata?.ForEach(m => folderMetadata.Add(new KeyValuePair<string, string>(m.Key, m.Value)));

                        // One upload per file in the backup folder, all carrying the same
                        // metadata.
                        await LogFileClient.UploadTextLogFolderAsync(platinumEvent.BackupPath, folderMetadata).ConfigureAwait(false);
                        Logger.Info($"Send FolderEvent. [{string.Join(", ", folderMetadata)}]");
                        break;
                }
                sent = true;
            }
            catch (Exception exception)
            {
                HandleException(exception, platinumEvent);
            }
            finally
            {
                // Runs only after success, so a failed upload keeps its backup and record for the
                // scheduled resend or the next start.
                if (sent)
                    DeleteBackupAndEvent(platinumEvent);
            }
        }

        /// <summary>
        /// Removes the record first and then the copy. An error is logged, not thrown, so whatever
        /// remains is replayed at the next start, where the resend checks decide whether to send it
        /// again or delete it.
        /// </summary>
        private void DeleteBackupAndEvent(PlatinumEvent platinumEvent)
        {
            try
            {
                if (platinumEvent?.Event is FileEvent fileEvent)
                {
                    File.Delete(Path.Combine(_eventsPath.FullName, platinumEvent.Timestamp + EVENT_EXTENSION));
                    File.Delete(platinumEvent.BackupPath);
                    Logger.Info("Backup FileEvent deleted: " + platinumEvent.BackupPath);
                }
                else if (platinumEvent?.Event is FolderEvent folderEvent)
                {
                    File.Delete(Path.Combine(_eventsPath.FullName, platinumEvent.Timestamp + EVENT_EXTENSION));
                    Directory.Delete(platinumEvent.BackupPath, true);
                    Logger.Info("Backup FolderEvent deleted: " + platinumEvent.BackupPath);
                }
            }
            catch (Exception e)
            {
                Logger.Error("Failed to delete backup " + platinumEvent?.BackupPath + " or event file", e);
            }
        }

        /// <summary>
        /// Returns null instead of throwing for the four exception types caught below; any other
        /// exception reaches the caller.
        /// </summary>
        public static DirectoryInfo SafeDirectoryInfo(string path)
        {
            try
            {
                return new DirectoryInfo(path);
            }
            catch (ArgumentNullException e)
            {
                Logger.Error("Null paths are not allowed for DirectoryInfo", e);
            }
            catch (System.Security.SecurityException ex)
            {
                Logger.Error("You don't have access to " + path, ex);
            }
            catch (ArgumentException aex)
            {
                Logger.Error("Invalid path characters:  Enable Debug for more information.", aex);
                Logger.Debug(Path.GetInvalidPathChars());
            }
            catch (PathTooLongException pe)
            {
                Logger.Error("Invalid path:  Path too long.", pe);
                Logger.Error($"Path Limit: {short.MaxValue}");
                Logger.Debug("Operating System might have thrown COR_E_PATHTOOLONG");
            }
            return null;
        }

        /// <summary>
        /// Delegates to the static LogFileClient.Dispose, which removes any stored status handler
        /// shared by every user of LogFileClient.
        /// </summary>
        public void Dispose()
        {
            LogFileClient.Dispose();
        }
    }
}
