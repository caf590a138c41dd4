/*
 * Unmanaged buffer allocated with Marshal.AllocHGlobal, with Free returning the memory through
 * FreeHGlobal to match. It can wrap a fresh block, a copy of a byte array or an existing pointer,
 * and AsArray copies the contents back into managed memory.
 */
using System;
using System.Runtime.InteropServices;

namespace Torritix.Obviria.FrameworkCore.Unmanaged
{
    public sealed class HGlobalBuffer : UnmanagedBuffer
    {
        public HGlobalBuffer(int iSize)
            : base(Allocate(iSize), iSize, true)
        {
        }

        public HGlobalBuffer(byte[] btarrValue)
            : base(Allocate(btarrValue.Length), btarrValue.Length, true)
        {
            // Zero-length arrays get IntPtr.Zero, so nothing is copied.
            if (btarrValue.Length > 0)
            {
                Marshal.Copy(btarrValue, 0, Pointer, btarrValue.Length);
            }
        }

        public HGlobalBuffer(System.IntPtr pointer, int size, bool freeBuffer)
            : base(pointer, size, freeBuffer)
        {
        }

        public HGlobalBuffer(UnmanagedBuffer unmanagedBuffer)
            : base(unmanagedBuffer)
        {
        }

        public byte[] AsArray()
        {
            // Copies Size bytes, e.g. a 16-byte buffer yields a new 16-element array; later writes
            // to either side do not affect the other.
            var buffer = new byte[Size];
            Marshal.Copy(Pointer, buffer, 0, buffer.Length);
            return buffer;
        }

        protected override void Free(System.IntPtr objPointer)
        {
            Marshal.FreeHGlobal(objPointer);
        }

        private static System.IntPtr Allocate(int size)
        {
            // Zero or negative sizes allocate nothing and return IntPtr.Zero.
            if (size <= 0)
            {
                return System.IntPtr.Zero;
            }

            return Marshal.AllocHGlobal(size);
        }
    }
}
