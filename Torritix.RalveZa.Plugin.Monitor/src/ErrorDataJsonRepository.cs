using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Contract.Telemetry.JsonEvents;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RalveZa.Plugin.Monitor
{
	internal class ErrorDataJsonRepository : IErrorDataRepository
	{
		// Logger
		private static readonly ILog _Logger = LogManager.GetLogger(typeof(ErrorDataJsonRepository));

		// Lock
		private static readonly object _Lock = new object();

		// Path to Error Data Json File
		private readonly string _ErrorDataJsonFilePath;

		public ErrorDataJsonRepository(string errorDataJsonFilePath)
		{
			this._ErrorDataJsonFilePath = errorDataJsonFilePath;

			string errorDataJsonFolder = Path.GetDirectoryName(errorDataJsonFilePath);

			if (!String.IsNullOrEmpty(errorDataJsonFolder) && !Directory.Exists(errorDataJsonFolder))
			{
				Directory.CreateDirectory(errorDataJsonFolder);
			}

			if (!File.Exists(this._ErrorDataJsonFilePath))
			{
				this.WriteErrorDictionaryToFile(new Dictionary<string, List<ErrorData>>());
				return;
			}

			// If _ErrorDataJsonFilePath is corrupted, create a new one
			Dictionary<string, List<ErrorData>> pluginErrorDataDictionary = null;
			try
			{
				pluginErrorDataDictionary = this.GetErrorDictionaryFromFile();
			}
			catch (Exception e)
			{
				_Logger.Error("ErrorDataJsonRepository failed.", e);
			}
			if (pluginErrorDataDictionary == null)
			{
				_Logger.Error("ErrorDataJsonRepository file is corrupted. Generate a new one.");
				this.WriteErrorDictionaryToFile(new Dictionary<string, List<ErrorData>>());
			}
		}

		#region IErrorDataRepository Implementation

		// Get ErrorData with sepcific pluginKey from _ErrorDataJsonFilePath, if no pluginKey specified, return all ErrorData
		public IEnumerable<ErrorData> GetErrorData(string pluginKey = null, int mostRecent = 0)
		{
			lock (_Lock)
			{
				return this.GetErrorData_Internal(pluginKey, mostRecent);
			}
		}

		// Get all pluginKeys from file
		public IEnumerable<string> GetErrorDataKeys()
		{
			lock (_Lock)
			{
				try
				{
					return this.GetErrorDictionaryFromFile().Keys;
				}
				catch (Exception e)
				{
					_Logger.Error("GetErrorDataKeys failed", e);
					return new List<string>();
				}
			}
		}

		// Add ErrorData with sepcific pluginKey to _ErrorDataJsonFilePath
		public bool PushErrorData(string pluginKey, ErrorData errorData)
		{
			bool result = true;
			lock (_Lock)
			{
				try
				{
					Dictionary<string, List<ErrorData>> pluginErrorDataDictionary = this.GetErrorDictionaryFromFile();

					List<ErrorData> errorDataList;
					// pluginKey must not be null: TryGetValue on a Dictionary throws for a null
					// key, which lands in the catch and returns false.
					if (pluginErrorDataDictionary.TryGetValue(pluginKey, out errorDataList))
					{
						// Find if there's any duplicated errorData
						ErrorData duplicatedData = errorDataList.FirstOrDefault(x => ErrorDataEquals(x, errorData));
						if (duplicatedData != null)
						{
							// Counts are summed and LastTime takes the incoming value even if it
							// is older, so LastTime means the time of the last push, not the
							// newest error.
							duplicatedData.Count += errorData.Count;
							duplicatedData.LastTime = errorData.LastTime;
						}
						else
						{
							errorDataList.Add(errorData);
						}
					}
					else
					{
						pluginErrorDataDictionary.Add(pluginKey, new List<ErrorData>() { errorData });
					}

					this.WriteErrorDictionaryToFile(pluginErrorDataDictionary);
				}
				catch (Exception e)
				{
					_Logger.Error("PushErrorData failed", e);
					result = false;
				}
			}
			return result;
		}

		// Clear all Error Data with a pluginKey, if pluginKey is null or empty, all ErrorData will be removed
		public bool RemoveErrorData(string pluginKey = null)
		{
			bool result = true;

			lock (_Lock)
			{
				result = this.RemoveErrorData_Internal(pluginKey);
			}

			return result;
		}

		// Combination of GetErrorData + RemoveErrorData
		public IEnumerable<ErrorData> GetErrorDataAndFlushAll(string pluginKey = null, int mostRecent = 0)
		{
			IEnumerable<ErrorData> result = new List<ErrorData>();

			lock (_Lock)
			{
				// Reading and removing happen under one lock, so no push can land between them and
				// be lost without being returned.
				result = this.GetErrorData_Internal(pluginKey, mostRecent);

				this.RemoveErrorData_Internal(pluginKey);
			}

			return result;
		}
		#endregion

		#region Internal API

		// Get ErrorData with pluginKey from the file, return empty list if failed
		private IEnumerable<ErrorData> GetErrorData_Internal(string pluginKey = null, int mostRecent = 0)
		{
			// Starting from an empty list means an unknown key or a read failure both return an
			// empty result instead of null.
			IEnumerable<ErrorData> errorDataEnumerable = new List<ErrorData>();
			try
			{
				Dictionary<string, List<ErrorData>> pluginErrorDataDictionary = this.GetErrorDictionaryFromFile();

				if (string.IsNullOrEmpty(pluginKey))
				{
					// if pluginKey is null or empty, return all error data
					errorDataEnumerable = from list in pluginErrorDataDictionary.Values
										  from error in list
										  orderby error.LastTime descending
										  select error;
				}
				else if (pluginErrorDataDictionary.ContainsKey(pluginKey))
				{
					// A single key returns its list sorted by LastTime, newest first, like the
					// all-keys branch, so Take keeps the newest.
					errorDataEnumerable = pluginErrorDataDictionary[pluginKey].OrderByDescending(error => error.LastTime);
				}

				if (mostRecent > 0)
				{
					// Take with a value above the count simply returns all entries.
					errorDataEnumerable = errorDataEnumerable.Take(mostRecent);
				}
			}
			catch (Exception e)
			{
				_Logger.Error("GetErrorData_Internal failed", e);
			}

			return errorDataEnumerable;
		}

		private bool RemoveErrorData_Internal(string pluginKey = null)
		{
			bool result = true;

			try
			{
				if (string.IsNullOrEmpty(pluginKey))
				{
					// If pluginKey is null or empty, all ErrorData should be removed
					File.WriteAllText(this._ErrorDataJsonFilePath, string.Empty);
				}
				else
				{
					Dictionary<string, List<ErrorData>> pluginErrorDataDictionary = this.GetErrorDictionaryFromFile();

					if (pluginErrorDataDictionary.ContainsKey(pluginKey))
					{
						pluginErrorDataDictionary.Remove(pluginKey);
					}

					// Write data to File
					this.WriteErrorDictionaryToFile(pluginErrorDataDictionary);
				}
			}
			catch (Exception e)
			{
				_Logger.Error("RemoveErrorData_Internal failed", e);
				result = false;
			}

			return result;
		}
		#endregion

		#region private method
		// Read file and deserialize data into an dictionary, throw exception if failed
		private Dictionary<string, List<ErrorData>> GetErrorDictionaryFromFile()
		{
			try
			{
				string json = File.ReadAllText(this._ErrorDataJsonFilePath);
				Dictionary<string, List<ErrorData>> pluginErrorDataDictionary = JsonConvert.DeserializeObject<Dictionary<string, List<ErrorData>>>(json);

				if (pluginErrorDataDictionary == null)
				{
					pluginErrorDataDictionary = new Dictionary<string, List<ErrorData>>();
					_Logger.Error("GetErrorDictionaryFromFile Deserialize failed");
				}

				return pluginErrorDataDictionary;
			}
			catch (Exception e)
			{
				_Logger.Error("GetErrorDictionaryFromFile failed", e);
				// Rethrowing lets callers tell a failed read from an empty store; the constructor
				// relies on this to rebuild the file.
				throw;
			}
		}

		// Write dictionary data to file, throw exception is failed
		private void WriteErrorDictionaryToFile(Dictionary<string, List<ErrorData>> errorDataDictionary)
		{
			try
			{
				using (StreamWriter file = File.CreateText(this._ErrorDataJsonFilePath))
				{
					JsonSerializer serializer = new JsonSerializer();
					serializer.Serialize(file, errorDataDictionary);
				}
			}
			catch (Exception e)
			{
				_Logger.Error("WriteErrorDictionaryToFile failed", e);
				throw;
			}
		}

		// Compare two errorData, if they have the same error type, severity, source, code, description and version, then they can be treated as same
		private bool ErrorDataEquals(ErrorData x, ErrorData y)
		{
			// Count and the timestamps are left out, so reports that differ only in when or how
			// often they happened are merged.
			return x.Type == y.Type
				&& x.Severity == y.Severity
				&& string.CompareOrdinal(x.Source, y.Source) == 0
				&& string.CompareOrdinal(x.Code, y.Code) == 0
				&& string.CompareOrdinal(x.Description, y.Description) == 0
				&& string.CompareOrdinal(x.Version, y.Version) == 0;
		}
		#endregion
	}
}
