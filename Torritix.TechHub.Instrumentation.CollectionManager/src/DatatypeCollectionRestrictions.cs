using System.Collections.ObjectModel;

using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Utilities.Helpers;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.DataManager.Interfaces;
using Torritix.TechHub.Instrumentation.Interfaces;
using Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Metadata;
using CableInfo = Torritix.TechHub.AnalyticsDatatypes.CableInfo;

namespace Torritix.TechHub.Instrumentation.CollectionManager
{
    /// <summary>
    /// Holds the lists of throttled and blocked datatypes for the current device. Once built, an
    /// instance only changes inside its private constructor. Both lists are empty unless an SMI
    /// action applies and the platform's supported interfaces allow restrictions.
    /// </summary>
    public sealed class DatatypeCollectionRestrictions
    {
        /// <summary>
        /// Gets a list of the number of throttled datatypes, if any.
        /// </summary>
        public ReadOnlyCollection<DatatypeId> ThrottledDatatypes { get; private set; }
        /// <summary>
        /// Gets a value indicating whether there are any throttled datatypes.
        /// </summary>
        public bool HasThrottledDatatype => ThrottledDatatypes.Any();
        /// <summary>
        /// Gets a list of the number of blocked datatypes, if any.
        /// </summary>
        public ReadOnlyCollection<DatatypeId> BlockedDatatypes { get; private set; }
        /// <summary>
        /// Gets a value indivating whether there are any blocked datatypes.
        /// </summary>
        public bool HasBlockedDatatype => BlockedDatatypes.Any();

        /// <summary>
        /// Creates and instance of <see cref="DatatypeCollectionRestrictions"/> asynchronously. 
        /// If one or more datatypes are either throttled or blocked from collection,
        /// this information will be populated.
        /// Information about throttling and blocking is based on the current device <see cref="SmiAction"/>.
        /// </summary>
        /// <param name="cps">An instance of <see cref="ICommonPlatformServices"/> which will be used to
        /// obtain SMI data through the <see cref="ISmBios"/> property.</param>
        /// <param name="log">An instance of logger to allow for logging of throttled or blocked datatypes.</param>
        /// <param name="dataManager">An instance of <see cref="IDataManager"/> for querying commands on SMI.</param>
        /// <param name="ct">A cancellation token.</param>
        public static async Task<DatatypeCollectionRestrictions> CreateAsync(ICommonPlatformServices? cps, IDataManager dataManager, IDtpLog log, CancellationToken ct)
        {
            // Any failure here yields an instance with no restrictions, so nothing is throttled or
            // blocked and collection is not stopped by an error during setup.
            try
            {
                var isbios = cps?.SmBiosInstance;

                // Without SMBIOS data there is no product name or BIOS version to look up, so no
                // restrictions are applied.
                if (isbios == null)
                {
                    return new DatatypeCollectionRestrictions();
                }

                // The action depends on both the system product name and the BIOS version, so the
                // same model can get different restrictions on different firmware.
                var action = await dataManager.GetSmiActionAsync(isbios.GetSystemProductName(), isbios.GetBiosVersion(), ct);

                // None skips the restricting constructor entirely, so the supported-interface
                // check is never made for unaffected devices.
                return action == SmiAction.None
                ? new DatatypeCollectionRestrictions()
                : new DatatypeCollectionRestrictions(cps, log, action);
            }
            catch (Exception ex)
            {
                // Logged at Error with the full exception, then Debug gets the exception object
                // itself.
                log.Error($"Creating an instance of {nameof(DatatypeCollectionRestrictions)}: {ex}").Debug(ex);
                return new DatatypeCollectionRestrictions();
            }
        }

        private DatatypeCollectionRestrictions()
        {
            // Both properties start as the same empty read-only collection. This keeps the Has*
            // properties and lookups non-null on every path, including early returns.
            ThrottledDatatypes = BlockedDatatypes = new ReadOnlyCollection<DatatypeId>(Array.Empty<DatatypeId>());
        }

        private DatatypeCollectionRestrictions(ICommonPlatformServices cps, IDtpLog log, SmiAction action) : this()
        {
            // A null interface list counts the same as a monolithic data manager: no restrictions
            // are applied.
            var datatypeServices = cps?.GetSupportedInterfaces();

            // When either monolithic data manager variant is supported, restrictions are skipped
            // and both lists stay empty.
            if (datatypeServices == null ||
                ((datatypeServices.Contains(SupportedDataRetrievalInterface.MonolithicDataManager) ||
                datatypeServices.Contains(SupportedDataRetrievalInterface.MonolithicDataManagerAppx))))
            {
                return;
            }

            SetupRestrictions(log, action);
        }

