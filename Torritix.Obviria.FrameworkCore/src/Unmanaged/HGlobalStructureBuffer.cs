/*
 * Holds a header struct TMain followed by a run of TItem entries in one global-heap block, the
 * layout used by variable-length native structures. The header sits at offset 0 and the items
 * follow it directly. AsCompositeStructure reads the header and passes CompositeStructure the
 * pointer, length and item size of the item region. Allocate refuses sizes below the header size,
 * so every block it allocates can hold a TMain, and _ownsHeader decides whether Dispose runs
 * DestroyStructure on the header before the base class frees the block.
 */
using System;
using System.Runtime.InteropServices;

namespace Torritix.Obviria.FrameworkCore.Unmanaged
{
    public sealed class HGlobalStructureBuffer<TMain, TItem> : UnmanagedBuffer
        where TMain : unmanaged
        where TItem : unmanaged
    {

        #region Fields -----------------------------------------------------------

        private static readonly int _MainSize = Marshal.SizeOf(typeof(TMain));
        private static readonly int _ItemSize = Marshal.SizeOf(typeof(TItem));
        /// <summary>
        /// Set to true by the ref constructor, by the take-over constructor, and by the pointer
        /// constructor when freeBuffer is true; the parameterless and size-taking constructors
        /// leave it false.
        /// </summary>
        private readonly bool _ownsHeader;

        #endregion

        #region Constructors -----------------------------------------------------

        public HGlobalStructureBuffer()
            : base(Allocate(_MainSize), _MainSize, true)
        {
        }

        //--------------------------------------------------------------------------------

        public HGlobalStructureBuffer(ref TMain sValue)
            : base(Allocate(_MainSize), _MainSize, true)
        {
            Marshal.StructureToPtr(sValue, Pointer, false);
            _ownsHeader = true;
        }

        //--------------------------------------------------------------------------------

        public HGlobalStructureBuffer(int size, bool freeBuffer)
            : base(Allocate(size), size, freeBuffer)
        {
        }

        //--------------------------------------------------------------------------------

        public HGlobalStructureBuffer(IntPtr sPointer, int size, bool freeBuffer)
            : base(sPointer, size, freeBuffer)
        {
            _ownsHeader = freeBuffer;
        }

        //--------------------------------------------------------------------------------

        public HGlobalStructureBuffer(UnmanagedBuffer unmanagedBuffer)
            : base(unmanagedBuffer)
        {
            _ownsHeader = true;
        }

        #endregion

        #region UnmanagedBuffer Methods ------------------------------------------

        protected override void Dispose(bool disposing)
        {
            if (_ownsHeader && Pointer != IntPtr.Zero)
            {
                Marshal.DestroyStructure(Pointer, typeof(TMain));
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Public Methods ---------------------------------------------------

        public CompositeStructure<TMain, TItem> AsCompositeStructure()
        {
            // Example: with an 8-byte header, a 32-byte buffer and 4-byte items, the item region
            // starts 8 bytes in and is 24 bytes long.
            return new CompositeStructure<TMain, TItem>(AsStructure(), Pointer + _MainSize, Size - _MainSize, _ItemSize);
        }

        #endregion

        #region UnmanagedMemory Methods ------------------------------------------

        protected override void Free(IntPtr objPointer)
        {
            Marshal.FreeHGlobal(objPointer);
        }

        #endregion

        #region Private Methods  -------------------------------------------------

        private TMain AsStructure()
        {
            return (TMain)Marshal.PtrToStructure(Pointer, typeof(TMain))!;
        }

        private static IntPtr Allocate(int size)
        {
            if (size < _MainSize)
            {
                // This also applies to the size-taking constructor, so a size below the header
                // size throws instead of producing a zero pointer.
                throw new ArgumentException($"Buffer size cannot be less then the main structure size {_MainSize}");
            }

            return Marshal.AllocHGlobal(size);
        }

        #endregion

    }
}
