/*
 * Keeps aggregated UI event counts in one JSON file. Entries with the same ClickOn and Event are
 * merged rather than duplicated, so the file holds one entry per distinct pair. As in the other
 * repositories, the constructor makes sure the directory and a readable array exist, and each
 * public method takes the static _Lock and reads or rewrites the whole file. There is no sorting,
 * so entries stay in the order in which each pair first arrived.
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
    internal class UiEventDataJsonRepository : IUiEventDataRepository
    {
        private readonly string _UiEventDataJsonFilePath;

        public UiEventDataJsonRepository(string uiEventDataJsonFilePath)
        {
            _UiEventDataJsonFilePath = uiEventDataJsonFilePath;

            // check directory
            string directory = Path.GetDirectoryName(uiEventDataJsonFilePath);
            if (!String.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            if (!File.Exists(_UiEventDataJsonFilePath))
            {
                WriteUiEventDataListToFile(new List<UiEventData>());
                return;
            }

            // if Deserialize failed, List<UiEventData> will be null
            List<UiEventData> uiEventDataList = null;
            try
            {
                uiEventDataList = GetUiEventDataFromFile();
            }
            catch (Exception ex)
            {
                _Logger.Error("UiEventDataJsonRepository failed.", ex);
            }
            // The reader returns an empty list rather than null, so null here means the read
            // threw. The file is then reset to an empty array and its old counts are lost.
            if (uiEventDataList == null)
            {
                _Logger.Error("UiEventDataJsonRepository file is corrupted. Generate a new one.");
                WriteUiEventDataListToFile(new List<UiEventData>());
            }
        }

        public bool PushUiEventData(UiEventData uiEventData)
        {
            bool result = true;

            lock (_Lock)
            {
                try
                {
                    List<UiEventData> uiEventDataList = GetUiEventDataFromFile();
                    // Only the first entry matching on ordinal ClickOn and equal Event is merged
                    // into.
                    UiEventData oldUiEventData = uiEventDataList.FirstOrDefault(x => UiEventDataEquals(x, uiEventData));
                    if (oldUiEventData != null)
                    {
                        // Counts add up and LastTime is overwritten with the pushed value, even if
                        // it is older. For example, stored Count 3 plus pushed Count 2 leaves
                        // Count 5.
                        oldUiEventData.Count += uiEventData.Count;
                        oldUiEventData.LastTime = uiEventData.LastTime;
                    } else
                    {
                        // A new pair goes to the end of the list, keeping first-arrival order.
                        uiEventDataList.Add(uiEventData);
                    }
                    

                    WriteUiEventDataListToFile(uiEventDataList);
                }
                catch (Exception ex)
                {
                    // A failed read or write is logged here and does not propagate to the caller.
                    _Logger.Error("PushUiEventData failed", ex);
                }
            }

            return result;
        }

        public IEnumerable<UiEventData> GetUiEventData(int mostRecent = 0)
        {
            lock (_Lock)
            {
                return GetUiEventData_Internal(mostRecent);
            }
        }

        public bool RemoveUiEventData()
        {
            lock (_Lock)
            {
                return RemoveUiEventData_Internal();
            }
        }

        public IEnumerable<UiEventData> GetUiEventDataAndFlushAll(int mostRecent = 0)
        {
            IEnumerable<UiEventData> result = new List<UiEventData>();

            // Items are read into memory before the file is reset, so the returned sequence keeps
            // them after the reset.
            lock (_Lock)
            {
                result = GetUiEventData_Internal(mostRecent);
                RemoveUiEventData_Internal();
            }

            return result;
        }

        private IEnumerable<UiEventData> GetUiEventData_Internal(int mostRecent = 0)
        {
            IEnumerable<UiEventData> result = new List<UiEventData>();

            try
            {
                result = GetUiEventDataFromFile();

                // Because nothing is sorted, mostRecent takes the first entries in file order,
                // which are the pairs that arrived earliest. Zero or a negative value returns all
                // entries.
                if (mostRecent > 0)
                {
                    result = result.Take(mostRecent);
                }
            }
            catch (Exception ex)
            {
                _Logger.Error("GetUiEventData_Internal failed", ex);
            }

            return result;
        }

        private bool RemoveUiEventData_Internal()
        {
            bool result = true;

            try
            {
                // Clearing writes an empty JSON array, so the next read parses cleanly to an empty
                // list.
                WriteUiEventDataListToFile(new List<UiEventData>());
            }
            catch (Exception ex)
            {
                _Logger.Error("RemoveUiEventData_Internal failed", ex);
                result = false;
            }

            return result;
        }

        private List<UiEventData> GetUiEventDataFromFile()
        {
            try
            {
                string jsonStr = File.ReadAllText(_UiEventDataJsonFilePath);
                // Empty text or the JSON literal null deserializes to null, which is replaced
                // below by an empty list.
                List<UiEventData> uiEventDataList = JsonConvert.DeserializeObject<List<UiEventData>>(jsonStr);

                if (uiEventDataList == null)
                {
                    // maybe the json returned null
                    uiEventDataList = new List<UiEventData>();
                    _Logger.Error("GetUiEventDataFromFile Deserialize failed");
                }

                return uiEventDataList;
            }
            catch (Exception ex)
            {
                _Logger.Error("GetUiEventDataFromFile failed", ex);
                throw;
            }
        }

        private void WriteUiEventDataListToFile(List<UiEventData> uiEventDataList)
        {
            try
            {
                // File.CreateText truncates an existing file before the list is written, in list
                // order.
                using (StreamWriter sw = File.CreateText(_UiEventDataJsonFilePath))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    serializer.Serialize(sw, uiEventDataList);
                }
            }
            catch (Exception ex)
            {
                _Logger.Error("WriteUiEventDataListToFile failed", ex);
                throw;
            }
        }

        /// <summary>
        /// Two events count as the same entry only when ClickOn matches by ordinal comparison and
        /// Event compares equal with ==. Other fields such as Count and LastTime are ignored.
        /// </summary>
        private bool UiEventDataEquals(UiEventData x, UiEventData y)
        {
            return String.CompareOrdinal(x.ClickOn, y.ClickOn) == 0 && x.Event == y.Event;
        }

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(UiEventDataJsonRepository));
        private static readonly object _Lock = new object();
    }
}
