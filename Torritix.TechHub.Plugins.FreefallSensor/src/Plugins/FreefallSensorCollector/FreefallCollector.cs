using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torritix.TechHub.Sdk.Common.Utilities;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Common.Utilities.BaseClasses;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Devices;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Google.Protobuf.WellKnownTypes;
using Timestamp = Google.Protobuf.WellKnownTypes.Timestamp;
using DeviceSensorStatus = Torritix.TechHub.Devices.FreefallSensorStatus;
using FreefallSensorStatus = Torritix.TechHub.Datatypes.FreefallSensorStatus;


namespace Torritix.TechHub.Plugins.FreefallSensorCollector
{
    /// <summary>
    /// Plugin for collecting Freefall sensor reading and configuration datatypes.
    /// </summary>
    [DtpPlugin(Id, Name, Description)]
    public class FreefallCollector : BaseCollectorPlugin
    {
        private const string Id = "{5c165106-d19a-4957-8cb4-4937f693719b}";
        private const string Name = "Freefall Collector Plugin";
        private const string LogId = "FreefallCollect";
        private const string Description = "Collect Freefall Sensor Reading and Configuration datatypes";

        private bool _activated;

        private FreefallSensor _sensor;

        private readonly Lazy<FreefallSensorInfo> _freefallSensorInfo;

        private readonly object _activationAccess = new object();

        /// <summary>
        /// Collection results
        /// </summary>
        private readonly ItemId _itemId = new ItemId("FreefallSensorData");

        private readonly TimeSpan HundredMilliseconds = TimeSpan.FromMilliseconds(100);
        private readonly TimeSpan OneSecond = TimeSpan.FromSeconds(1);
        private readonly TimeSpan FiveSeconds = TimeSpan.FromSeconds(5);
        private readonly DatatypeId _datatypeId = new FreefallSensorReading().Metadata.DatatypeId;
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();

        private readonly SemaphoreSlim _readingsExclusiveAccess = new SemaphoreSlim(1, 1);
        private List<FreefallSensorReading> _readings = new List<FreefallSensorReading>();
        private readonly TimeSpan _readingsAccessTimeOut = TimeSpan.FromSeconds(5);

        private FreefallSensor Sensor
        {
            get => _sensor ?? throw new NullReferenceException("Freefall Sensor");
            set => _sensor = value;
        }

        private bool SensorIsValid => _sensor != null;

        private DateTimeOffset _freefallStartTimestamp;
        private object _freefallStartTimestampAccess = new object();

        private readonly Timer _ongoingReadingTimer;
        private readonly ManualResetEventSlim _stopOngoingReadingTimerInterval = new ManualResetEventSlim();
        private TimeSpan _initialOngoingReadingTimerInterval;

