/*
 * Holds a UTF-16 string in a block allocated from the global heap so that it can be passed to
 * native code as a pointer. Each constructor fixes Size in bytes, and the base class calls Free,
 * which here is FreeHGlobal, on dispose when the buffer is owned.
 */
using System;
using System.Runtime.InteropServices;

namespace Torritix.Obviria.FrameworkCore.Unmanaged
{
    public sealed class HGlobalString : UnmanagedBuffer
    {

        #region Constructors -----------------------------------------------------

        /// <summary>
        /// A size of zero or less gives a zero pointer while Size still records the requested
        /// value. The string-based constructors compute Size as two bytes per UTF-16 character plus
        /// two for the terminator, so "abc" gives 8.
        /// </summary>
        public HGlobalString(int iSize)
            : base(Allocate(iSize), iSize, true)
        {
        }

        //--------------------------------------------------------------------------------

        public HGlobalString(string strValue)
            : base(Allocate(strValue), strValue.Length * 2 + 2, true)
        {
        }

        //--------------------------------------------------------------------------------

        public HGlobalString(IntPtr pointer, bool freeBuffer)
            : base(pointer, Marshal.PtrToStringUni(pointer).Length * 2 + 2, freeBuffer)
        {
        }

        //--------------------------------------------------------------------------------

        public HGlobalString(UnmanagedBuffer unmanagedBuffer)
            : base(unmanagedBuffer)
        {
        }

        #endregion

        #region Public Methods ---------------------------------------------------

        public string AsString()
        {
            // Reads up to the first null character, so anything after an embedded null is not
            // returned.
            return Marshal.PtrToStringUni(Pointer);
        }

        #endregion

        #region Protected Methods ------------------------------------------------

        protected override void Free(IntPtr objPointer)
        {
            Marshal.FreeHGlobal(objPointer);
        }

        #endregion

        #region Private Methods  -------------------------------------------------

        private static IntPtr Allocate(string value)
        {
            return Marshal.StringToHGlobalUni(value);
        }

        private static IntPtr Allocate(int size)
        {
            if (size <= 0)
            {
                return IntPtr.Zero;
            }

            return Marshal.AllocHGlobal(size);
        }

        #endregion

    }
}
