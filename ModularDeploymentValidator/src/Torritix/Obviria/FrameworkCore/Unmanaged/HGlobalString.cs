/*
 * Holds a UTF-16 string, including its terminating null character, in memory from AllocHGlobal and
 * frees it with FreeHGlobal. Sizes are in bytes: two per character plus two for the terminator.
 */
using System;
using System.Runtime.InteropServices;

namespace Torritix.Obviria.FrameworkCore.Unmanaged
{
    public sealed class HGlobalString : UnmanagedBuffer
    {
        public HGlobalString(int iSize)
            : base(Allocate(iSize), iSize, true)
        {
        }

        /// <summary>
        /// Example: "abc" takes 3 * 2 + 2 = 8 bytes, matching what StringToHGlobalUni writes.
        /// </summary>
        public HGlobalString(string strValue)
            : base(
                  Allocate(strValue),
                  (strValue.Length * 2) + 2,
                  true)
        {
        }

        /// <summary>
        /// The size is measured by reading the existing string up to its first null character.
        /// </summary>
        public HGlobalString(System.IntPtr pointer, bool freeBuffer)
            : base(
                  pointer,
                  (Marshal.PtrToStringUni(pointer).Length * 2) + 2,
                  freeBuffer)
        {
        }

        public HGlobalString(UnmanagedBuffer unmanagedBuffer)
            : base(unmanagedBuffer)
        {
        }

        public string AsString()
        {
            // Reads up to the first null character and does not consult Size.
            return Marshal.PtrToStringUni(Pointer);
        }

        protected override void Free(System.IntPtr objPointer)
        {
            Marshal.FreeHGlobal(objPointer);
        }

        private static System.IntPtr Allocate(string value)
        {
            System.IntPtr hGlobal = Marshal.StringToHGlobalUni(value);
            return hGlobal;
        }

        private static System.IntPtr Allocate(int size)
        {
            if (size <= 0)
            {
                return System.IntPtr.Zero;
            }

            return Marshal.AllocHGlobal(size);
        }
    }
}
