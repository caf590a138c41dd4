/*
 * Exposes ePSA test-result records read from the system SEEPROM as collectable data items, and
 * signals a change after the machine resumes. The constructor only prepares a lazily built
 * retriever, so platform services are looked up on the first collection rather than at load.
 * OnStart subscribes to suspend/resume notifications and OnStop disposes that subscription. A
 * resume raises a value change for all ePSA items. CollectEpsaInfo turns each parsed record into
 * an item keyed by its instance id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Common.Utilities.BaseClasses;
using Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;
using Torritix.TechHub.Plugins.SystemNotification;
using Torritix.TechHub.Plugins.SystemNotification.Events;
using Torritix.GalveVex.Sdk.ClientCoreExtensions;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Exceptions;

namespace Torritix.TechHub.Plugins
{
    [DtpPlugin("{5edda168-1170-42ec-821d-cc85406fe8e5}", "Epsa Log Collector Plugin", "Collect ePSA test results log")]
    [PluginRequires(Id = "{e61d6670-ae2c-4219-b2e8-d7aca45a8efe}", Version = "1.0.0.0")]
    [PluginRequires(Id = "{b06f1a67-adc4-44e2-9cb8-d178e3d5f0c5}", Version = "3.1.3.8174")]
    public class EpsaLogCollectorPlugin : BaseCollectorPlugin
    {
        private const string Id = "{5edda168-1170-42ec-821d-cc85406fe8e5}";
        private const string Name = "Epsa Log Collector Plugin";
        private const string LogId = "ePsaCol";
        private const string Description = "Collect ePSA test results log";

        /// <summary>
        /// Datatype id sent with resume-triggered change notifications, taken from a new EpsaLog
        /// datatype's metadata.
        /// </summary>
        private readonly DatatypeId _epsaDatatypeId = new Datatypes.EpsaLog().Metadata.DatatypeId;
        private readonly Lazy<IEpsaLogInfoRetriever> _retriever;
        private IEventListener _suspendResumeListener;

        internal const string ErrorMessage = "Failure during the collection of Epsa information.";

        public EpsaLogCollectorPlugin(IAgent agent) : base(LogId)
        {
            // Defer resolution of ICommonPlatformServices to first use.
            _retriever = new Lazy<IEpsaLogInfoRetriever>(() =>
            {
                // Runs on the first read of _retriever.Value, which happens inside
                // CollectEpsaInfo, and takes the highest-priority ICommonPlatformServices plugin.
                var cps = _agent.PluginManager
                    .FindPluginsByType<ICommonPlatformServices>(PluginResolution.ByPriority)
                    .FirstOrDefault();

                // In the default Lazy thread-safety mode this exception is cached, so every later
                // collection rethrows it instead of retrying the lookup.
                if (cps == null)
                {
                    throw new UnavailablePluginDependencyException(
                        "ICommonPlatformServices is not ready - the CPS cannot be resolved.");
                }

                return new EpsaLogInfoRetriever(_log, cps);
            });
        }

        public override void OnStart()
        {
            using (DebugEx.TraceEntryAndExit($"{nameof(EpsaLogCollectorPlugin)}.{nameof(OnStart)}"))
            {
                try
                {
                    var systemNotification = _agent.PluginManager.FindPlugin<ISystemNotificationSupport>();
                    if (systemNotification is null)
                    {
                        // Thrown only to reach the catch below, which logs it. The plugin still
                        // starts, just without resume-triggered change notifications.
                        throw new PluginNotReadyException($"plugin of {nameof(ISystemNotificationSupport)} is not found");
                    }
                    _suspendResumeListener = systemNotification
                        .GetEventListener<SuspendResumeNotificationEvent>(OnSuspendResumeChanged);
                    _suspendResumeListener.SetDelayInterval(TimeSpan.FromSeconds(20));
                    _suspendResumeListener.RunAsync();
                }
                catch (Exception ex)
                {
                    _log.Error($"{nameof(EpsaLogCollectorPlugin)}: failed to register {nameof(SuspendResumeNotificationEvent)}")
                        .Debug(ex);
                }
            }
        }

        public override void OnStop()
        {
            try
            {
                // The listener is null when OnStart failed before registering, hence the
                // null-conditional call.
                _suspendResumeListener?.Dispose();
            }
            catch (Exception ex)
            {
                _log.Error($"failed to unsubscribe {nameof(SuspendResumeNotificationEvent)}").Debug(ex);
            }
        }

        private void OnSuspendResumeChanged(SuspendResumeNotificationEvent e)
        {
            // Check if the event is a resume event
            if (e.Type != SuspendResumeNotificationEvent.SuspendResumeType.Resume)
            {
                return;
            }
            // Suspend events are ignored. On resume, ItemId.All marks every ePSA item as changed,
            // stamped with the event's occurrence time.
            OnDatatypeValueChanged(new DatatypeValueChangedArg(e.OccurrenceTime, _epsaDatatypeId, ItemId.All));
        }

        /// <summary>
        /// Unreadable data or a failed header check yields an empty list, even when a specific
        /// itemId is asked for. Otherwise all records are returned for ItemId.All, or only the
        /// matching one. The first access to _retriever.Value here may throw the dependency
        /// exception from the constructor's factory.
        /// </summary>
        [CollectionMethod]
        private List<CollectionDatatypeItem<Datatypes.EpsaLog>> CollectEpsaInfo(ItemId itemId, CancellationToken cancellationToken)
        {
            // Collect Epsa data
            var idratlogs = _retriever.Value.GetAllEpsaLogInfo();
            if (idratlogs == null)
            {
                return new List<CollectionDatatypeItem<Datatypes.EpsaLog>>();
            }

            if (itemId.IsAll)
            {
                return idratlogs
                    .Select(
                        p => new CollectionDatatypeItem<Datatypes.EpsaLog>(
                            p.Info,
                            new ItemId(p.InstanceId),
                            p.CollectionTime))
                    .ToList();
            }

            // Instance ids are positional (ePSALog_0, ePSALog_1, ...), so a given id names at most
            // one record, the one at that position in the current read.
            var epsaLogs = idratlogs
                .Select(p => new
                {
                    p,
                    instanceItemId = new ItemId(p.InstanceId),
                })
                .Where(e => e.instanceItemId == itemId)
                .Select(e => new CollectionDatatypeItem<Datatypes.EpsaLog>(
                  e.p.Info,
                  e.instanceItemId,
                  e.p.CollectionTime))
                .ToList();
            // A specific id that matches no record is an error, unlike unreadable data, which
            // gives an empty list.
            if (!epsaLogs.Any())
            {
                throw new ArgumentOutOfRangeException(nameof(itemId), $"This itemId {itemId} does not exist");
            }

            return epsaLogs;
        }
    }
}
