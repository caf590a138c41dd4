/*
 * Stores SettingData entries as a JSON array in one file. Each entry may hold child settings in
 * SubSettings, so the file is a forest of trees, and names are looked up anywhere in it. All
 * public methods take the static _Lock, load the whole array, work on it in memory and rewrite the
 * file. Lookup is breadth-first (FetchSettingData) but deletion is depth-first
 * (DeleteSettingData), so with repeated names the two can reach different nodes. Unlike the other
 * repositories, the constructor catches and logs every failure instead of throwing.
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
    internal class SettingDataJsonRepository : ISettingDataRepository
    {
        private readonly string _SettingDataJsonFilePath;

        public SettingDataJsonRepository(string settingDataJsonFilePath)
        {
            _SettingDataJsonFilePath = settingDataJsonFilePath;

            string directory = Path.GetDirectoryName(_SettingDataJsonFilePath);
            try
            {
                if (!String.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                if (!File.Exists(_SettingDataJsonFilePath))
                {
                    // A missing file is created as an empty JSON array by the same routine that
                    // clears all settings.
                    RemoveSettingData_Internal();
                    return;
                }

                // if Deserialize failed, List<SettingData> will be null
                List<SettingData> settingDataList = null;
                try
                {
                    settingDataList = GetSettingDataFromFile();
                }
                catch (Exception ex)
                {
                    _Logger.Error("SettingDataJsonRepository created failed", ex);
                }

                // The reader substitutes an empty list for a null result, so null here only
                // follows an exception. The file is then reset to an empty array, which drops
                // whatever it held.
                if (settingDataList == null)
                {
                    _Logger.Error("SettingDataJsonRepository file is corrupted. Generate a new one.");
                    RemoveSettingData_Internal();
                }
            }
            catch (Exception ex)
            {
                _Logger.Error("SettingDataJsonRepository created failed", ex);
            }
        }

        public bool PushSettingData(SettingData settingData, string parent = "")
        {
            lock (_Lock)
            {
                try
                {
                    List<SettingData> settingDataList = GetSettingDataFromFile().ToList();
                    // Matching is by exact ordinal name anywhere in the tree. The first node found
                    // breadth-first is updated in place: only Value, Source, Locked and Visible
                    // change, while its Name and SubSettings stay as stored.
                    SettingData tmp = FetchSettingData(ref settingDataList, settingData.Name);
                    if (tmp != null)
                    {
                        // update
                        tmp.Value = settingData.Value;
                        tmp.Source = settingData.Source;
                        tmp.Locked = settingData.Locked;
                        tmp.Visible = settingData.Visible;
                    }
                    else
                    {
                        // add
                        if (String.IsNullOrEmpty(parent))
                        {
                            // With no parent, a new name becomes a root entry at the end of the
                            // array.
                            settingDataList.Add(settingData);
                        }
                        else
                        {
                            SettingData parentSettingData = FetchSettingData(ref settingDataList, parent);
                            if (parentSettingData != null)
                            {
                                // The new setting is appended as the last child of the first node
                                // named parent, found breadth-first, so it can be nested at any
                                // depth.
                                parentSettingData.SubSettings.Add(settingData);
                            }
                            else
                            {
                                _Logger.Error($"PushSettingData: parent not found. Parent: ({parent}), toBePush: ({settingData.Name})");
                                // Returning here skips the write, so the file is unchanged when
                                // the parent is missing.
                                return false; // not found
                            }
                        }
                    }
                    WriteSettingDataListToFile(settingDataList);
                    return true;
                }
                catch (Exception ex)
                {
                    _Logger.Error("PushSettingData failed", ex);
                }
            }
            // Only reached when an exception was caught. The file may already have been truncated
            // if the failure happened during the write.
            return false;
        }

        public IEnumerable<SettingData> GetSettingDatas()
        {
            lock (_Lock)
            {
                try
                {
                    // GetSettingData_Internal logs read failures and returns an empty list, so
                    // this normally yields a list rather than null.
                    return GetSettingData_Internal();
                }
                catch (Exception ex)
                {
                    _Logger.Error("GetSettingDatas failed", ex);
                }
            }
            return null;
        }

        public SettingData GetSettingData(string name)
        {
            lock (_Lock)
            {
                try
                {
                    // The returned node belongs to a freshly deserialized list, so changing it
                    // does not alter the file unless it is pushed back.
                    List<SettingData> settingDataList = GetSettingData_Internal().ToList();
                    return FetchSettingData(ref settingDataList, name);
                }
                catch (Exception ex)
                {
                    _Logger.Error("GetSettingData failed", ex);
                }
            }
            return null;
        }

        public bool RemoveSettingData(string name = "")
        {
            lock (_Lock)
            {
                try
                {
                    if (String.IsNullOrEmpty(name))
                    {
                        // A null or empty name clears every setting by writing an empty array.
                        return RemoveSettingData_Internal();
                    }
                    else
                    {
                        List<SettingData> settingDataList = GetSettingDataFromFile().ToList();
                        SettingData parentSettingData = null;
                        // Only the first match is removed, together with its whole subtree.
                        bool found = DeleteSettingData(ref settingDataList, ref parentSettingData, name);
                        _Logger.Debug($"RemoveSettingData {name} has found: {found}");
                        WriteSettingDataListToFile(settingDataList);
                        // Returns true and rewrites the file whether or not the name was found;
                        // the outcome only shows in the debug log.
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    _Logger.Error("RemoveSettingData failed", ex);
                }
            }
            return false;
        }

        /// <summary>
        /// Delete SettingData with given key from setting data list
        /// </summary>
        /// <param name="settingDataList">main setting data list</param>
        /// <param name="parent">can be used in recursive mode</param>
        /// <param name="name">key of setting data will be deleted</param>
        private bool DeleteSettingData(ref List<SettingData> settingDataList, ref SettingData parent, string name)
        {
            // A null parent means the root level is searched. Each entry's own name is checked,
            // then its subtree, before the next root is tried. For roots [A{B}, B], removing B
            // deletes A's child B and leaves the root B in place. The settingDataList reference is
            // passed down unchanged and used only at the root level.
            if (parent == null)
            {
                for (int i = 0; i < settingDataList.Count; ++i)
                {
                    if (String.CompareOrdinal(settingDataList[i].Name, name) == 0)
                    {
                        settingDataList.RemoveAt(i);
                        return true;
                    }

                    SettingData subSettingData = settingDataList[i];
                    if(DeleteSettingData(ref settingDataList, ref subSettingData, name))
                    {
                        return true;
                    }
                }
            }
            else
            {
                // Child level: the same pre-order search runs over parent.SubSettings, removing
                // from that child list on a match.
                for (int i = 0; i < parent.SubSettings.Count; ++i)
                {
                    if (String.CompareOrdinal(parent.SubSettings[i].Name, name) == 0)
                    {
                        parent.SubSettings.RemoveAt(i);
                        return true;
                    }

                    SettingData subSettingData = parent.SubSettings[i];
                    if (DeleteSettingData(ref settingDataList, ref subSettingData, name))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// BFS fetching. Note that each element of settingDataList has a tree structure
        /// </summary>
        /// <param name="settingDataList">setting data list to do fetching</param>
        /// <param name="name">key to be fetching</param>
        /// <returns>found setting data. Null if not found</returns>
        private SettingData FetchSettingData(ref List<SettingData> settingDataList, string name)
        {
            // The queue starts with the roots in list order, then visits nodes level by level. The
            // shallowest match wins, and among nodes at the same depth the earliest in order wins.
            // For roots [A{B}, B], fetching B returns the root B, not A's child.
            Queue<SettingData> queue = new Queue<SettingData>();
            foreach(SettingData sd in settingDataList)
            {
                queue.Enqueue(sd);
            }

            while(queue.Count > 0)
            {
                SettingData tmp = queue.Dequeue();
                if (String.CompareOrdinal(tmp.Name, name) == 0)
                {
                    return tmp;
                }

                foreach(SettingData sd in tmp.SubSettings)
                {
                    queue.Enqueue(sd);
                }
            }
            return null;
        }

        private IEnumerable<SettingData> GetSettingData_Internal()
        {
            // Starts as an empty list so a failed read still returns a usable, empty sequence.
            IEnumerable<SettingData> result = new List<SettingData>();

            try
            {
                result = GetSettingDataFromFile();
            }
            catch (Exception ex)
            {
                _Logger.Error("GetSettingData_Internal failed", ex);
            }

            return result;
        }

        private bool RemoveSettingData_Internal()
        {
            bool result = true;

            try
            {
                // overwrite the file with an empty array.
                WriteSettingDataListToFile(new List<SettingData>());
            }
            catch (Exception ex)
            {
                _Logger.Error("RemoveSettingData_Internal failed", ex);
                result = false;
            }

            return result;
        }

        private List<SettingData> GetSettingDataFromFile()
        {
            try
            {
                string jsonStr = File.ReadAllText(_SettingDataJsonFilePath);
                // Empty text or the JSON literal null deserializes to null, which is replaced
                // below by an empty list.
                List<SettingData> settingDatas = JsonConvert.DeserializeObject<List<SettingData>>(jsonStr);

                if (settingDatas == null)
                {
                    // maybe the json returned null
                    settingDatas = new List<SettingData>();
                    _Logger.Error("GetSettingDataFromFile Deserialize failed");
                }

                return settingDatas;
            }
            catch (Exception ex)
            {
                _Logger.Error("GetSettingDataFromFile failed", ex);
                // Rethrows so public methods can log and return false or null, and the constructor
                // can regenerate the file.
                throw;
            }
        }

        private void WriteSettingDataListToFile(List<SettingData> settingDataList)
        {
            try
            {
                // File.CreateText truncates an existing file. Entries are written in list order
                // with default serializer settings and no sorting.
                using (StreamWriter sw = File.CreateText(_SettingDataJsonFilePath))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    serializer.Serialize(sw, settingDataList);
                }
            }
            catch (Exception ex)
            {
                _Logger.Error("WriteSettingDataListToFile failed", ex);
                throw;
            }
        }

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(SettingDataJsonRepository));
        /// <summary>
        /// Static, so all instances share one lock, even instances with different file paths.
        /// </summary>
        private static readonly object _Lock = new object();
    }
}
