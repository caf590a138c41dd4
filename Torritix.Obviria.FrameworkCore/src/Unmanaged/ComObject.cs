/*
 * Wraps COM interop objects and unmanaged memory. ComObject holds a runtime callable wrapper, uses
 * its From factories to check that the interface types carry ComImportAttribute, and releases the
 * wrapper once on Dispose through Marshal.ReleaseComObject. QueryInterface asks the underlying
 * object for another interface and returns it in a new wrapper that must be disposed on its own.
 * CompositeStructure pairs an unmanaged header struct with a pointer to an item array, and the two
 * buffer classes allocate, copy and free memory with the CoTaskMem and HGlobal allocators.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Torritix.Obviria.FrameworkCore.Unmanaged
{
    public abstract class ComObject : IDisposable
    {
        #region Constants

        /// <summary>
        /// In both format strings {0} is the rejected or requested type name; in the second, {1} is
        /// the type being queried.
        /// </summary>
        protected const String EXPECTED_COM_ERROR = "Generic type '{0}' is supposed to be COM interop";

        protected const String UNABLE_QUERY_INTERFACE = "Requested type '{0}' cannot be retrieved via {1}";

        #endregion

        #region Methods

        private Boolean _Disposed;

        /// <summary>
        /// Supplies the wrapped instance for Dispose; each generic subclass returns its Use value.
        /// </summary>
        protected abstract Object GetInstance();

        public void Dispose()
        {
            if (this._Disposed)
            {
                return;
            }

            // The flag is set before the release, so an exception from ReleaseComObject still
            // leaves the object marked as disposed.
            this._Disposed = true;

            // A wrapper whose Set was never assigned holds null and releases nothing.
            var objInstance = this.GetInstance();

            if (objInstance != null)
            {
                // Later calls to Dispose do nothing. A shared wrapper also becomes
                // unusable for other holders.
                Marshal.ReleaseComObject(objInstance);
            }
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Creates a wrapper with Set left at its default, to be filled through the public Set
        /// field.
        /// </summary>
        public static ComObject<T> From<T>()
        {
            if (!typeof(T).GetTypeInfo().IsImport)
            {
                throw new ArgumentException(String.Format(ComObject.EXPECTED_COM_ERROR, typeof(T).Name));
            }

            return new ComObject<T>();
        }

        /// <summary>
        /// Both T and U must be COM imports; the wrapper stores a T and exposes it cast to U.
        /// </summary>
        public static ComObject<T, U> From<T, U>() where U : T
        {
            if (!typeof(T).GetTypeInfo().IsImport)
            {
                throw new ArgumentException(String.Format(ComObject.EXPECTED_COM_ERROR, typeof(T).Name));
            }

            if (!typeof(U).GetTypeInfo().IsImport)
            {
                throw new ArgumentException(String.Format(ComObject.EXPECTED_COM_ERROR, typeof(U).Name));
            }

            return new ComObject<T, U>();
        }

        public static ComObject<T> From<T>(T objSource)
        {
            if (!typeof(T).GetTypeInfo().IsImport)
            {
                throw new ArgumentException(String.Format(ComObject.EXPECTED_COM_ERROR, typeof(T).Name));
            }

            return new ComObject<T>(objSource);
        }

        #endregion
    }

    public sealed class ComObject<T> : ComObject
    {
        #region Fields

        /// <summary>
        /// Public field holding the wrapped instance; Use reads the same value.
        /// </summary>
        public T Set;

        #endregion

        #region Properties

        public T Use => this.Set;

        #endregion

        #region Constructors

        internal ComObject()
        {
        }

        internal ComObject(T objInstance)
        {
            this.Set = objInstance;
        }

        #endregion

        #region Methods

        public ComObject<U> QueryInterface<U>()
        {
            var objTypeInfo = typeof(U).GetTypeInfo();
            if (!objTypeInfo.IsImport)
            {
                throw new ArgumentException(String.Format(ComObject.EXPECTED_COM_ERROR, typeof(U).Name));
            }

            // Every returned pointer holds an added reference that is released here.
            var pIUnknown = Marshal.GetIUnknownForObject(this.Use);

            // TypeInfo.GUID supplies U's interface ID, taken from its GuidAttribute when one is
            // present.
            var guidIID = objTypeInfo.GUID;

            IntPtr pIUnknownInterface;

            // QueryInterface returns an HRESULT; 0 is S_OK and means pIUnknownInterface holds an
            // added reference to the requested interface.
            var iResult = Marshal.QueryInterface(pIUnknown, in guidIID, out pIUnknownInterface);
            // The source IUnknown is released right after the query, whether or not it succeeded,
            // balancing GetIUnknownForObject.
            Marshal.Release(pIUnknown);

            if (iResult == 0)
            {
                // The runtime callable wrapper keeps its own reference, so the raw pointer's
                // reference from QueryInterface is released next.
                var objNewInterface = (U)Marshal.GetObjectForIUnknown(pIUnknownInterface);
                Marshal.Release(pIUnknownInterface);

                return new ComObject<U>(objNewInterface);
            }

            // A non-zero HRESULT, such as E_NOINTERFACE when the object lacks U, becomes an
            // ArgumentException naming both types.
            throw new ArgumentException(String.Format(ComObject.UNABLE_QUERY_INTERFACE, typeof(U).Name, typeof(T).Name));
        }

        protected override Object GetInstance()
        {
            return this.Use;
        }

        #endregion
    }

    public sealed class ComObject<T, U> : ComObject where U : T
    {
        #region Fields

        public T Set;

        #endregion

        #region Properties

        /// <summary>
        /// The stored T is cast to U on each read, so a Set value that is not a U throws
        /// InvalidCastException.
        /// </summary>
        public U Use => (U)this.Set;

        #endregion

        #region Constructors

        internal ComObject()
        {
        }

        internal ComObject(T objInstance)
        {
            this.Set = objInstance;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Follows the same steps as ComObject&lt;T&gt;.QueryInterface, starting from the U view of
        /// the instance.
        /// </summary>
        public ComObject<V> QueryInterface<V>()
        {
            var objTypeInfo = typeof(V).GetTypeInfo();
            if (!objTypeInfo.IsImport)
            {
                throw new ArgumentException(String.Format(ComObject.EXPECTED_COM_ERROR, typeof(V).Name));
            }

            var pIUnknown = Marshal.GetIUnknownForObject(this.Use);

            var guidIID = objTypeInfo.GUID;

            IntPtr pIUnknownInterface;

            var iResult = Marshal.QueryInterface(pIUnknown, in guidIID, out pIUnknownInterface);
            Marshal.Release(pIUnknown);

            if (iResult == 0)
            {
                var objNewInterface = (V)Marshal.GetObjectForIUnknown(pIUnknownInterface);
                Marshal.Release(pIUnknownInterface);

                return new ComObject<V>(objNewInterface);
            }

            throw new ArgumentException(String.Format(ComObject.UNABLE_QUERY_INTERFACE, typeof(V).Name, typeof(U).Name));
        }

        /// <summary>
        /// Dispose releases through the U view, which is the same underlying object as Set.
        /// </summary>
        protected override Object GetInstance()
        {
            return this.Use;
        }

        #endregion
    }

    /// <summary>
    /// Pairs a copied main struct with a pointer to an unmanaged item array; nothing here frees
    /// that memory, so it must stay valid as long as items are read.
    /// </summary>
    public sealed class CompositeStructure<TMain, TItem>
        where TMain : unmanaged
        where TItem : unmanaged
    {
        readonly IntPtr _ArrayPointer;
        readonly Int32 _ArraySize;
        readonly Int32 _ItemSize;

        public TMain Main
        {
            get;
        }

        internal CompositeStructure(TMain main, IntPtr arrayPointer, Int32 arraySize, Int32 itemSize)
        {
            this.Main = main;
            this._ArrayPointer = arrayPointer;
            this._ArraySize = arraySize;
            this._ItemSize = itemSize;
        }

        public TItem[] GetItemArray()
        {
            // Each call reads the unmanaged memory again through a new UnmanagedArray and copies
            // it into a managed array sized by its Count.
            var varArray = new UnmanagedArray<TItem>(this._ArrayPointer, this._ArraySize, this._ItemSize);
            var objarrItems = new TItem[varArray.Count];

            var iIndex = 0;
            foreach (var varItem in varArray.Enumerate())
            {
                objarrItems[iIndex++] = varItem;
            }

            return objarrItems;
        }

        /// <summary>
        /// Returns the UnmanagedArray's own enumeration instead of a copied array.
        /// </summary>
        public System.Collections.Generic.IEnumerable<TItem> EnumerateItems()
        {
            var varArray = new UnmanagedArray<TItem>(this._ArrayPointer, this._ArraySize, this._ItemSize);
            return varArray.Enumerate();
        }
    }

    /// <summary>
    /// Buffer whose memory comes from AllocCoTaskMem and is released by the Free override with
    /// FreeCoTaskMem, the matching allocator.
    /// </summary>
    public sealed class CoTaskMemBuffer : UnmanagedBuffer
    {
        public CoTaskMemBuffer(Int32 iSize)
            : base(CoTaskMemBuffer.Allocate(iSize), iSize, true)
        {
        }

        public CoTaskMemBuffer(Byte[] btarrValue)
            : base(CoTaskMemBuffer.Allocate(btarrValue.Length), btarrValue.Length, true)
        {
            // An empty array gets a zero pointer from Allocate, so the copy is skipped.
            if (btarrValue.Length > 0)
            {
                Marshal.Copy(btarrValue, 0, this.Pointer, btarrValue.Length);
            }
        }

        /// <summary>
        /// Adopts an existing pointer and passes freeBuffer through as given.
        /// </summary>
        public CoTaskMemBuffer(IntPtr pointer, Int32 size, Boolean freeBuffer)
            : base(pointer, size, freeBuffer)
        {
        }

        public CoTaskMemBuffer(UnmanagedBuffer unmanagedBuffer)
            : base(unmanagedBuffer)
        {
        }

        protected override void Free(IntPtr objPointer)
        {
            Marshal.FreeCoTaskMem(objPointer);
        }

        static IntPtr Allocate(Int32 size)
        {
            // A size of zero or less yields IntPtr.Zero instead of an allocation.
            if (size <= 0)
            {
                return IntPtr.Zero;
            }

            return Marshal.AllocCoTaskMem(size);
        }
    }

    /// <summary>
    /// Same scheme as CoTaskMemBuffer but using AllocHGlobal and FreeHGlobal, with AsArray added.
    /// </summary>
    public sealed class HGlobalBuffer : UnmanagedBuffer
    {
        #region Constructors

        public HGlobalBuffer(Int32 iSize)
            : base(HGlobalBuffer.Allocate(iSize), iSize, true)
        {
        }

        public HGlobalBuffer(Byte[] btarrValue)
            : base(HGlobalBuffer.Allocate(btarrValue.Length), btarrValue.Length, true)
        {
            if (btarrValue.Length > 0)
            {
                Marshal.Copy(btarrValue, 0, this.Pointer, btarrValue.Length);
            }
        }

        public HGlobalBuffer(IntPtr pointer, Int32 size, Boolean freeBuffer)
            : base(pointer, size, freeBuffer)
        {
        }

        public HGlobalBuffer(UnmanagedBuffer unmanagedBuffer)
            : base(unmanagedBuffer)
        {
        }

        #endregion

        #region Methods

        public Byte[] AsArray()
        {
            // Copies Size bytes out into a new managed array.
            var btarrValue = new Byte[this.Size];

            Marshal.Copy(this.Pointer, btarrValue, 0, btarrValue.Length);
            return btarrValue;
        }

        protected override void Free(IntPtr objPointer)
        {
            Marshal.FreeHGlobal(objPointer);
        }

        #endregion

        #region Static Methods

        private static IntPtr Allocate(Int32 size)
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
