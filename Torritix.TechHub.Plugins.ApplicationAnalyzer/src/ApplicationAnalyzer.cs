/*
 * Turns per-process samples, foreground focus records, crash events and hang events into one
 * ApplicationAnalysis per application. RunApplicationAnalysis wraps each input in an ISample
 * subclass, drops samples missing a name, version or image path, and groups the rest by a hash of
 * image path and version into IntermediateApplicationData accumulators. Each sample adds its own
 * figures to its group's accumulator through Analyze, and GenerateResult then derives averages,
 * sums, CPU percentage and running time. Process samples are added to the list before the other
 * sources, so their name, version and path are the first written to each result.
 */
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.AnalyticsDatatypes;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.Utilities.BaseClasses;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Exceptions;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.Common.Identifiers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using BaseAnalyzer = Torritix.TechHub.Common.Utilities.BaseClasses.BaseAnalyzer;

namespace Torritix.TechHub.Plugins
{
    /// <summary>
    /// Plugin registered under the Id, Name and Description constants below; LogId is passed to the
    /// base class.
    /// </summary>
    [DtpPlugin(Id, Name, Description)]
    public class ApplicationAnalyzer : BaseAnalyzerPlugin
    {
        private const string Id = "{149363bd-e395-475e-86a0-1759bb9056bc}";
        private const string Name = "Application Analyzer Plugin";
        private const string LogId = "AppAnlzr";
        private const string Description = "Analyze the data related to applications";

        public ApplicationAnalyzer(IAgent a) : base(LogId)
        {
        }

        /// <summary>
        /// Input bundle for RunApplicationAnalysis; every member is nullable and is checked there
        /// before use.
        /// </summary>
        [BaseAnalyzer.AnalysisDependencies]
        private record AppAnalysisDependencies(
            IEnumerable<CollectionSample<ProcessInformationSet>>? ProcessInfoSets,
            IEnumerable<CollectionSample<ForegroundApplicationInfo>>? ForegroundInfo,
            IEnumerable<CollectionSample<ApplicationCrashEvent>>? CrashEvents,
            IEnumerable<CollectionSample<ApplicationHangEvent>>? FrozeEvents
        );

        [BaseAnalyzer.AnalysisMethod]
        private List<AnalysisDatatypeItem<ApplicationAnalysis>> RunApplicationAnalysis(
            ItemId itemId,
            DateTimeOffset fromTime,
            DateTimeOffset toTime,
            AppAnalysisDependencies dependencies,
            System.Threading.CancellationToken ct
        )
        {
            // Foreground, crash and hang inputs must be present but may be empty; if any of them
            // is null, the whole bundle is rejected with ArgumentNullException.
            if (dependencies is not {
                    ForegroundInfo: not null,
                    CrashEvents: not null,
                    FrozeEvents: not null
                })
            {
                throw new ArgumentNullException(nameof(dependencies));
            }

            // Process information is the only input that must also be non-empty, so both a null
            // and an empty sequence fail here.
            if (dependencies.ProcessInfoSets?.Any() is not true)
            {
                throw new InsufficientAnalyticsDependenciesException("Not enough " + nameof(ProcessInformationSet));
            }

            // Each collection sample holds many processes, and every process record is paired with
            // its collection's timestamp, which GenerateResult later uses to build running
            // intervals.
            var samples = dependencies.ProcessInfoSets
                .SelectMany(cs =>
                    cs.Data.ProcessInfoSet.Select(pi => new ProcessInfoSample(pi, cs.Timestamp)))
                .ToList<ISample>();

            // These sources keep no timestamp and only add focus time or event counts.
            samples.AddRange(dependencies.ForegroundInfo.Select(s => new ForegroundInfoSample(s.Data)));
            samples.AddRange(dependencies.CrashEvents.Select(s => new CrashSample(s.Data)));
            samples.AddRange(dependencies.FrozeEvents.Select(s => new FreezeSample(s.Data)));

            Dictionary<string, IntermediateApplicationData> intermediateResult = new();

            // Samples without a name, version or image path are skipped; the rest are grouped by
            // Key, with an accumulator created the first time a key appears.
            foreach ((string key, ISample sample) in from s in samples where s.IsValid select (s.Key, s))
            {
                if (!intermediateResult.TryGetValue(key, out IntermediateApplicationData? app))
                {
                    app = intermediateResult[key] = new();
                }

                sample.Analyze(app);
            }

            var now = DateTimeOffset.UtcNow;
            // Each group becomes an item whose id is "Application_" plus the hex key; when itemId
            // is not IsAll, only the matching application is returned, and all items share one
            // generation time.
            return (from pair in intermediateResult
                    select (new ItemId("Application_" + pair.Key), pair.Value)
                into x
                    where itemId.IsAll || itemId == x.Item1
                    select new AnalysisDatatypeItem<ApplicationAnalysis>(x.Item2.GenerateResult(), x.Item1, now))
                .ToList();
        }

