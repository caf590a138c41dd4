/*
 * Wraps COM interop objects so they can be released with using. Dispose runs once, gets the
 * wrapped object through GetInstance and calls Marshal.ReleaseComObject on it. The From factories
 * check that the generic types are marked as COM imports before creating a wrapper. ComObject<T>
 * and ComObject<T, U> store the object in Set and expose it through Use, and QueryInterface asks
 * the object for another interface and returns it in a new wrapper.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Torritix.Obviria.FrameworkCore.Unmanaged
{
    public abstract class ComObject : IDisposable
    {
        protected const string EXPECTED_COM_ERROR = "Generic type '{0}' is supposed to be COM interop";
        protected const string UNABLE_QUERY_INTERFACE = "Requested type '{0}' cannot be retrieved via {1}";

        /// <summary>
        /// Prevents a second ReleaseComObject when Dispose is called again.
        /// </summary>
        private bool _Disposed;

        protected abstract object GetInstance();

        public void Dispose()
        {
            if (_Disposed)
            {
                return;
            }

            _Disposed = true;

            var objInstance = GetInstance();
            // A wrapper whose Set was never assigned releases nothing.
            if (objInstance != null)
            {
                Marshal.ReleaseComObject(objInstance);
            }
        }

        /// <summary>
        /// Returns an empty wrapper, and the caller assigns Set before use.
        /// </summary>
        public static ComObject<T> From<T>()
        {
            if (!typeof(T).GetTypeInfo().IsImport)
            {
                throw new ArgumentException(string.Format(EXPECTED_COM_ERROR, typeof(T).Name));
            }

            return new ComObject<T>();
        }

        /// <summary>
        /// Both types must be COM imports; the object is stored as T and read back as U.
        /// </summary>
        public static ComObject<T, U> From<T, U>()
            where U: T
        {
            if (!typeof(T).GetTypeInfo().IsImport)
            {
                throw new ArgumentException(string.Format(EXPECTED_COM_ERROR, typeof(T).Name));
            }

            if (!typeof(U).GetTypeInfo().IsImport)
            {
                throw new ArgumentException(string.Format(EXPECTED_COM_ERROR, typeof(U).Name));
            }

            return new ComObject<T, U>();
        }

        public static ComObject<T> From<T>(T objSource)
        {
            if (!typeof(T).GetTypeInfo().IsImport)
            {
                throw new ArgumentException(string.Format(EXPECTED_COM_ERROR, typeof(T).Name));
            }

            return new ComObject<T>(objSource);
        }
    }

    public sealed class ComObject<T>
        : ComObject
    {
        /// <summary>
        /// A public field, so the From overloads that return an empty wrapper can have the object
        /// assigned afterward.
        /// </summary>
        public T Set;

        public T Use
        {
            get
            {
                return Set;
            }
        }

        internal ComObject()
        {
        }

        internal ComObject(T objInstance)
        {
            Set = objInstance;
        }

        /// <summary>
        /// Returns a new wrapper the caller must dispose separately; the IUnknown pointer from
        /// GetIUnknownForObject and the pointer from QueryInterface are released here.
        /// </summary>
        public ComObject<U> QueryInterface<U>()
        {
            var typeInfo = typeof(U).GetTypeInfo();
            if (!typeInfo.IsImport)
            {
                throw new ArgumentException(string.Format(EXPECTED_COM_ERROR, typeof(U).Name));
            }

            // GetIUnknownForObject adds a reference to the returned pointer, which is why it is
            // released right after the query.
            IntPtr pUnknown = Marshal.GetIUnknownForObject(Use);
            Guid objRefIID = typeInfo.GUID;
            IntPtr pObject;

            int hResult = Marshal.QueryInterface(pUnknown, ref objRefIID, out pObject);
            Marshal.Release(pUnknown);

            // QueryInterface returns 0 (S_OK) on success; any other code ends in the
            // ArgumentException below.
            if (hResult == 0)
            {
                try
                {
                    // The runtime wrapper keeps its own reference, so releasing pObject in finally
                    // balances the reference QueryInterface added.
                    return new ComObject<U>((U)Marshal.GetObjectForIUnknown(pObject));
                }
                finally
                {
                    Marshal.Release(pObject);
                }
            }

            throw new ArgumentException(string.Format(UNABLE_QUERY_INTERFACE, typeof(U).Name, typeof(T).Name));
        }

        protected override object GetInstance()
        {
            return Use;
        }
    }
    public sealed class ComObject<T, U>
        : ComObject
        where U : T
    {
        public T Set;

        public U Use
        {
            get
            {
                // The cast to U runs on every read of Use, including the one inside Dispose.
                return (U)Set;
            }
        }

        internal ComObject()
        {
        }

        internal ComObject(T objInstance)
        {
            Set = objInstance;
        }

        /// <summary>
        /// Follows the same steps as ComObject&lt;T&gt;.QueryInterface, but the query starts from
        /// the object viewed as U, and the returned wrapper must be disposed on its own.
        /// </summary>
        public ComObject<V> QueryInterface<V>()
        {
            var typeInfo = typeof(V).GetTypeInfo();
            if (!typeInfo.IsImport)
            {
                throw new ArgumentException(string.Format(EXPECTED_COM_ERROR, typeof(V).Name));
            }

            IntPtr pUnknown = Marshal.GetIUnknownForObject(Use);
            Guid objRefIID = typeInfo.GUID;
            IntPtr pObject;

            int hResult = Marshal.QueryInterface(pUnknown, ref objRefIID, out pObject);
            Marshal.Release(pUnknown);

            if (hResult == 0)
            {
                try
                {
                    return new ComObject<V>((V)Marshal.GetObjectForIUnknown(pObject));
                }
                finally
                {
                    Marshal.Release(pObject);
                }
            }

            throw new ArgumentException(string.Format(UNABLE_QUERY_INTERFACE, typeof(V).Name, typeof(U).Name));
        }

        protected override object GetInstance()
        {
            return Use;
        }
    }
}
