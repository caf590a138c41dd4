using System;

namespace Torritix.Obviria.FrameworkCore.Unmanaged
{
    /// <summary>
    /// Base for owned or borrowed unmanaged blocks. Derived classes supply Free for their
    /// allocator.
    /// </summary>
    public abstract class UnmanagedBuffer : IDisposable
    {

        #region Fields, Properties, and Indexers  --------------------------------

        private readonly bool _FreeBuffer;

        protected IntPtr Pointer { get; private set; }

        public int Size { get; private set; }

        #endregion

        #region Constructors and Destructors  ------------------------------------

        protected UnmanagedBuffer(IntPtr sPointer, int size, bool freeBuffer)
        {
            Pointer = sPointer;
            Size = size;
            _FreeBuffer = freeBuffer;
        }

        /// <summary>
        /// Takes over the source's pointer, size and ownership flag.
        /// </summary>
        protected UnmanagedBuffer(UnmanagedBuffer unmanagedBuffer)
        {
            Pointer = unmanagedBuffer.Pointer;
            Size = unmanagedBuffer.Size;
            _FreeBuffer = unmanagedBuffer._FreeBuffer;

            // the structures can have an InteropMarshaller irrelevant if the _FreeBuffer field
            // is false, of true, the buffer can be freed only in the most derived class, 
            // so here we explicitly re-set the field to Zero (a.k.a. IntPtr.Zero).
            // the Destructor will then not release the memory.
            unmanagedBuffer.Pointer = IntPtr.Zero;
            unmanagedBuffer.Size = 0;
        }

        ~UnmanagedBuffer()
        {
            Dispose(false);
        }

        #endregion

        #region IDisposable Implementation  --------------------------------------

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Protected Methods  -----------------------------------------------

        protected virtual void Dispose(bool disposing)
        {
            // Pointer is zeroed after release, so a repeated Dispose or the finalizer frees
            // nothing twice.
            if (Pointer != IntPtr.Zero)
            {
                // Borrowed blocks are detached but never freed.
                if (_FreeBuffer)
                {
                    Free(Pointer);
                }

                Pointer = IntPtr.Zero;
            }
        }

        protected abstract void Free(IntPtr objPointer);

        #endregion

        #region Public Methods ---------------------------------------------------

        /// <summary>
        /// Returns the raw pointer without ownership. It reads zero once the buffer is disposed.
        /// </summary>
        public static implicit operator IntPtr(UnmanagedBuffer objBuffer)
        {
            return objBuffer.Pointer;
        }

        #endregion

    }
}