        public FreefallCollector(IAgent agent)
            : base(LogId)
        {
            // Initialize a delayed instantiation of Freefall Sensor Info
            _freefallSensorInfo = new Lazy<FreefallSensorInfo>(() => GetFreefallSensorInfo());

            // Instantiate the timer that's going to be used for ongoing events reading
            _ongoingReadingTimer = new Timer(OngoingReadingGenerator, null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
        }

        public override void OnStart()
        {
            Task.Run(async () =>
            {
                try
                {
                    // Creation runs off the start thread. Until it completes, Sensor throws and
                    // SensorIsValid is false.
                    var sensor = await FreefallSensor.CreateAsync(_log, _cts.Token).ConfigureAwait(false);
                    lock (_activationAccess)
                    {
                        Sensor = sensor;
                        if (_activated)
                        {
                            Activate(_cts.Token);
                        }
                    }
                }
                catch (Exception e)
                {
                    _log.Error($"Error during initialization of the {Name}: \"{e}\"")
                        .Debug(e);
                }

            }, _cts.Token);
        }

        public override void OnStop()
        {
            // Deactivation runs before cancellation, so the lock waits it may cause still see a
            // live token.
            Deactivate(_cts.Token);

            // cancelling the cancellation token source will cause every wait to be aborted.
            _cts.Cancel();

            // dispose the sensor
            _sensor?.Dispose();
            // Clearing the field makes SensorIsValid false for any late Activate or Deactivate
            // call.
            _sensor = null;

            // also the timer
            _ongoingReadingTimer.Dispose();
        }

        /// <summary>
        /// Called by the framework when the heartbeat is triggered.
        /// </summary>
        /// <returns>
        /// A list containing the results of the plugin collection.
        /// </returns>
        [CollectionMethod]
        private List<CollectionDatatypeItem<FreefallSensorReading>> Collect(ItemId itemId, CancellationToken cancellationToken)
        {
            // Collecting generally means retrieving results form the cache
            // Linking the cancellation token source _cts with the provided token
            var now = DateTimeOffset.UtcNow;
            using var linkedCts = _cts.LinkToken(cancellationToken);
            var combinedCancellationToken = linkedCts.Token;

            // The ItemId can be 'All', '$' or a specific ID from the list returned by the GetItemIds() method
            if (itemId.IsSpecific && itemId != _itemId)
            {
                // Any specific id other than the single known item is rejected. 'All' and '$' fall
                // through and return every buffered reading.
                throw new ArgumentException($"{itemId}", nameof(itemId));
            }

            // Quickly return the result list
            List<FreefallSensorReading> readings = null;
            // The list is swapped under the lock instead of being copied, so readings added during
            // the projection below go into the next collection. If the wait times out or is
            // cancelled, nothing is removed.
            using (LockAccessToReadings(combinedCancellationToken))
            {
                // get hold of the current result list
                readings = _readings;

                // create a new empty list for the next collection
                _readings = new List<FreefallSensorReading>();
            }

            // Map to a list of CollectionDatatypeItems
            return readings.Select(o => new CollectionDatatypeItem<FreefallSensorReading>(o, _itemId, now)).ToList();
        }

        /// <summary>
        /// Called by the framework when the heartbeat is triggered.
        /// </summary>
        /// <returns>
        /// A list containing the results of the plugin collection.
        /// </returns>
        [CollectionMethod]
        private List<CollectionDatatypeItem<FreefallSensorInfo>> CollectConfiguration(ItemId itemId, CancellationToken cancellationToken)
        {
            // The ItemId can be 'All', '$' or a specific ID from the list returned by the GetItemIds() method
            if (!itemId.IsAll && !(itemId == _itemId))
            {
                throw new ArgumentException($"{itemId}", nameof(itemId));
            }

            return new List<CollectionDatatypeItem<FreefallSensorInfo>>()
            {
                new CollectionDatatypeItem<FreefallSensorInfo>(SensorIsValid ? _freefallSensorInfo.Value : GetFreefallSensorInfo(), _itemId, DateTimeOffset.UtcNow)
            };
        }

        /// <summary>
        /// Get the Freefall Sensor Info
        /// </summary>
        /// <returns>The FreefallSensorInfo</returns>
        private FreefallSensorInfo GetFreefallSensorInfo()
        {
            // first check if a sensor has actually been retrieved.
            if (!SensorIsValid)
            {
                // In this case return the sensor state NotPresent
                return new FreefallSensorInfo()
                {
                    State = FreefallSensorState.FreefallSensorStateNotPresent
                };
            }

            // At this point we consider the device is available
            // We do validate the quality of the device though by getting a first reading...
            // Generally this is what the later may fail with, hence the try/catch
            try
            {
                // The value read here is discarded. The call only probes whether the device
                // answers, and any exception is reported as the Error state.
                Sensor.GetCurrentReading();

                // Getting a reading here means the state is Ready
                return new FreefallSensorInfo()
                {
                    State = FreefallSensorState.FreefallSensorStateReady,
                    Manufacturer = Sensor.Manufacturer,
                    Model = Sensor.Model,
                    AccelerometerOutputDataRateInHertz = Sensor.AccelerometerOdr,
                    ThresholdInMilligravity = Sensor.Threshold,
                    ConfiguredDurationInMillisecond = Sensor.ConfiguredDuration
                };
            }
            catch (Exception e)
            {
                _log.Error(e, "Creating a FreefallSensorInfo");
                return new FreefallSensorInfo()
                {
                    State = FreefallSensorState.FreefallSensorStateError
                };
            }
        }

        [Activate(typeof(FreefallSensorReading))]
        private void Activate(CancellationToken ct)
        {
            lock (_activationAccess)
            {
                _activated = true;

                // This is captured at activation because OnReadingChanged runs later and must not
                // touch Sensor when the sensor may be gone.
                _initialOngoingReadingTimerInterval = SensorIsValid ? Sensor.MinimumReportInterval : TimeSpan.FromMilliseconds(10);

                // Activation can run before the asynchronous creation in OnStart finishes. In that
                // case the handler is attached by OnStart once the sensor exists.
                if (!SensorIsValid)
                {
                    return;
                }

                // Reporting runs at the fastest rate the sensor allows, so start and end transitions
                // are reported with minimal delay.
                Sensor.ReportInterval = Sensor.MinimumReportInterval;
                Sensor.ReadingChanged += OnReadingChanged;
            }
        }

        [Deactivate(typeof(FreefallSensorReading))]
        private void Deactivate(CancellationToken ct)
        {
            _activated = false;
            StopOngoingReadingGeneration();

            if (!SensorIsValid)
            {
                return;
            }

            Sensor.ReadingChanged -= OnReadingChanged;
            Sensor.ReportInterval = TimeSpan.Zero; // switches off reporting
        }

        /// <summary>
        /// Event to process new events emitted by the Freefall sensor.
        /// </summary>
        /// <param name="sender">Sender of this event.</param>
        /// <param name="reading">The freefall reading.</param>
        private void OnReadingChanged(object sender, FreefallReading reading)
        {
            if (!_activated)
            {
                return;
            }

            // The start timestamp is read and written under this lock both here and by the timer
            // callback, so status changes and synthesized readings never interleave.
            lock (_freefallStartTimestampAccess)
            {
                switch (reading.Status)
                {
                    case DeviceSensorStatus.Ended:

                        // A default start timestamp means no Starting reading has been seen, so an
                        // End on its own is logged and dropped rather than emitted.
                        if (_freefallStartTimestamp == default)
                        {
                            _log.Info($"Spurious sensor status");
                            break;
                        }

                        // The timer is stopped before the End is raised, so no Ongoing reading can
                        // be queued after the End for this fall.
                        StopOngoingReadingGeneration();

                        RaiseEvent(reading);
                        _freefallStartTimestamp = default;
                        break;

                    case DeviceSensorStatus.Starting:
                        // A repeated Starting reading replaces the start time and restarts the
                        // ongoing timer, which drops any Ongoing cadence already in progress.
                        if (_freefallStartTimestamp != default)
                        {
                            _log.Warning($"Two Starts follow each other!");
                        }

                        _freefallStartTimestamp = reading.Timestamp;
                        RaiseEvent(reading);
                        // The first Ongoing reading comes one initial interval after the start, at
                        // the sensor minimum, or 10 ms when no sensor was present at activation.
                        ScheduleOngoingReadingGeneration(_initialOngoingReadingTimerInterval);
                        break;

                    default:
                        _log.Error($"Unknown {reading.Status} sensor status");
                        break;
                }
            }
        }

        /// <summary>
        /// Called to raise the Datatype event with a new event. Used when the sensor signaled a new event.
        /// </summary>
        /// <param name="reading">The sensor reading.</param>
        private void RaiseEvent(FreefallReading reading)
        {
            FreefallSensorReading CreateFreefallSensorReading(FreefallReading o)
            {
                return new FreefallSensorReading()
                {
                    Timestamp = o.Timestamp.ToTimestamp(),
                    Status = GetStatus(o),
                    Duration = Duration.FromTimeSpan(o.Duration)
                };
            }

            FreefallSensorStatus GetStatus(FreefallReading o)
            {
                return o.Status switch
                {
                    DeviceSensorStatus.Starting => FreefallSensorStatus.FreefallSensorStatusStarted,
                    DeviceSensorStatus.Ended => FreefallSensorStatus.FreefallSensorStatusEnded,
                    _ => FreefallSensorStatus.FreefallSensorStatusUnspecified
                };
            }

            var ts = DateTimeOffset.UtcNow;
            RaiseEvent(ts, CreateFreefallSensorReading(reading), _cts.Token);
        }

        private void RaiseEvent(DateTimeOffset timestamp, FreefallSensorReading freefallSensorReading, CancellationToken ct)
        {
            // first save this reading in the queue
            using (LockAccessToReadings(ct))
            {
                // The reading is buffered before the notification is raised, so a collection
                // triggered by the notification already contains it.
                _readings.Add(freefallSensorReading);
            }

            // Then raise the event
            // On a separate thread
            Task.Run(() => OnDatatypeValueChanged(new DatatypeValueChangedArg(timestamp, _datatypeId, _itemId)), ct);
        }

        /// <summary>
        /// Lock readings access
        /// </summary>
        /// <param name="ct"></param>
        /// <returns></returns>
        private Disposable LockAccessToReadings(CancellationToken ct)
        {
            // Waits at most five seconds. What happens on timeout or cancellation is decided by
            // DisposableWait.
            return _readingsExclusiveAccess.DisposableWait(_readingsAccessTimeOut, ct);
        }

        /// <summary>
        /// To be used on each Freefall event for which Ongoing events are received, when ther start time is not default.
        /// </summary>
        /// <param name="interval">The interval between each Freefall ongoing event.</param>
        private void ScheduleOngoingReadingGeneration(TimeSpan interval)
        {
            StopOngoingReadingGeneration();
            _stopOngoingReadingTimerInterval.Reset();
            // The same interval is used for the first delay and the period. Each call replaces any
            // previous schedule.
            _ongoingReadingTimer.Change(interval, interval);
        }

        /// <summary>
        /// To be used to stop the timer, which is also done on Deactivate
        /// </summary>
        private void StopOngoingReadingGeneration()
        {
            // Set the Reset event.
            _stopOngoingReadingTimerInterval.Set();
            // Stopping the timer does not affect callbacks already queued. The stop event is what
            // makes those return early.
            _ongoingReadingTimer.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// The function used by the timer to synthesize Freefall ongoing events
        /// </summary>
        /// <param name="o"></param>
        private void OngoingReadingGenerator(object o)
        {
            // Set by StopOngoingReadingGeneration, so a callback already queued when the timer was
            // stopped returns here without producing an Ongoing reading after the End.
            if (_stopOngoingReadingTimerInterval.Wait(0))
            {
                return;
            }

            // Log the current time as Timestamp
            DateTime ts = DateTime.UtcNow;

            // The current time is captured before this check, and a deactivation between the two
            // drops the reading.
            if (!_activated)
            {
                return;
            }

            lock (_freefallStartTimestampAccess)
            {
                // Shouldn't occur, but just in case otherwise skip this reading generation
                if (_freefallStartTimestamp == default)
                {
                    return;
                }

                // Create the new event
                var freefallSensorReading = new FreefallSensorReading()
                {
                    Timestamp = ts.ToTimestamp(),
                    Status = FreefallSensorStatus.FreefallSensorStatusOngoing,
                    Duration = (ts - _freefallStartTimestamp).ToDuration()
                };
                RaiseEvent(ts, freefallSensorReading, _cts.Token);

                // Now do I still need this Timer, based on ts and FreefallStart?
                var timeSinceStart = DateTimeOffset.UtcNow - _freefallStartTimestamp;
                // Ongoing readings stop five seconds after the start even if no End arrives. The
                // Ended path still works because the start timestamp stays set.
                if (timeSinceStart > FiveSeconds)
                {
                    StopOngoingReadingGeneration();
                    return;
                }

                // After the first second the cadence switches to 100 ms. For example, with a 10 ms
                // minimum interval, readings come every 10 ms until 1 s and then every 100 ms
                // until 5 s. Rescheduling resets the stop event, so that reset has to stay in
                // ScheduleOngoingReadingGeneration.
                if (timeSinceStart > OneSecond)
                {
                    ScheduleOngoingReadingGeneration(HundredMilliseconds);
                }
            }
        }
    }
}