        /// <summary>
        /// Determines if the datatype is throttled.
        /// </summary>
        public bool IsThrottled(DatatypeId datatypeId)
        {
            // Linear search, which is fine because the lists hold at most 13 entries.
            return ThrottledDatatypes.Contains(datatypeId);
        }

        /// <summary>
        /// Determines if the datatype is blocked.
        /// </summary>
        public bool IsBlocked(DatatypeId datatypeId)
        {
            return BlockedDatatypes.Contains(datatypeId);
        }

        /// <summary>
        /// Determines if the datatype is either throttled or blocked.
        /// </summary>
        public bool IsRestricted(DatatypeId datatypeId)
        {
            return IsThrottled(datatypeId) || IsBlocked(datatypeId);
        }

        /// <summary>
        /// Returns an enumerable collection of datatype IDs that are restricted.
        /// </summary>
        /// <returns>A combination of throttled datatypes concatenated with blocked datatypes</returns>
        public IEnumerable<DatatypeId> GetRestrictedDatatypes()
        {
            // Throttle and Block fill different lists, and each instance fills at most one of
            // them. The result therefore has no duplicates, but it is in throttled-then-blocked
            // order.
            return ThrottledDatatypes.Concat(BlockedDatatypes);
        }

        void SetupRestrictions(IDtpLog log, SmiAction action)
        {
            // The identifiers are read from new datatype instances' metadata. This lets the
            // Throttle and Block lists share battery dynamic, fan and thermal entries without
            // repeating them.
            var bdIdentifier = new BatteryDynamicData().Metadata.DatatypeId;
            var fdIdentifier = new FanData().Metadata.DatatypeId;
            var tdIdentifier = new ThermalInfo().Metadata.DatatypeId;

            void LogDatatypes(IDtpLog log, string prefix, IEnumerable<DatatypeId> ids)
            {
                // Adds a plural "s" only when there is more than one id. For example, three ids
                // give "Throttled datatypes: [..] [..] [..]".
                string names = prefix + " datatype" + (ids.Count() > 1 ? "s" : string.Empty) + ":";

                foreach (var i in ids)
                {
                    names += $" [{DatatypeNameResolver.GetNameAndId(i)}]";
                }

                log.Verbose(names);
            }

            switch (action)
            {
                case SmiAction.None:
                    return;
                // Throttling covers only the battery dynamic, fan and thermal datatypes, and
                // BlockedDatatypes stays empty.
                case SmiAction.Throttle:

                    ThrottledDatatypes = new List<DatatypeId>()
                    {
                        bdIdentifier,
                        fdIdentifier,
                        tdIdentifier
                    }.AsReadOnly();

                    LogDatatypes(log, "Throttled", ThrottledDatatypes);

                    return;
                case SmiAction.Block:

                    // Block is a superset of Throttle: the same three datatypes plus battery,
                    // charger, cable and BIOS/ePSA log datatypes. ThrottledDatatypes stays empty,
                    // so these are only reported as blocked.
                    BlockedDatatypes = new List<DatatypeId>
                    {
                        new BatteryAnalyticsData().Metadata.DatatypeId,
                        bdIdentifier,
                        new BatteryStaticData().Metadata.DatatypeId,
                        new BiosLedBiosLog().Metadata.DatatypeId,
                        new CableInfo().Metadata.DatatypeId,
                        new ChargerDynamicInfo().Metadata.DatatypeId,
                        new ChargerStaticInfo().Metadata.DatatypeId,
                        new EpsaLog().Metadata.DatatypeId,
                        fdIdentifier,
                        new PowerBiosLog().Metadata.DatatypeId,
                        new ProgressBiosLog().Metadata.DatatypeId,
                        new ThermalBiosLog().Metadata.DatatypeId,
                        tdIdentifier
                    }.AsReadOnly();

                    LogDatatypes(log, "Blocked", BlockedDatatypes);

                    return;
                // An unknown action is logged and leaves both lists empty, so the device gets no
                // restrictions.
                default:
                    log.Info($"Unexpected {nameof(SmiAction)}: {action}");
                    return;
            }
        }
    }
}
