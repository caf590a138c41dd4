/*
 * Builds per-process snapshots for each instance of the Windows "Process" performance category
 * except _Total. Each snapshot holds the name, image path, version info, CPU time, I/O rate, pool
 * and private memory, and network byte totals. Two PDH queries work together: one holds an "ID
 * Process" counter per instance name to map names to PIDs, and the other holds the metric counters
 * of each tracked process. The constructor starts an asynchronous first collection that
 * GetAllProcessInformation waits for; each call then reconciles names and PIDs, drops vanished
 * processes, collects all metric counters in one pass and converts them. Network totals arrive
 * separately through ETW events registered by Activate, accumulate per PID, and are copied out and
 * cleared on each snapshot.
 */
using System;
using System.Security;
using System.Diagnostics;
using System.Text;
using static Torritix.TechHub.Common.Utilities.PdhQuery;
using System.Diagnostics.CodeAnalysis;
using static Torritix.TechHub.Common.Utilities.PdhCounter;
using System.ComponentModel;
using System.Linq;
using Torritix.TechHub.Datatypes;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using System.Collections.Generic;
using System.Threading.Tasks;
using Torritix.TechHub.Common.Utilities.Extensions;
using Torritix.TechHub.Common.Utilities;
using Torritix.TechHub.Sdk.Common.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Plugins;
using Torritix.TechHub.Plugins.SystemNotification;
using Torritix.TechHub.Plugins.SystemNotification.ETW;
using Torritix.TechHub.Plugins.SystemNotification.ETW.Events;
using System.Runtime.InteropServices;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common;

namespace Torritix.TechHub.Plugins
{
   /// <summary>
   /// CPU seconds are derived from the interval between two metric collections, so they depend on
   /// how often GetAllProcessInformation is called.
   /// </summary>
   public class ProcessInformationRetriever : DebugExProperty, IProcessInformationRetriever, IDisposable
   {
      #region Fields
      private const string PerformanceCategoryName = "Process";

      /// <summary>
      /// Access right passed to OpenProcess; the limited query right is enough for
      /// QueryFullProcessImageName.
      /// </summary>
      private const uint ProcessQueryLimitedInformation = 0x1000;

      /// <summary>
      /// Running byte totals for one PID. It is a reference type, so the increments in
      /// OnProcessNetworkDataEvent change the stored instance directly.
      /// </summary>
      private record NetworkCounterData
      {
         public ulong ReceivedTotalInBytes;
         public ulong SentTotalInBytes;
      }
      /// <summary>
      /// Pairs a process snapshot with the metric counters created for it on _query, keyed by
      /// counter name. IsActiveProcess is cleared and set again on each refresh, so entries whose
      /// instance/PID pair disappeared can be found and disposed.
      /// </summary>
      private class ProcessInformationExtension : IDisposable
      {
         public ProcessInformation ProcInfo;
         public bool IsActiveProcess;
         public readonly Dictionary<string, IPdhCounter> PerfCounters = new Dictionary<string, IPdhCounter>();

         public void Dispose()
         {
            PerfCounters.Values.ForEach(counter => counter.Dispose());
         }
      }

      readonly IDtpLog _log;
      readonly ISystemNotificationSupport _sns;

      /// <summary>
      /// _query holds the per-process metric counters and _pidQuery holds only "ID Process"
      /// counters; they are collected separately. _pidQuery is set to null when reading instance
      /// names fails, and GetAllProcessInformation reopens it.
      /// </summary>
      IPdhQuery? _query;
      IPdhQuery? _pidQuery;

      /// <summary>
      /// Delay after the first metric collection, so the next collection spans at least one second.
      /// </summary>
      readonly TimeSpan MinimalPerformanceSampleTime = TimeSpan.FromSeconds(1);
      Task _initialTask;

      /// <summary>
      /// Instance names whose module-info failures are summarised in one log line instead of being
      /// logged one by one.
      /// </summary>
      readonly HashSet<string> KnownAccessErrorInstanceList = [
         "Idle",
         "Registry",
         "System",
         "Memory Compression",
      ];

