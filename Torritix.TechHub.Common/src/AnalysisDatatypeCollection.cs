/*
 * Specializes the shared metadata helper for analysis datatypes: the flavor is fixed to Analysis,
 * and BatteryAnalysis is handed to the base constructor.
 */
using Torritix.TechHub.AnalyticsDatatypes;
using Torritix.TechHub.Metadata.Interfaces;

namespace Torritix.TechHub.Common
{
    /// <summary>
    /// Collection of supported telemetry analysis datatypes.
    /// </summary>
    internal class AnalysisDatatypeCollection : DatatypeMetadataCollectionHelper<IAnalysisDatatypeMetadata>
    {
        public override DatatypeFlavor Flavor { get; } = DatatypeFlavor.Analysis;

        /// <summary>
        /// Only code in this assembly can construct one.
        /// </summary>
        internal AnalysisDatatypeCollection() : base(typeof(BatteryAnalysis)) { }
    }
}
