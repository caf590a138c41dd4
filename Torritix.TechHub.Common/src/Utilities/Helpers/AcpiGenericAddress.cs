using System.Runtime.InteropServices;

namespace Torritix.TechHub.Common.Utilities.Helpers;

/// <summary>
/// Data structure for The Generic Address Structure (GAS).  The data structure is an instance of the Generic Address Structure (GAS)
/// , which provides a consistent way to describe a register's address, size, and other properties.
/// The bit layout of a Generic Address Structure is defined in [UEFI ACPI Spec].
/// Note that a Generic Address Structure instance appears unaligned in memory.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct AcpiGenericAddress
{
    /// <summary>
    /// The address space where the data structure or register exists. (Refer to the Address Space Identifier section in the ACPI spec for possible values. More information can be found at https://uefi.org/sites/default/files/resources/ACPI_6_3_final_Jan30.pdf)
    /// </summary>
    public byte SpaceId; 

    /// <summary>Size in bits of the given register, must be zero if not a register.</summary>
    public byte BitWidth;

    /// <summary>
    /// Bit offset of the given register at the given address, must be zero if not a register. Implementations must not break up and span accesses beyond GAS. That is, a requested access &lt;offset, width&gt; must be interpreted as a single read/write of size ALIGN(offset + width) to address, e.g. a GAS with &lt;BitOffset = 0, BitWidth = 16&gt; might be accessed via 2 separate byte reads, but only as 1 16-bit atomic read.
    /// </summary>
    public byte BitOffset; 

    /// <summary>
    /// Describes access requirements for this GAS. Some platforms require a finer granularity of accesses than BitWidth would indicate with memory bus protocol (SPA Space) or electrical signal (SMBus) constraints.
    /// </summary>
    public byte AccessWidth; 

    /// <summary>
    /// The address of the data structure or register in the given address space. This might be a memory, I/O, or PCI configuration space address, depending on the value of Space_ID.
    /// </summary>
    public ulong Address; // 64-bit address of struct or register
}