      /// <summary>
      /// Keyed by both instance name and PID. If an instance name now maps to a different PID, the
      /// lookup misses, a new entry with fresh counters is built, and the old one is disposed as
      /// inactive.
      /// </summary>
      Dictionary<(string InstanceName, Int32 PID), ProcessInformationExtension> _allProcessEx = [];
      /// <summary>
      /// One "ID Process" counter per instance name, on _pidQuery; entries are added or removed as
      /// instance names appear or vanish.
      /// </summary>
      Dictionary<string, IPdhCounter> _allProcessIdCounter = [];
      /// <summary>
      /// Network byte totals keyed "Process_{pid}". The ETW callback writes them and
      /// GetAllProcessInformation reads them, so every access locks the dictionary itself.
      /// </summary>
      readonly Dictionary<string, NetworkCounterData> _processNetworkCounterData = [];

      /// <summary>
      /// Binary semaphore that keeps snapshots and disposal from running at the same time over the
      /// process dictionaries and queries.
      /// </summary>
      SemaphoreSlim _sem = new(1);
      /// <summary>
      /// Time of the previous metric collection; while it is MinValue, the sampling interval and
      /// CPU seconds are reported as null.
      /// </summary>
      DateTime _lastSampleTimestamp = DateTime.MinValue;
      #endregion

      #region Constructor
      public ProcessInformationRetriever(IDtpLog log, ISystemNotificationSupport sns)
         : base(log)
      {
         _log = log;
         _sns = sns;

         _query = OpenQuery();
         _pidQuery = OpenQuery();

         // Started here but not awaited; GetAllProcessInformation blocks on it before its first
         // use of the shared state.
         _initialTask = InitialDataCollectAsync();
      }
      #endregion

      #region Methods

      #region Lifecycle
      public void Activate() 
      {
         // Failures, including a missing notification service, are logged and not rethrown, so the
         // retriever keeps working without network totals.
         try
         {
            if (_sns == null) 
            {
               throw new Exception("System Notification Support is N/A");
            }

            _sns.RegisterEvent<NetworkTraceEvent>(OnProcessNetworkDataEvent);

            _log.Debug("ProcessInformationRetriever: event handler is added to ETW session");
         }
         catch(Exception error)
         {
            _log.Error("ProcessInfoPlugin: failed to register NetworkTraceEvent")?.Debug(error);
         }

      }

      public void Deactivate()
      {
         // Mirrors Activate: errors are only logged.
         try 
         {
             if (_sns == null) 
            {
               throw new Exception("System Notification Support is N/A");
            }

            _sns.DeregisterEvent<NetworkTraceEvent>(OnProcessNetworkDataEvent);

            _log.Debug("ProcessInformationRetriever: event handler is removed from ETW session");
         }
         catch (Exception error)
         {
            _log.Error("ProcessInformationRetriever: failed to deregister NetworkTraceEvent")?.Debug(error);
         }
      }
      #endregion

      #region OnProcessNetworkDataEvent
      private void OnProcessNetworkDataEvent(NetworkTraceEvent etwData)
      {
         if (etwData == null)
         {
            _log.Error("OnProcessNetworkDataEvent: EventTraceWindowsArgs is null");
            return;
         }

         // Events with negative byte counts or no process name are ignored.
         if (etwData.ReceivedTotalInBytes < 0 || etwData.SentTotalInBytes < 0 || string.IsNullOrEmpty(etwData.ProcessName)) 
         {
            return;
         }

         try
         {
           lock(_processNetworkCounterData)
            {
               var key = $"Process_{etwData.ProcessId}";
               // A new record is created for an unseen PID; for an existing one the += changes the
               // stored object. Example: events of 100 and 50 received bytes for PID 42 leave
               // ReceivedTotalInBytes at 150 until the next snapshot clears it.
               var netCounter = _processNetworkCounterData.TryGetValue(key, out var value) ? value : new NetworkCounterData();
               netCounter.ReceivedTotalInBytes += (ulong)etwData.ReceivedTotalInBytes;
               netCounter.SentTotalInBytes += (ulong)etwData.SentTotalInBytes;
               _processNetworkCounterData[key] = netCounter;

            }
         }
         catch(Exception e)
         {
            _log.Error("Failed to trace counter data")?.Debug(e);
         }
      }

      /// <summary>
      /// Clears all accumulated totals; it is called after each snapshot, so each snapshot reports
      /// only bytes counted since the previous one.
      /// </summary>
      public void ResetNetworkCounterData()
      {
         lock (_processNetworkCounterData)
         {
            _processNetworkCounterData.Clear();
         }
      }
      #endregion

      #region GetProcessInformation

