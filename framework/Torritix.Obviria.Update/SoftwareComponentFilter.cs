namespace Torritix.Obviria.Update
{
    /// <summary>
    /// What a caller's filter (an expression over this type) sees of an update package.
    /// </summary>
    public class SoftwareComponentFilter
    {
        public SoftwareComponentFilter(TorritixUpdatePackageInfo package)
        {
            ReleaseId = package.ReleaseId;
            Name = package.Name;
            ComponentType = package.ComponentType?.Value;
            Category = package.Category?.Value;
            Criticality = package.Criticality;
            IsIsvLocked = package.IsIsvLocked;
            IsInventoryComponent = package.IsInventoryComponent;
        }

        public string ReleaseId { get; }

        public string Name { get; }

        /// <summary>The catalog's component type code (BIOS, FRMW, DRVR ...).</summary>
        public string ComponentType { get; }

        public string Category { get; }

        public Criticality Criticality { get; }

        public bool IsIsvLocked { get; }

        public bool IsInventoryComponent { get; }
    }
}
