/*
 * Keeps a history of app-open records as a JSON array in one file. The constructor makes sure the
 * folder and a readable file exist, and replaces a missing or unparsable file with an empty array.
 * Every public method takes the instance lock. Each change reads the whole file, edits the list in
 * memory and rewrites the file in full. Reads come back sorted by OpenTime, oldest first, so the
 * newest records are at the end.
 */
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Contract.Monitor;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RalveZa.Plugin.Monitor
{
	// Repository for App Open Data, stored in a json file.
	internal class AppOpenDataJsonRepository : IAppOpenDataRepository
	{
		// Logger
		private static readonly ILog _Logger = LogManager.GetLogger(typeof(AppOpenDataJsonRepository));

		// Path
		private readonly string _filePath;

		// Lock
		private readonly object _lock = new object();

		public AppOpenDataJsonRepository(string filePath)
		{
			// A bare file name yields an empty folder name, so no folder is created.
			string filefolder = Path.GetDirectoryName(filePath);

			if (!String.IsNullOrEmpty(filefolder) && !Directory.Exists(filefolder))
			{
				Directory.CreateDirectory(filefolder);
			}

			_filePath = filePath;

			// Create new file if not exist
			if (!File.Exists(_filePath))
			{
				// A missing file is seeded with an empty JSON array so later reads can parse it.
				RemoveAppOpenData_Internal();
				return;
			}

			// Recover file if it's corrupted
			IEnumerable<AppOpenData> list = null;
			try
			{
				var json = File.ReadAllText(_filePath);
				list = JsonConvert.DeserializeObject<IEnumerable<AppOpenData>>(json);
			}
			catch (Exception e)
			{
				_Logger.Error("AppOpenDataJsonRepository failed.", e);
			}

			// The list stays null when reading or parsing threw or the JSON held null. Either way
			// the file is overwritten with an empty array and its old content is lost.
			if (list == null)
			{
				_Logger.Error("AppOpenDataJsonRepository file is corrupted. Generate a new one.");
				RemoveAppOpenData_Internal();
			}
		}

		public bool PushAppOpenData(AppOpenData data)
		{
			lock (_lock)
			{
				_Logger.Info("PushAppOpenData.");

				try
				{
					// The new record is written last, and the next read sorts again by OpenTime.
					IEnumerable<AppOpenData> list = ReadAppOpenDataFromFile().Append(data);
					WriteAppOpenDataListToFile(list);
					return true;
				}
				catch (Exception e)
				{
					_Logger.Error("PushAppOpenData failed.", e);
					return false;
				}
			}
		}

		public IEnumerable<AppOpenData> GetAppOpenData(int mostRecent = 0)
		{
			lock (_lock)
			{
				_Logger.Info($"{nameof(GetAppOpenData)}({mostRecent}).");
				return GetAppOpenData_Internal(mostRecent);
			}
		}

		public bool RemoveAppOpenData()
		{
			lock (_lock)
			{
				_Logger.Info("RemoveAppOpenData.");
				return RemoveAppOpenData_Internal();
			}
		}

		public IEnumerable<AppOpenData> GetAppOpenDataAndFlushAll(int mostRecent = 0)
		{
			lock (_lock)
			{
				_Logger.Info($"{nameof(GetAppOpenDataAndFlushAll)}({mostRecent}).");
				IEnumerable<AppOpenData> result = GetAppOpenData_Internal(mostRecent);
				// Reading and clearing happen under one lock, so no push can land between them and
				// be wiped unseen.
				RemoveAppOpenData_Internal();
				return result;
			}
		}

		private IEnumerable<AppOpenData> GetAppOpenData_Internal(int mostRecent = 0)
		{
			try
			{
				IEnumerable<AppOpenData> dataEnumerable = ReadAppOpenDataFromFile();

				if (mostRecent > 0)
				{
					// With 5 records and mostRecent 2, this skips 3 and leaves the two newest. If
					// mostRecent exceeds the count, the skip is negative and all records come
					// back.
					return dataEnumerable.Skip(dataEnumerable.Count() - mostRecent);
				}
				else
				{
					return dataEnumerable;
				}
			}
			catch (Exception e)
			{
				_Logger.Error($"{nameof(GetAppOpenData_Internal)}({mostRecent}) failed.", e);
			}

			return new List<AppOpenData>();
		}

		private bool RemoveAppOpenData_Internal()
		{
			try
			{
				WriteAppOpenDataListToFile(new List<AppOpenData>());
				return true;
			}
			catch (Exception e)
			{
				_Logger.Error("RemoveAppOpenData_Internal failed.", e);
				return false;
			}
		}

		// Read up App Open Data from json file, return an empty list if json file is corrupted.
		private IEnumerable<AppOpenData> ReadAppOpenDataFromFile()
		{
			var json = File.ReadAllText(_filePath);
			var list = JsonConvert.DeserializeObject<IEnumerable<AppOpenData>>(json);

			if (list == null)
			{
				_Logger.Error("ReadAppOpenDataFromFile Deserialize failed.");
				return new List<AppOpenData>();
			}

			// Just in case it's not sorted
			return list.OrderBy(data => data.OpenTime);
		}

		// Write up App Open Data to json file.
		private void WriteAppOpenDataListToFile(IEnumerable<AppOpenData> AppOpenDataList)
		{
			// CreateText overwrites any existing file, so the list passed in becomes its whole
			// content.
			using (StreamWriter file = File.CreateText(_filePath))
			{
				JsonSerializer serializer = new JsonSerializer();
				serializer.Serialize(file, AppOpenDataList);
			}
		}
	}

}