      #region GetModuleInfo
      /// <summary>
      /// Fills ModulePath and the version fields of procInfo. The native path returns normally only
      /// when the image name and version info are both read. Every other outcome ends in an
      /// exception whose message joins all collected error texts, and fields already set stay on
      /// procInfo.
      /// </summary>
      private void GetModuleInfo(Process process, ProcessInformation procInfo, string instName)
      {
         StringBuilder errMessage = new StringBuilder();

         // Returns IntPtr.Zero on failure, checked below; a valid handle is closed in the finally
         // block on every exit, including the return and throws.
         var processHandle = PInvoke.Kernel32.OpenProcess(ProcessQueryLimitedInformation, false, process.Id);

         if (processHandle != IntPtr.Zero)
         {
            try
            {
               int buffSize = 1024;
               StringBuilder buff = new(buffSize);

               // buffSize is in/out: it holds the capacity of 1024 on entry and the number of
               // characters written on success, which is used below to cut the buffer.
               if (PInvoke.Kernel32.QueryFullProcessImageName(processHandle, 0, buff, ref buffSize))
               {
                  var path = buff.ToString(0, buffSize);
                  procInfo.ModulePath = path;

                  try
                  {
                     (procInfo.ProductVersion, var pved) = FileVersionInfoHelper.GetProductVersion(path);

                     if (!string.IsNullOrEmpty(pved))
                     {
                        AppendError("Failed to get product version: " + pved);
                     }

                     var verinfo = FileVersionInfo.GetVersionInfo(path);
                     procInfo.FileDescription = verinfo.FileDescription;
                     procInfo.FileVersion = verinfo.FileVersion;
                     procInfo.ProductName = verinfo.ProductName;
                     return;
                  }
                  catch (Exception e)
                  {
                     AppendError("Failed to find file or get version info of file '" + path + "'");
                     throw CreateError(e);
                  }
               }
               else
               {
                  var lastError = Marshal.GetLastPInvokeError();

                  AppendError($"Failed to read the module info, error code = {lastError}");
               }
            }
            finally
            {
               PInvoke.Kernel32.CloseHandle(processHandle);
            }
         }
         else
         {
            var lastError = Marshal.GetLastPInvokeError();

            AppendError($"Failed to open process, error code = {lastError}");
         }

         // Reached when opening the process or reading its image name failed.
         RetrieveModuleInfoFromManagedClass();

         // Reads the same fields through Process.MainModule, then throws even when every field was
         // filled, so the caller still sees the earlier native failure.
         void RetrieveModuleInfoFromManagedClass()
         {
            try
            {
               AppendError("Trying to retrieve module info through managed class instead...");

               var mainModule = process.MainModule;

               procInfo.ModulePath = mainModule?.FileName;

               (procInfo.ProductVersion, var pved) = FileVersionInfoHelper.GetProductVersion(mainModule?.FileName);

               if (!string.IsNullOrEmpty(pved))
               {
                  AppendError("Failed to get product version: " + pved);
               }

               procInfo.FileDescription = mainModule?.FileVersionInfo?.FileDescription;
               procInfo.FileVersion = mainModule?.FileVersionInfo?.FileVersion;
               procInfo.ProductName = mainModule?.FileVersionInfo?.ProductName;

               throw CreateError();
            }
            catch (Exception e)
            {
               AppendError("Failed to access property 'MainModule' of process");
               throw CreateError(e);
            }
         }

         void AppendError(string error)
         {
            if (errMessage.Length > 0)
            {
               errMessage.AppendLine();
            }
            errMessage.Append(error);
         }

         // Wraps the accumulated messages, one per line, together with the PID and instance name.
         Exception CreateError(Exception? inner = null)
         {
            return new Exception($"error(s) occured on process (PID = {process.Id}, Instance = '{instName}'): {errMessage}", inner);
         }
      }
      #endregion

      #region GetAllInstanceNames
      private HashSet<string> GetAllInstanceNames()
      {
         // _Total is the aggregate instance, not a process. With _pidQuery null, the result is an
         // empty set.
         return _pidQuery?.GetInstanceNames(PerformanceCategoryName).Where(n => n != "_Total").ToHashSet() ?? [];
      }
      #endregion

