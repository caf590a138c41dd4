/*
 * Specializes the shared metadata helper for instrumentation datatypes: the flavor is fixed to
 * Collection, and BatteryStaticData is handed to the base constructor.
 */
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Datatypes;

namespace Torritix.TechHub.Common
{
    /// <summary>
    /// Collection of supported instrumentation datatypes.
    /// </summary>
    internal class InstrumentationDatatypeCollection : DatatypeMetadataCollectionHelper<ICollectionDatatypeMetadata>
    {
        /// <summary>
        /// The flavor is Collection even though the class is named for instrumentation.
        /// </summary>
        public override DatatypeFlavor Flavor { get; } = DatatypeFlavor.Collection;

        internal InstrumentationDatatypeCollection() : base(typeof(BatteryStaticData)) { }
    }
}
