/*
 * Reads T elements from a contiguous native block of fixed-size slots. Count is the block size
 * divided by the item size, and Enumerate marshals each slot lazily in order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Torritix.Obviria.FrameworkCore.Unmanaged
{
    internal sealed class UnmanagedArray<T>
        where T : struct
    {

        #region Fields -----------------------------------------------------------

        private readonly IntPtr _Pointer;
        private readonly int _ItemSize;

        #endregion

        #region Properties -------------------------------------------------------

        public int Count { get; }

        #endregion

        #region Constructors -----------------------------------------------------

        public UnmanagedArray(IntPtr pointer, int arraySize, int itemSize)
        {
            _Pointer = pointer;
            _ItemSize = itemSize;

            // Integer division drops a trailing partial slot, so 30 bytes with 8-byte items gives
            // 3, and the last 6 bytes are never read.
            Count = arraySize / itemSize;
        }

        #endregion

        #region Iteration Logic --------------------------------------------------

        public IEnumerable<T> Enumerate()
        {
            IntPtr pointer = _Pointer;

            for (int i = 0; i < Count; i++)
            {
                // Each element is copied out, so changing the returned value does not touch the
                // block.
                yield return (T)Marshal.PtrToStructure(pointer, typeof(T))!;

                pointer += _ItemSize;
            }
        }

        #endregion

    }
}