      #region InitialDataCollectAsync
      private async Task InitialDataCollectAsync()
      {
         // Lets the constructor return before any counter work runs.
         await Task.Yield();

         HashSet<string> allPidCounterNames;

         try
         {
            allPidCounterNames = GetAllInstanceNames();
         }
         catch (Exception e)
         {
            // On failure, _pidQuery is dropped and only the WMI process list is logged for
            // diagnosis. No process state is built, and the next GetAllProcessInformation reopens
            // the query and starts from empty dictionaries.
            _log.Error(e, "failed to get instance names of performance counters");

            // reset
            _pidQuery = null;

            try
            {
               using var wmi = new SmarterWmiHelper2("root\\cimv2", "Win32_Process").Get();

               const int MaxDebugLength = 1024;

               var instanceNames = string.Join(", ", wmi.Select(obj => obj.GetValueOrDefault<string?>("Name", null)));

               // Example: a 2000-character list becomes its first 1021 characters plus "...", 1024
               // characters in all.
               if (instanceNames.Length > MaxDebugLength)
               {
                  instanceNames = instanceNames[0..(MaxDebugLength - 3)] + "...";
               }

               _log.Debug("all process names from WMI: " + instanceNames);
            }
            catch (Exception e2)
            {
               _log.Error(e2, "failed to query Win32_Process from WMI");
            }

            return;
         }


         foreach (var instanceName in allPidCounterNames)
         {
            try
            {
               var PIDCounter = _pidQuery!.CreateCounter(PerformanceCategoryName, "ID Process", instanceName);
               _allProcessIdCounter.Add(instanceName, PIDCounter);
            }
            catch (Exception e)
            {
               _log.Error("failed to create PID counter")?.Debug(e.Message);
            }
         }

         try
         {
            // One collection fills every PID counter before they are read.
            _pidQuery!.CollectData();
         }
         catch (Exception e)
         {
            _log.Error(e, "failed to collect counter data");
            return;
         }

         // Holds the instances from KnownAccessErrorInstanceList whose module info failed; they
         // are reported together in one line below.
         List<(string, int)> knownErrorOccurrences = [];

         foreach (var (instanceName, PIDCounter) in _allProcessIdCounter)
         {
            try
            {
               var pid = PIDCounter.ReadValue<Int32>();

               var procEx = BuildProcessInformationExtension(instanceName, pid, knownErrorOccurrences);

               if (procEx != null)
               {
                  _allProcessEx[(instanceName, pid)] = procEx;
               }
            }
            catch (Exception e)
            {
               _log.Error("failed to read counter for PID")?.Debug(e.Message);
            }
         }

         if (knownErrorOccurrences.Count > 0)
         {
            _log.Error("the following process(es) got error in reading module info: " +
               string.Join(", ", knownErrorOccurrences.Select(i => $"{i.Item1} (PID: {i.Item2})")));
         }

         try
         {
            // First sample of the metric counters. Rate counters such as % Processor Time need a
            // previous sample, and the delay puts the next one at least a second later.
            _query!.CollectData();

            _lastSampleTimestamp = DateTime.Now;

            await Task.Delay(MinimalPerformanceSampleTime);
         }
         catch
         {
            _log.Error("failed to collect query data");
         }
      }
      #endregion

