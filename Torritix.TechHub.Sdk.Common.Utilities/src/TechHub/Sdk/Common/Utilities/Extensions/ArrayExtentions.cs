/*
 * Reinterprets a byte array as an unmanaged struct by pinning the array and marshaling from its
 * address; the length must exactly equal the struct's marshaled size.
 */
using System.Runtime.InteropServices;

namespace Torritix.TechHub.Sdk.Common.Utilities.Extensions;

public static class ArrayExtentions
{
    public static T ByteArrayToStructure<T>(this byte[] bytes) where T : struct
    {
        if (bytes is null || bytes.Length != Marshal.SizeOf(typeof(T))) throw new ArgumentException("Invalid byte array");

        var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
        using (new Disposable(()=>handle.Free()))
        {
            return (T) Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof (T))!;
        }
    }
}
