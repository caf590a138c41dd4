/*
 * Unmanaged buffer whose memory comes from the COM task allocator. Allocate hands the base class a
 * pointer, and Free returns it with FreeCoTaskMem, so allocation and release use the same
 * allocator.
 */
using System.Runtime.InteropServices;

namespace Torritix.Obviria.FrameworkCore.Unmanaged
{
    public sealed class CoTaskMemBuffer : UnmanagedBuffer
    {
        /// <summary>
        /// The true argument goes to the base class's freeBuffer flag, as named in the pointer
        /// constructor.
        /// </summary>
        public CoTaskMemBuffer(int iSize)
            : base(Allocate(iSize), iSize, true)
        {
        }

        public CoTaskMemBuffer(byte[] btarrValue)
            : base(Allocate(btarrValue.Length), btarrValue.Length, true)
        {
            // Zero-length arrays get IntPtr.Zero from Allocate, so the copy is skipped.
            if (btarrValue.Length > 0)
            {
                Marshal.Copy(btarrValue, 0, Pointer, btarrValue.Length);
            }
        }

        public CoTaskMemBuffer(System.IntPtr pointer, int size, bool freeBuffer)
            : base(pointer, size, freeBuffer)
        {
        }

        public CoTaskMemBuffer(UnmanagedBuffer unmanagedBuffer)
            : base(unmanagedBuffer)
        {
        }

        protected override void Free(System.IntPtr objPointer)
        {
            Marshal.FreeCoTaskMem(objPointer);
        }

        private static System.IntPtr Allocate(int size)
        {
            // Zero or negative sizes allocate nothing and yield IntPtr.Zero.
            if (size <= 0)
            {
                return System.IntPtr.Zero;
            }

            return Marshal.AllocCoTaskMem(size);
        }
    }
}