      #region GetAllProcessInformation
      /// <summary>
      /// Blocks until the initial collection has finished, then refreshes under the semaphore. It
      /// throws when the PID counters cannot be collected, while metric collection failures are
      /// only logged.
      /// </summary>
      public List<ProcessInformation> GetAllProcessInformation()
      {
         _initialTask.Wait();

         using (_sem.DisposableWait())
         {
            _pidQuery ??= OpenQuery();

            var instanceNames = GetAllInstanceNames();

            // refresh process id counter list

            foreach (var oldInstanceName in _allProcessIdCounter.Keys.ToArray())
            {
               // Counters of vanished instance names are disposed and removed.
               if (!instanceNames.Contains(oldInstanceName))
               {
                  _allProcessIdCounter[oldInstanceName].Dispose();
                  _allProcessIdCounter.Remove(oldInstanceName);
               }
            }

            foreach (var instanceName in instanceNames)
            {
               if (!_allProcessIdCounter.ContainsKey(instanceName))
               {
                  // new process found

                  try
                  {
                     var PIDCounter = _pidQuery!.CreateCounter(PerformanceCategoryName, "ID Process", instanceName);
                     _allProcessIdCounter.Add(instanceName, PIDCounter);
                  }
                  catch (Exception e)
                  {
                     _log.Error("failed to create PID counter")?.Debug(e.Message);
                  }
               }
            }

            try
            {
               _pidQuery!.CollectData();
            }
            catch (Exception e)
            {
               throw new Exception("failed to collect data for PID counters: " + e.Message);
            }

            // Reset active status
            foreach (var ((_, _), procEx) in _allProcessEx)
            {
               // Every entry starts inactive. Only those matched by a current instance/PID pair
               // below are marked again; the rest are disposed afterwards.
               procEx.IsActiveProcess = false;
            }

            var newCounter = 0;

            List<(string, int)> knownErrorOccurrences = [];

            foreach (var (instanceName, PIDCounter) in _allProcessIdCounter)
            {
               int pid;

               try
               {
                  pid = PIDCounter.ReadValue<Int32>();
               }
               catch (Exception e)
               {
                  _log.Error("failed to read counter for PID")?.Debug(e.Message);
                  continue;
               }

               if (_allProcessEx.TryGetValue((instanceName, pid), out var procEx))
               {
                  procEx.IsActiveProcess = true; // mark as active
               }
               else
               {
                  try
                  {
                     // Built entries arrive already marked active; a null result is simply not
                     // recorded.
                     var newProcEx = BuildProcessInformationExtension(instanceName, pid, knownErrorOccurrences);

                     if (newProcEx != null)
                     {
                        _allProcessEx.Add((instanceName, pid), newProcEx);

                        newCounter++;
                     }
                  }
                  catch (Exception e)
                  {
                     _log.Error("failed to read process info form PID")?.Debug(e.Message);
                     continue;
                  }
               }
            }

            if (knownErrorOccurrences.Count > 0)
            {
               _log.Error("the following processes got error in reading module info: " +
                  string.Join(", ", knownErrorOccurrences.Select(i => $"{i.Item1} (PID: {i.Item2})")));
            }

            // Inactive entries are disposed inside the filter as it runs, and the survivors are
            // copied into a new dictionary that replaces the old one.
            var beforeRemoveCount = _allProcessEx.Count;

            // Remove inactive
            _allProcessEx = _allProcessEx.Where((pair) =>
            {
               var extension = pair.Value;
               var isActiveProcess = extension.IsActiveProcess;
               if (!isActiveProcess)
               {
                  extension.Dispose();
               }
               return isActiveProcess;
            }).ToDictionary(pair => pair.Key, pair => pair.Value);

            var removedCount = beforeRemoveCount - _allProcessEx.Count;

            _log.Debug($"{newCounter} new processes were recorded; {removedCount} processes were removed from records");

            try
            {
               // must read all counters in one loop
               _query!.CollectData();
            }
            catch (Exception e)
            {
               _log.Error(e, "failed to collect query data");
            }

            // read all counters separately

            var now = DateTime.Now;

            // Set to null if the processor count is not positive, which makes the CPU figures null
            // instead of dividing by zero.
            var processorCnt = Environment.ProcessorCount > 0 
               ? Environment.ProcessorCount
               : (int?)null;

            // Seconds since the previous collection; null when no earlier collection time was
            // recorded or the clock went backwards.
            var deltaTime = _lastSampleTimestamp != DateTime.MinValue && _lastSampleTimestamp < now
               ? ((float)(now - _lastSampleTimestamp).TotalSeconds)
               : (float?)null;

            foreach (var procEx in _allProcessEx.Values)
            {
               var procInfo = procEx.ProcInfo;

               // Returns null for a counter that was never created or whose read throws a
               // Win32Exception; an InvalidValueException gives null without being logged. Other
               // exception types propagate out of the snapshot.
               float? ReadFromCounter(string pcName)
               {
                  try
                  {
                     if (!procEx.PerfCounters.TryGetValue(pcName, out var counter))
                     {
                        return null;
                     }
                     return counter.ReadValue<float>();
                  }
                  catch (Win32Exception e)
                  {
                     if (e is not InvalidValueException)
                     {
                        _log.Error("Failed to retrieve from PerformanceCounter: " + pcName + " for process " + procInfo.Name)?.Debug(e);
                     }
                     return null;
                  }
               }

               var procTimePercent = ReadFromCounter("% Processor Time");
               // Worked example: with 8 processors, a counter value of 200 and a 2 s interval, 200
               // / 8 = 25, then / 100 = 0.25, and times 2 gives 0.5 CPU seconds.
               var procTimeWithoutCoreDivision = procTimePercent != null && processorCnt != null
                  ? (procTimePercent / (float)processorCnt) 
                  : null;

               var procTime = procTimeWithoutCoreDivision != null 
                  ? (procTimeWithoutCoreDivision / 100f) // make this percentage
                  : null;

               procInfo.ProcessorTimeInSeconds =
                  (procTime != null && deltaTime != null)
                     ? (procTime * (float)deltaTime)
                     : null; // Convert to time instead of percentage based

               procInfo.ElapsedTimeInSeconds =
                  ReadFromCounter("Elapsed Time");

               procInfo.DataBytesPerSec =
                  ReadFromCounter("IO Data Bytes/sec");

               // Casting a null float? yields null; fractional values are truncated.
               procInfo.PagedPoolBytes =
                  (ulong?)ReadFromCounter("Pool Paged Bytes");

               procInfo.PoolNonpagedBytes =
                  (ulong?)ReadFromCounter("Pool Nonpaged Bytes");

               procInfo.WorkingSetPrivateInBytes =
                  (ulong?)ReadFromCounter("Working Set - Private");

               procInfo.SamplingIntervalInSeconds = deltaTime;

               // Totals are copied only when the PID has an entry; otherwise the network fields
               // are not written.
               lock (_processNetworkCounterData)
               {
                  var netDataKey = $"Process_{procInfo.ProcessId}";

                  if (_processNetworkCounterData.TryGetValue(netDataKey, out var netData))
                  {
                     procInfo.NetworkReceivedTotalInBytes = netData.ReceivedTotalInBytes;
                     procInfo.NetworkSentTotalInBytes = netData.SentTotalInBytes;
                  }
               }
            }

            // Cleared after copying, so the next snapshot counts only traffic seen after this
            // point.
            ResetNetworkCounterData();

            // The next call measures its interval from this collection.
            _lastSampleTimestamp = now;

            return _allProcessEx.Values.Select(ex => ex.ProcInfo).ToList();
         }
      }
      #endregion

