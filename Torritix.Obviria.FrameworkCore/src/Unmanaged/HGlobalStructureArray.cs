/*
 * Stores an array of T contiguously in a global-heap block, with each element taking
 * Marshal.SizeOf(T) bytes, and reads it back. The array constructor allocates Length × item size
 * bytes and marshals the elements in order. AsArray and Enumerate read through UnmanagedArray,
 * which derives the element count from Size.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Torritix.Obviria.FrameworkCore.Unmanaged
{
    public sealed class HGlobalStructureArray<T> : UnmanagedBuffer
        where T : struct
    {

        #region Fields -----------------------------------------------------------

        private static readonly int _ItemSize = Marshal.SizeOf(typeof(T));

        #endregion

        #region Constructors -----------------------------------------------------

        public HGlobalStructureArray(T[] structureArray)
            : base(Allocate(structureArray.Length * _ItemSize), structureArray.Length * _ItemSize, true)
        {
            // Example: three 8-byte items are written at offsets 0, 8 and 16 of a 24-byte block;
            // an empty array gives a zero pointer and no writes.
            IntPtr pointer = Pointer;

            foreach (T sT in structureArray)
            {
                Marshal.StructureToPtr(sT, pointer, false);
                pointer += _ItemSize;
            }
        }

        /// <summary>
        /// count is given in elements, and Size becomes count × item size.
        /// </summary>
        public HGlobalStructureArray(IntPtr sPointer, int count, bool freeBuffer)
            : base(sPointer, count * _ItemSize, freeBuffer)
        {
        }

        public HGlobalStructureArray(UnmanagedBuffer unmanagedBuffer)
            : base(unmanagedBuffer)
        {
        }

        #endregion

        #region Public Methods ---------------------------------------------------

        public T[] AsArray()
        {
            // Each call creates a fresh reader and re-marshals every element, so the result
            // reflects the block's current contents.
            UnmanagedArray<T> sUnmanagedArray = new(Pointer, Size, _ItemSize);

            T[] array = new T[sUnmanagedArray.Count];

            int iI = 0;
            foreach (T value in sUnmanagedArray.Enumerate())
            {
                array[iI++] = value;
            }

            return array;
        }

        public IEnumerable<T> Enumerate()
        {
            UnmanagedArray<T> sUnmanagedArray = new(Pointer, Size, _ItemSize);

            // Enumeration is lazy, so the block must stay allocated until it finishes.
            return sUnmanagedArray.Enumerate();
        }

        #endregion

        #region UnmanagedMemory Methods ------------------------------------------

        protected override void Free(IntPtr objPointer)
        {
            Marshal.FreeHGlobal(objPointer);
        }

        #endregion

        #region Private Methods  -------------------------------------------------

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