        /// <summary>
        /// Per-application accumulator that the sample classes fill and GenerateResult turns into
        /// the final ApplicationAnalysis.
        /// </summary>
        class IntermediateApplicationData
        {
            /// <summary>
            /// Counters start at zero so crash, hang and focus samples can add to them directly.
            /// </summary>
            public ApplicationAnalysis Result = new()
            {
                CrashCount = 0,
                FreezeCount = 0,
                ForegroundTimeInSeconds = 0,
            };

            /// <summary>
            /// Keeps a sum and a count of the non-null values passed to Add; Average and Sum stay
            /// null until at least one value has arrived.
            /// </summary>
            public class Number
            {
                private ulong sum;
                private ulong count;

                /// <summary>
                /// Null values are ignored and do not raise count, so they do not pull the average
                /// down.
                /// </summary>
                public void Add(ulong? value)
                {
                    if (value is { })
                    {
                        ulong s = sum + value.Value;
                        ulong c = count + 1;
                        sum = s;
                        count = c;
                    }
                }
                /// <summary>
                /// Integer division truncates: the values 3, 4 and 4 give 11 / 3 = 3.
                /// </summary>
                public ulong? Average => count == 0 ? null : sum / count;
                public ulong? Sum => count == 0 ? null : sum;
            }

            public Number MemoryPagedInBytes = new();
            public Number MemoryNonPagedInBytes = new();
            public Number MemoryWorkingSetInBytes = new();
            public Number DiskIO = new();
            public Number NetworkingIO = new();
            public float TotalCpuTime;
            public float TotalSampleTime;
            /// <summary>
            /// Maps a process id to the (collection timestamp, elapsed seconds) pairs seen for it,
            /// used to work out how long any of the application's processes was running.
            /// </summary>
            public Dictionary<uint, List<(DateTimeOffset, float)>> Processes = new();