      #region BuildProcessInformationExtension
      /// <summary>
      /// Returns null only when Process.GetProcessById fails for the PID. Module-info failures are
      /// either logged or collected into knownErrorOccurrences, and the entry is still returned
      /// with whichever of its metric counters could be created.
      /// </summary>
      private ProcessInformationExtension? BuildProcessInformationExtension(
         string instName,
         Int32 pid,
         List<(string InstanceName, Int32 PID)> knownErrorOccurrences)
      {
         var procEx = new ProcessInformationExtension()
         {
            IsActiveProcess = true
         };

         Process procRef;

         try
         {
            procRef = Process.GetProcessById(pid);

            procEx.ProcInfo = new ProcessInformation()
            {
               ProcessId = (uint)pid,
               Name = procRef.ProcessName
            };
         }
         catch (Exception e)
         {
            _log.Error($"failed to get process info (PID = {pid}, Instance = '{instName}')")?.Debug(e);
            return null; // needs to exit immediately here
         }

         try
         {
            GetModuleInfo(procRef, procEx.ProcInfo, instName);
         }
         catch(Exception e)
         {
            if (KnownAccessErrorInstanceList.Contains(instName))
            {
               // ignore (no access to these low-level processes)
               knownErrorOccurrences.Add((instName, pid));
            }
            else
            {
               _log.Error(e.Message);

               if (e.InnerException != null)
               {
                  _log.Debug(e.InnerException);
               }
            }
         }

         // A counter that cannot be created is just left out; ReadFromCounter then returns null
         // for the missing key.
         void CreatePerfCounter(string pcName)
         {
            try
            {
               procEx.PerfCounters.Add(pcName, _query!.CreateCounter(PerformanceCategoryName, pcName, instName));
            }
            catch (Exception e)
            {
               _log.Error("failed to create Performance Counter")
                  ?.Debug("domain: " + PerformanceCategoryName +
                  ", counter: " + pcName +
                  ", instance: " + instName +
                  ", reason: " + e.Message);
            }
         }

         // These names must match the keys read by ReadFromCounter in GetAllProcessInformation.
         CreatePerfCounter("% Processor Time");
         CreatePerfCounter("Elapsed Time");
         CreatePerfCounter("IO Data Bytes/sec");
         CreatePerfCounter("Pool Paged Bytes");
         CreatePerfCounter("Pool Nonpaged Bytes");
         CreatePerfCounter("Working Set - Private");

         return procEx;
      }
      #endregion
      #endregion

      #region Dispose

      /// <summary>
      /// Waits for any running snapshot to finish, then disposes each tracked process's counters
      /// and the metric query.
      /// </summary>
      public void Dispose()
      {
         using (_sem.DisposableWait())
         {
            foreach (var procEx in _allProcessEx.Values)
            {
               procEx.Dispose();
            }

            (_query as IDisposable)?.Dispose();
         }
      }
      #endregion
      #endregion
   }
}
