using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Security.AccessControl;

namespace Torritix.Obviria.Configuration
{
    /// <summary>
    /// Access rules of a memory-mapped file. .NET has no MemoryMappedFile.CreateOrOpen overload that takes
    /// them, so they are applied to the map's handle once it is created.
    /// </summary>
    internal sealed class MemoryMappedFileSecurity : ObjectSecurity<MemoryMappedFileRights>
    {
        public MemoryMappedFileSecurity()
            : base(false, ResourceType.KernelObject)
        {
        }

        public new void Persist(SafeHandle handle) => Persist(handle, AccessControlSections.Access);
    }
}