            public ApplicationAnalysis GenerateResult()
            {
                var val = Result;
                // CPU share is total processor time over total sampling time, capped at 100
                // percent: 3 s of CPU over 12 s sampled gives 25, and 30 s over 12 s gives 100.
                // With no sampling time the value is null.
                val.CpuUtilizationPercentage =
                    !(TotalSampleTime > 0)
                        ? null
                        : (float?)(Math.Min(1.0f, TotalCpuTime / TotalSampleTime) * 100.0f);
                Result.AveragePagedMemoryInBytes = MemoryPagedInBytes.Average;
                Result.AverageNonPagedMemoryInBytes = MemoryNonPagedInBytes.Average;
                Result.AverageWorkingSetMemoryInBytes = MemoryWorkingSetInBytes.Average;
                // IO totals fall back to 0 rather than null when no values were recorded.
                Result.DiskIOBytes = DiskIO.Sum ?? 0;
                Result.NetworkIOBytes = NetworkingIO.Sum ?? 0;

                // Collects the spans during which some process of the application is taken to be
                // running; they are built per process and merged below.
                var duration = new List<(DateTimeOffset, DateTimeOffset)>();
                foreach (var (_, processIntervalList) in Processes)
                {
                    // With a single sample, the process is assumed to have run from the timestamp
                    // for its elapsed seconds: timestamp t with 40 s gives (t, t+40).
                    if (processIntervalList.Count == 1)
                    {
                        (DateTimeOffset timestamp, float elapsedTimeInSeconds) = processIntervalList.First();
                        duration.Add((timestamp, timestamp.AddSeconds(elapsedTimeInSeconds)));
                    }
                    else
                    {
                        // Samples are compared in time order, and each consecutive pair yields the
                        // span or spans between their timestamps.
                        processIntervalList.Sort((a, b) => DateTimeOffset.Compare(a.Item1, b.Item1));
                        (DateTimeOffset, float)? last = null;
                        foreach ((DateTimeOffset t, float value) in processIntervalList)
                        {
                            if (last != null)
                            {
                                var lastInterval = (t - last.Value.Item1).TotalSeconds;
                                var duration2 = value - last.Value.Item2;
                                // If elapsed time grew by no more than the gap minus 60 seconds,
                                // the gap is not counted whole: half the growth goes after the
                                // earlier sample and half before the later one. Samples at 0 s
                                // (elapsed 100) and 300 s (elapsed 160) grow by 60, which is at
                                // most 240, giving (0, 30) and (270, 300); a growth of 290, or any
                                // drop, counts the full (0, 300).
                                if (duration2 >= 0 && duration2 <= lastInterval - 60)
                                {
                                    var e = TimeSpan.FromSeconds(duration2 / 2.0);
                                    duration.Add((last.Value.Item1, last.Value.Item1 + e));
                                    duration.Add((t - e, t));
                                }
                                else
                                {
                                    duration.Add((last.Value.Item1, t));
                                }
                            }

                            last = (t, value);
                        }
                    }
                }

                // Sorting by start lets one pass merge overlapping spans and add each merged span
                // once, so time covered by several processes is not counted twice.
                duration.Sort((a, b) => DateTimeOffset.Compare(a.Item1, b.Item1));
                int index = 0;
                double runningTimeInSeconds = 0;
                while (index < duration.Count)
                {
                    (DateTimeOffset start, DateTimeOffset end) = duration[index++];
                    while (index < duration.Count)
                    {
                        (DateTimeOffset start2, DateTimeOffset end2) = duration[index];
                        // A span starting after the current end opens a new merged span, while one
                        // starting inside it extends the end if it reaches further. For example,
                        // (0,10), (5,15) and (20,30) merge to (0,15) and (20,30), for a total of
                        // 25 s.
                        if (start2 < start || start2 > end)
                        {
                            break;
                        }

                        index++;
                        if (end2 > end)
                        {
                            end = end2;
                        }
                    }

                    runningTimeInSeconds += (end - start).TotalSeconds;
                }

                // The reported running time is the larger of the accumulated foreground seconds
                // and the merged process time, so it is never below the focus time.
                Result.RunningTimeInSeconds = Result.ForegroundTimeInSeconds is { } foregroundTime &&
                                              foregroundTime > runningTimeInSeconds ? Result.ForegroundTimeInSeconds : (float)runningTimeInSeconds;
                return Result;
            }
        }

        /// <summary>
        /// Common base for the four input kinds: each supplies name, version and image path from
        /// its own fields and adds its data in AnalyzeSample.
        /// </summary>
        private abstract class ISample
        {
            private static readonly MD5 _md5Cipher = MD5.Create();
            protected abstract string? Name { get; }
            protected abstract string? Version { get; }
            protected abstract string? ImagePath { get; }
            protected abstract void AnalyzeSample(IntermediateApplicationData result);
            public virtual bool IsValid => !string.IsNullOrWhiteSpace(Name) && !string.IsNullOrWhiteSpace(Version) && !string.IsNullOrWhiteSpace(ImagePath);
            /// <summary>
            /// The key is the uppercase hex MD5 of "path@version", so samples with the same path
            /// and version are grouped even when their names differ.
            /// </summary>
            public string Key => Convert.ToHexString(_md5Cipher.ComputeHash(Encoding.UTF8.GetBytes(ImagePath + "@" + Version)));

            /// <summary>
            /// Name, version and path are set only while still empty, so the first sample analyzed
            /// for a key decides them before the subclass adds its data.
            /// </summary>
            public void Analyze(IntermediateApplicationData app)
            {
                if (string.IsNullOrEmpty(app.Result.Name))
                {
                    app.Result.Name = Name;
                }

                if (string.IsNullOrEmpty(app.Result.Version))
                {
                    app.Result.Version = Version;
                }

                if (string.IsNullOrEmpty(app.Result.ImagePath))
                {
                    app.Result.ImagePath = ImagePath;
                }

                AnalyzeSample(app);
            }
        }

        class ProcessInfoSample : ISample
        {
            private readonly ProcessInformation _sample;
            private readonly DateTimeOffset _timestamp;

