/*
 * Keeps a list of self-update package entries as a JSON string in the eventing configuration, read
 * and rewritten in full on each call. Update adds to the list and creates it through Reset when
 * none is stored. Delete removes one entry by release ID and clears the setting once the list is
 * empty.
 */
using Torritix.Obviria.Configuration;
using Torritix.Obviria.FrameworkCore.Serialization;
using Torritix.Obviria.ServiceShell.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.Obviria.Update.Operations.Domain
{
    internal static class SelfUpdateDataOperations
    {
        public static bool IsEmpty
        {
            get
            {
                return (string)ServiceCfg.Eventing.SelfUpdateInfo == string.Empty;
            }
        }

        public static void Clear()
        {
            ServiceCfg.Eventing.SelfUpdateInfo = string.Empty;
        }

        /// <summary>
        /// Null or empty text means no list, and null is returned.
        /// </summary>
        public static SelfUpdateInfoList Get()
        {
            ConfigValue<string> serializedObject = ServiceCfg.Eventing.SelfUpdateInfo;
            if (!string.IsNullOrEmpty(serializedObject))
            {
                return Json.Deserialize<SelfUpdateInfoList>(serializedObject);
            }
            return null;
        }

        /// <summary>
        /// Overwrites any stored list; an empty input stores a serialized empty list, so IsEmpty
        /// then reports false.
        /// </summary>
        public static void Reset(List<SelfUpdateInfo> selfUpdatePackages)
        {
            if (selfUpdatePackages == null)
            {
                throw new ArgumentNullException("selfUpdatePackages");
            }
            ServiceCfg.Eventing.SelfUpdateInfo = Json.Serialize<SelfUpdateInfoList>(new SelfUpdateInfoList(selfUpdatePackages));
        }

        /// <summary>
        /// An empty input is a no-op even when nothing is stored yet.
        /// </summary>
        public static void Update(List<SelfUpdateInfo> selfUpdatePackages)
        {
            if (selfUpdatePackages == null)
            {
                throw new ArgumentNullException("selfUpdatePackages");
            }

            if (selfUpdatePackages.Count > 0)
            {
                SelfUpdateInfoList data = Get();
                if (data == null)
                {
                    // Data doesn't exist, just add the data directly.
                    Reset(selfUpdatePackages);
                    return;
                }
                
                // Entries are appended without checking release IDs, so the same release can
                // appear more than once.
                data.SelfUpdatePackages.AddRange(selfUpdatePackages);
                ServiceCfg.Eventing.SelfUpdateInfo = Json.Serialize<SelfUpdateInfoList>(new SelfUpdateInfoList(data.SelfUpdatePackages));
            }
        }

        // Deletes the first self update package with specified releaseId
        public static void Delete(string releaseId)
        {
            if (string.IsNullOrEmpty(releaseId))
            {
                throw new ArgumentNullException("releaseId");
            }

            SelfUpdateInfoList data = Get();
            if (data != null)
            {
                // With duplicate release IDs, only the earliest entry is removed and the others
                // stay stored.
                SelfUpdateInfo selectedSelfUpdatePackage = data.SelfUpdatePackages.FirstOrDefault(p => p.ReleaseId == releaseId);
                if (selectedSelfUpdatePackage != null)
                {
                    data.SelfUpdatePackages.Remove(selectedSelfUpdatePackage);

                    // There are more SelfUpdatePackages, Update.
                    if (data.SelfUpdatePackages.Count > 0)
                    {
                        ServiceCfg.Eventing.SelfUpdateInfo = Json.Serialize<SelfUpdateInfoList>(new SelfUpdateInfoList(data.SelfUpdatePackages));
                    }

                    // No more SelfUpdatePackages, Clear.
                    else
                    {
                        // Storing an empty string rather than an empty list makes IsEmpty true and
                        // Get return null.
                        Clear();
                    }
                }
            }
        }
    }
}
