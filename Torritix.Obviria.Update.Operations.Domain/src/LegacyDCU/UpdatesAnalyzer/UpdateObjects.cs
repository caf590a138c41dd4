using System.Collections.Generic;
using Torritix.Obviria.Update.XmlModels;

namespace Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer.UpdateObjects
{
    /// <summary>How a component applies: to the system, to a device of it, or as the inventory collector.</summary>
    public enum SystemApplicabilityType
    {
        System,
        Device,
        Inventory
    }

    /// <summary>A catalog component the analysis found for this system, and what it found about it.</summary>
    public class ComponentInfo
    {
        public ComponentInfo(SoftwareComponent softwareComponent, SystemApplicabilityType systemApplicability)
        {
            SoftwareComponent = softwareComponent;
            SystemApplicability = systemApplicability;
        }

        public SoftwareComponent SoftwareComponent { get; }

        public string Name => SoftwareComponent?.Name?.Display;

        public SystemApplicabilityType SystemApplicability { get; }

        public bool IsIsvLocked { get; set; }

        public DependencyTreeNode Dependency { get; set; }

        public bool HasDependency { get; set; }

        public bool IsDependency { get; set; }

        public bool IsDockUpdate { get; set; }

        public bool RequiresRebootToContinue { get; set; }
    }

    /// <summary>The components an update depends on (children), those depending on it (parents) and the roots.</summary>
    public class DependencyTreeNode
    {
        public List<DependencyNode> RootComponentNode { get; set; } = new List<DependencyNode>();

        public List<DependencyNode> ParentDependencyComponent { get; set; } = new List<DependencyNode>();

        public List<DependencyNode> ChildDependencyComponents { get; set; } = new List<DependencyNode>();
    }

    public class DependencyNode
    {
        public string ComponentID { get; set; }
    }
}
