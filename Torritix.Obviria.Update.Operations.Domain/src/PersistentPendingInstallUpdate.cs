/*
 * Keeps one pending-install record (application info, a list of update packages and an optional
 * catalog URI) as a JSON string in the update scheduler configuration, with the base download
 * location stored in a separate setting. No state is held in memory: every method reads the stored
 * string through Get, builds a new PendingInstallUpdatesData and writes it back in full. Reset
 * must create the record before Update or Add is called with a non-empty list, or those calls
 * throw InvalidOperationException. Reset and Update with packages record
 * RemoteFile.baseDownloadLocation, and Remove blanks that setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.ServiceShell.Configuration;
using System.IO;

namespace Torritix.Obviria.Update.Operations.Domain
{
	internal static class PersistentPendingInstallUpdate
	{											 
		public static bool IsEmpty
		{
			get
			{
				return (string)ServiceCfg.UpdateScheduler.PendingInstallPackages == string.Empty;
			}
		}

		public static void Clear()
		{
			ServiceCfg.UpdateScheduler.PendingInstallPackages = string.Empty;
		}

		/// <summary>
		/// Returns null when the stored string is null or empty; otherwise each call deserializes a
		/// new object, so changes to it are kept only if written back.
		/// </summary>
		public static PendingInstallUpdatesData Get()
		{
			ConfigValue<string> value = ServiceCfg.UpdateScheduler.PendingInstallPackages;
			if (!string.IsNullOrEmpty(value))
			{
                return DeserializeJson<PendingInstallUpdatesData>(value);
			}
			return null;
		}

		/// <summary>
		/// Replaces any stored record and copies the current RemoteFile.baseDownloadLocation, so
		/// the packages and the folder they download to are saved together.
		/// </summary>
		public static void Reset(ApplicationInfo applicationInfo, List<TorritixUpdatePackageInfo> pendingUpdates, Uri catalogUri = null)
		{
			if (applicationInfo == null)
			{
				throw new ArgumentNullException("applicationInfo");
			}
			if (pendingUpdates == null)
			{
				throw new ArgumentNullException("pendingUpdates");
			}

            ServiceCfg.UpdateScheduler.PendingInstallPackages = SerializeJson<PendingInstallUpdatesData>(new PendingInstallUpdatesData(applicationInfo, pendingUpdates, catalogUri));
            ServiceCfg.UpdateScheduler.BaseDownloadLocationForPendingUpdates = RemoteFile.baseDownloadLocation;
		}

		/// <summary>
		/// Starts a record with no packages and no catalog URI; the stored base download location
		/// is left as it was.
		/// </summary>
		public static void Reset(ApplicationInfo applicationInfo)
		{
			if (applicationInfo == null)
			{
				throw new ArgumentNullException("applicationInfo");
			}

            ServiceCfg.UpdateScheduler.PendingInstallPackages = SerializeJson<PendingInstallUpdatesData>(new PendingInstallUpdatesData(applicationInfo, new List<TorritixUpdatePackageInfo>(), null));
		}

		/// <summary>
		/// Keeps the stored packages and writes the record only when the application info differs;
		/// either write drops any stored catalog URI.
		/// </summary>
		public static void Update(ApplicationInfo applicationInfo)
		{
			if (applicationInfo == null)
			{
				throw new ArgumentNullException("applicationInfo");
			}

            PendingInstallUpdatesData pendingUpdateData = Get();
			if (pendingUpdateData != null)
			{
				if (pendingUpdateData.ApplicationInfo != applicationInfo)
				{
					ServiceCfg.UpdateScheduler.PendingInstallPackages = SerializeJson<PendingInstallUpdatesData>(new PendingInstallUpdatesData(applicationInfo, pendingUpdateData.PendingInstallUpdates, null));
				}
			}
			else
			{
				ServiceCfg.UpdateScheduler.PendingInstallPackages = SerializeJson<PendingInstallUpdatesData>(new PendingInstallUpdatesData(applicationInfo, new List<TorritixUpdatePackageInfo>(), null));
			}
		}

		/// <summary>
		/// Does nothing for an empty list, so a record is not needed then.
		/// </summary>
		public static void Update(IList<TorritixUpdatePackageInfo> pendingUpdates, Uri catalogUri = null)
		{
			if (pendingUpdates == null)
			{
				throw new ArgumentNullException("pendingUpdates");
			}

			if (pendingUpdates.Count > 0)
			{
                PendingInstallUpdatesData pendingUpdateData = Get();
				if (pendingUpdateData == null)
				{
					throw new InvalidOperationException("Pending update list must be initialized with Reset call first");
				}

				// Union uses the packages' default equality, so duplicates are dropped: with [A,B]
				// stored and [B,C] given, the result is [A,B,C], and its count of 3 versus 2
				// triggers a write. Given [A] only, the counts match, so nothing is written and
				// catalogUri is ignored.
				List<TorritixUpdatePackageInfo> newPendingUpdates = pendingUpdateData.PendingInstallUpdates.Union(pendingUpdates).ToList();
				if (newPendingUpdates.Count != pendingUpdateData.PendingInstallUpdates.Count)
				{
					ServiceCfg.UpdateScheduler.PendingInstallPackages = SerializeJson<PendingInstallUpdatesData>(new PendingInstallUpdatesData(pendingUpdateData.ApplicationInfo, newPendingUpdates, catalogUri));
                    ServiceCfg.UpdateScheduler.BaseDownloadLocationForPendingUpdates = RemoteFile.baseDownloadLocation;
				}
			}
		}

		/// <summary>
		/// Unlike Update, appends without checking for duplicates, so a package already stored is
		/// saved a second time.
		/// </summary>
		public static void Add(IList<TorritixUpdatePackageInfo> pendingUpdates)
		{
			if (pendingUpdates == null)
			{
				throw new ArgumentNullException("pendingUpdates");
			}

			if (pendingUpdates.Count > 0)
			{
                PendingInstallUpdatesData pendingUpdateData = Get();
				if (pendingUpdateData == null)
				{
					throw new InvalidOperationException("Pending update list must be initialized with Reset call first");
				}

				pendingUpdateData.PendingInstallUpdates.AddRange(pendingUpdates);
				// Passes a null catalog URI, so any URI from Reset or Update is lost in the
				// rewrite.
				ServiceCfg.UpdateScheduler.PendingInstallPackages = SerializeJson<PendingInstallUpdatesData>(new PendingInstallUpdatesData(pendingUpdateData.ApplicationInfo, pendingUpdateData.PendingInstallUpdates, null));
			}
		}

		public static void Remove(IList<TorritixUpdatePackageInfo> pendingUpdates)
		{
			if (pendingUpdates == null)
			{
				throw new ArgumentNullException("pendingUpdates");
			}

            PendingInstallUpdatesData pendingUpdateData = Get();
			// With no record or an empty list this returns without touching either setting.
			if (pendingUpdateData != null && pendingUpdates.Count > 0)
			{
				// The set gives RemoveAll a fast membership test; matching uses the packages' own
				// equality, so every stored copy equal to a given package is removed.
				HashSet<TorritixUpdatePackageInfo> hashPackages = new HashSet<TorritixUpdatePackageInfo>(pendingUpdates);
                int countOld = pendingUpdateData.PendingInstallUpdates.Count;
				pendingUpdateData.PendingInstallUpdates.RemoveAll(hashPackages.Contains);
                if (pendingUpdateData.PendingInstallUpdates.Count != countOld)
				{
					ServiceCfg.UpdateScheduler.PendingInstallPackages = SerializeJson<PendingInstallUpdatesData>(new PendingInstallUpdatesData(pendingUpdateData.ApplicationInfo, pendingUpdateData.PendingInstallUpdates, null));
				}
				// Runs whenever a record exists and the list is non-empty, even if none of the
				// given packages was stored.
				ServiceCfg.UpdateScheduler.BaseDownloadLocationForPendingUpdates = new ConfigValue<string>(string.Empty, true); // Once install is queued, we can clear out the path key
			}
		}

        /// <summary>
        /// T sets the data contract the serializer writes; the stream bytes are decoded as UTF-8
        /// into the string kept in configuration.
        /// </summary>
        private static string SerializeJson<T>(object input)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                DataContractJsonSerializer ser1 = new DataContractJsonSerializer(typeof(T));
                ser1.WriteObject(ms, input);
                byte[] json = ms.ToArray();
                return Encoding.UTF8.GetString(json, 0, json.Length);
            }
        }

        /// <summary>
        /// Throws from ReadObject if the text is not JSON for the contract of T.
        /// </summary>
        private static T DeserializeJson<T>(string json)
        {
            T obj = default(T);
            using (MemoryStream ms = new MemoryStream(Encoding.Unicode.GetBytes(json)))
            {
                DataContractJsonSerializer ser1 = new DataContractJsonSerializer(typeof(T));
                obj = (T)ser1.ReadObject(ms);
            }
            return obj;
        }
	}
}
