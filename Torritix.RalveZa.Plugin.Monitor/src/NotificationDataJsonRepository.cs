/*
 * Keeps a list of NotificationData in a single JSON file, ordered newest first by EventTime. The
 * constructor makes sure the directory exists and that the file holds a readable JSON array; if
 * the file is missing or unreadable, it rewrites it as an empty array. Each public method takes
 * the static _Lock and then reads or replaces the whole file, so a push is a full read, insert,
 * sort and rewrite. Clearing writes empty text rather than an array, and the next read turns that
 * into an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Contract.Monitor;
using Newtonsoft.Json;

namespace RalveZa.Plugin.Monitor
{
    internal class NotificationDataJsonRepository : INotificationDataRepository
    {
        private readonly string _NotificationJsonFilePath;

        public NotificationDataJsonRepository(string notificationDataJsonFilePath)
        {
            _NotificationJsonFilePath = notificationDataJsonFilePath;

            // check directory
            string directory = Path.GetDirectoryName(_NotificationJsonFilePath);
            // Path.GetDirectoryName gives an empty string for a bare file name, so no directory is
            // created in that case. Failures here or in the first write are not caught and
            // propagate out of the constructor.
            if (!String.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            if (!File.Exists(_NotificationJsonFilePath))
            {
                WriteNotificationDataListToFile(new List<NotificationData>());
                return;
            }

            // if Deserialize failed, List<NotificationData> will be null
            List<NotificationData> notificationDataList = null;
            try
            {
                notificationDataList = GetNotificationDataListFromFile();
            }
            catch (Exception ex)
            {
                _Logger.Error("NotificationDataJsonRepository failed.", ex);
            }
            // The reader replaces a null deserialization with an empty list, so null here means
            // the read threw. The file is then overwritten with an empty array and its old content
            // is lost.
            if (notificationDataList == null)
            {
                _Logger.Error("NotificationDataJsonRepository file is corrupted. Generate a new one.");
                WriteNotificationDataListToFile(new List<NotificationData>());
            }
        }

        public bool PushNotificationData(NotificationData errorData)
        {
            bool result = true;

            // _Lock is static, so every instance of this class shares one lock, even instances
            // with different file paths.
            lock (_Lock)
            {
                try
                {
                    // insert to head of List in desc order
                    List<NotificationData> notificationDataList = GetNotificationDataListFromFile();
                    // The head insert is only a first placement, because
                    // WriteNotificationDataListToFile sorts again. For example, stored 10:05 and
                    // 10:00 plus a pushed 10:03 are written as 10:05, 10:03, 10:00.
                    notificationDataList.Insert(0, errorData);

                    WriteNotificationDataListToFile(notificationDataList);
                }
                catch (Exception ex)
                {
                    _Logger.Error("PushNotificationData failed", ex);
                    result = false;
                }
            }

            return result;
        }

        public IEnumerable<NotificationData> GetNotificationData(int mostRecent = 0)
        {
            lock (_Lock)
            {
                return GetNotificationData_Internal(mostRecent);
            }
        }

        public bool RemoveNotificationData()
        {
            lock (_Lock)
            {
                return RemoveNotificationData_Internal();
            }
        }

        public IEnumerable<NotificationData> GetNotificationDataAndFlushAll(int mostRecent = 0)
        {
            IEnumerable<NotificationData> result = new List<NotificationData>();
            // The list is read into memory before the file is cleared, so the returned sequence
            // still holds the items. If the clear fails, the items are returned but also stay in
            // the file.
            lock (_Lock)
            {
                result = GetNotificationData_Internal(mostRecent);
                RemoveNotificationData_Internal();
            }
            
            return result;
        }

        private IEnumerable<NotificationData> GetNotificationData_Internal(int mostRecent = 0)
        {
            IEnumerable<NotificationData> result = new List<NotificationData>();

            try
            {
                result = GetNotificationDataListFromFile();

                // Zero or a negative value returns everything. Otherwise, because reads come back
                // newest first, mostRecent 3 over five stored items yields the three latest. Take
                // runs over the in-memory list, so enumerating after the lock is released does not
                // touch the file.
                if (mostRecent > 0)
                {
                    result = result.Take(mostRecent);
                }
            }
            catch (Exception ex)
            {
                // On failure an empty list is returned, so callers cannot tell an unreadable file
                // from an empty one.
                _Logger.Error("GetNotificationData_Internal failed", ex);
            }

            return result;
        }

        private bool RemoveNotificationData_Internal()
        {
            bool result = true;

            try
            {
                // clear the file
                File.WriteAllText(_NotificationJsonFilePath, String.Empty);
            }
            catch (Exception ex)
            {
                _Logger.Error("RemoveNotificationData_Internal failed", ex);
                result = false;
            }

            return result;
        }

        private List<NotificationData> GetNotificationDataListFromFile()
        {
            try
            {
                string jsonStr = File.ReadAllText(_NotificationJsonFilePath);
                // Empty text, or the JSON literal null, deserializes to null, which is replaced
                // below by an empty list.
                List<NotificationData> notificationDatas = JsonConvert.DeserializeObject<List<NotificationData>>(jsonStr);

                if (notificationDatas == null)
                {
                    // maybe the json returned null
                    notificationDatas = new List<NotificationData>();
                    _Logger.Error("GetNotificationDataListFromFile Deserialize failed");
                }

                // Enforces an ordering of notifications by descending time
                notificationDatas.Sort(new NotificationDescComparer());

                return notificationDatas;
            }
            catch (Exception ex)
            {
                _Logger.Error("GetNotificationDataListFromFile failed", ex);
                // Rethrows after logging, so each caller decides what happens. The constructor
                // regenerates the file, PushNotificationData returns false and
                // GetNotificationData_Internal returns an empty list.
                throw;
            }
        }

        private void WriteNotificationDataListToFile(List<NotificationData> notificationDatas)
        {
            // List.Sort is not stable, so notifications with equal EventTime may change their
            // relative order on each write. The sort also reorders the caller's list in place.
            try
            {
                // Enforces an ordering of notifications by descending time
                notificationDatas.Sort(new NotificationDescComparer());

                // File.CreateText truncates an existing file, so the whole list replaces the
                // previous content.
                using (StreamWriter sw = File.CreateText(_NotificationJsonFilePath))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    serializer.Serialize(sw, notificationDatas);
                }
            }
            catch (Exception ex)
            {
                _Logger.Error("WriteNotificationDataListToFile failed", ex);
                throw;
            }
        }

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(NotificationDataJsonRepository));
        private static readonly object _Lock = new object();
    }

    /// <summary>
    /// Sorts by EventTime descending: when x is later than y it returns -1 so x comes first, and
    /// equal times return 0.
    /// </summary>
    internal class NotificationDescComparer : IComparer<NotificationData>
    {
        public int Compare(NotificationData x, NotificationData y)
        {
            if (x.EventTime == y.EventTime)
            {
                return 0;
            }
            else if (x.EventTime > y.EventTime)
            {
                return -1;
            }
            else
            {
                return 1;
            }
        }
    }
}