            protected override string? Name => _sample.ProductName;
            protected override string? Version => _sample.ProductVersion;
            protected override string? ImagePath => _sample.ModulePath;

            protected override void AnalyzeSample(IntermediateApplicationData app)
            {
                app.MemoryPagedInBytes.Add(_sample.PagedPoolBytes);
                app.MemoryNonPagedInBytes.Add(_sample.PoolNonpagedBytes);
                app.MemoryWorkingSetInBytes.Add(_sample.WorkingSetPrivateInBytes);
                // Missing received or sent byte counts read as 0, so every process sample adds a
                // network value.
                app.NetworkingIO.Add((_sample.NetworkReceivedTotalInBytes ?? 0) +
                                     (_sample.NetworkSentTotalInBytes ?? 0));
                // Missing or negative processor and sampling times add nothing to the totals.
                app.TotalCpuTime +=
                    _sample.ProcessorTimeInSeconds is { } pt && pt >= 0 ? pt : 0;
                app.TotalSampleTime +=
                    _sample.SamplingIntervalInSeconds is { } sit && sit >= 0 ? sit : 0;
                // Disk bytes are a rate times the sampling interval, cast to ulong: 2000 bytes per
                // second over 5 s gives 10000. If either value is missing, null is passed and
                // Number skips it.
                app.DiskIO.Add(_sample.DataBytesPerSec is { } x && _sample.SamplingIntervalInSeconds is { } y
                    ? (ulong)(x * y)
                    : null);

                // A running interval needs both a process id and an elapsed time; without either,
                // the sample still counts toward the figures above but adds no interval.
                if (_sample.ProcessId is not { } pid || _sample.ElapsedTimeInSeconds is not { })
                {
                    return;
                }

                if (!app.Processes.TryGetValue(pid, out var list))
                {
                    list = app.Processes[pid] = new();
                }

                list.Add((_timestamp, _sample.ElapsedTimeInSeconds.Value));
            }

            public ProcessInfoSample(ProcessInformation sample, DateTimeOffset timestamp)
            {
                _sample = sample;
                _timestamp = timestamp;
            }
        }

        class ForegroundInfoSample : ISample
        {
            private ForegroundApplicationInfo _sample;
            protected override string? Name => _sample.ProductName;
            protected override string? Version => _sample.ProductVersion;
            protected override string? ImagePath => _sample.FullExeName;

            protected override void AnalyzeSample(IntermediateApplicationData app)
            {
                // Only positive focus durations are added; null, zero and negative ones are
                // ignored.
                if (_sample.TotalOnFocusDurationInSeconds is > 0)
                {
                    app.Result.ForegroundTimeInSeconds += _sample.TotalOnFocusDurationInSeconds;
                }
            }

            public ForegroundInfoSample(ForegroundApplicationInfo sample)
            {
                _sample = sample;
            }
        }

        class CrashSample : ISample
        {
            private readonly ApplicationCrashEvent _sample;
            protected override string? Name => _sample.FaultingProcessProductName;
            /// <summary>
            /// The event's AppVersion is preferred, with the faulting product version as fallback;
            /// it joins a process group only if path and version match exactly.
            /// </summary>
            protected override string? Version => _sample.AppVersion ?? _sample.FaultingProcessProductVersion;
            protected override string? ImagePath => _sample.FaultingProcessName;

            protected override void AnalyzeSample(IntermediateApplicationData app)
            {
                // Each crash event adds one, just as each hang event below adds one to
                // FreezeCount.
                app.Result.CrashCount = app.Result.CrashCount + 1;
            }

            public CrashSample(ApplicationCrashEvent sample)
            {
                _sample = sample;
            }
        }

        class FreezeSample : ISample
        {
            private readonly ApplicationHangEvent _sample;
            protected override string? Name => _sample.FaultingProcessProductName;
            protected override string? Version => _sample.AppVersion ?? _sample.FaultingProcessProductVersion;
            /// <summary>
            /// Hang events take their image path from ApplicationPath, while crash events use
            /// FaultingProcessName.
            /// </summary>
            protected override string? ImagePath => _sample.ApplicationPath;

            protected override void AnalyzeSample(IntermediateApplicationData app)
            {
                app.Result.FreezeCount = app.Result.FreezeCount + 1;
            }

            public FreezeSample(ApplicationHangEvent sample)
            {
                _sample = sample;
            }
        }
    }
}
