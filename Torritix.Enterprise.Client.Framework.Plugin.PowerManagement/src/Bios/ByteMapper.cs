/*
 * Copies bytes between managed arrays and sequential-layout structs through the marshaller:
 * BytesToStruct reads a T starting at an offset, and StructToBytes writes a struct into a new
 * array of exactly its marshalled size.
 */
using System;
using System.Runtime.InteropServices;

namespace Torritix.Enterprise.Client.Framework.Plugin.PowerManagement.Bios
{
    public static class ByteMapper
    {
        public static T BytesToStruct<T>(byte[] bytes, int offset = 0) 
        {
            int size = Marshal.SizeOf(typeof(T));
            // Rejects reads that would run past the array end, e.g. a 4-byte header at offset 10
            // of a 12-byte array, since 14 > 12.
            if(offset + size > bytes.Length)
            {
                throw new System.ArgumentException("Index out of range", nameof(offset));
            }
            // Pinning stops the array from moving while its address is in use; the finally block
            // releases the pin on return or exception.
            GCHandle pinnedHandle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(pinnedHandle.AddrOfPinnedObject() + offset, typeof(T));
            }
            finally
            {
                pinnedHandle.Free();
            }
        }

        public static byte[] StructToBytes<T>(T msg) where T : struct
        {
            IntPtr buffer = new IntPtr();
            try
            {
                int size = Marshal.SizeOf(typeof(T));
                byte[] byteArray = new byte[size];
                
                buffer = Marshal.AllocHGlobal(size);
                Marshal.StructureToPtr(msg, buffer, true);
                Marshal.Copy(buffer, byteArray, 0, size);
                
                return byteArray;
            }
            catch 
            {
                throw;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
