/*
 * Specializes the shared metadata helper for alert datatypes: the flavor is fixed to Alert, and
 * BatteryLargeDropCapacityAlert is handed to the base constructor.
 */
using Torritix.TechHub.AnalyticsDatatypes;
using Torritix.TechHub.Metadata.Interfaces;

namespace Torritix.TechHub.Common
{
    /// <summary>
    /// Collection of supported analytics alert datatypes.
    /// </summary>
    internal class AlertDatatypeCollection : DatatypeMetadataCollectionHelper<IAlertDatatypeMetadata>
    {
        public override DatatypeFlavor Flavor { get; } = DatatypeFlavor.Alert;

        /// <summary>
        /// Only code in this assembly can construct one.
        /// </summary>
        internal AlertDatatypeCollection() : base(typeof(BatteryLargeDropCapacityAlert)) { }
    }
}
