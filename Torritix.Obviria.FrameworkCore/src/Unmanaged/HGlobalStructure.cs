/*
 * Copies one struct of type T into a global-heap block sized by Marshal.SizeOf for passing to
 * native APIs. Constructors either allocate a block and marshal a value into it, wrap an existing
 * pointer, or take over another UnmanagedBuffer. The constructors that take an expression first
 * write the block size into the chosen int field of the value, using a setter compiled once and
 * cached per T. Dispose releases references held inside the marshaled struct with DestroyStructure
 * before the base class frees the block.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Torritix.Obviria.FrameworkCore.Unmanaged
{
    public sealed class HGlobalStructure<T> : UnmanagedBuffer
        where T : struct
    {

        #region Fields -----------------------------------------------------------

        /// <summary>
        /// The marshaled size, which can differ from the managed size; it is computed once per T.
        /// </summary>
        private static readonly int _Size = Marshal.SizeOf(typeof(T));
        private static readonly object _SetSizeSync = new();
        /// <summary>
        /// The setter is shared by all instances for the same T and is built from the first
        /// size-field expression seen, so later calls that name a different field still set the
        /// first one.
        /// </summary>
        private static SetSizeDelegate? _SetSize;
        private readonly bool _DestroyOnDispose = true;

        #endregion

        #region Constructors -----------------------------------------------------

        public HGlobalStructure(Expression<Func<T, int>> sizeMember, T sValue)
            : base(Allocate(_Size), _Size, true)
        {
            UpdateSize(sizeMember, ref sValue);
            // fDeleteOld is false because a freshly allocated block holds no earlier structure to
            // release.
            Marshal.StructureToPtr(sValue, Pointer, false);
        }

        public HGlobalStructure(Expression<Func<T, int>> sizeMember, ref T sValue)
            : base(Allocate(_Size), _Size, true)
        {
            UpdateSize(sizeMember, ref sValue);
            Marshal.StructureToPtr(sValue, Pointer, false);
        }

        /// <summary>
        /// The block is initialised with a default T.
        /// </summary>
        public HGlobalStructure()
            : base(Allocate(_Size), _Size, true)
        {
            Marshal.StructureToPtr(default(T), Pointer, false);
        }

        public HGlobalStructure(ref T sValue)
            : base(Allocate(_Size), _Size, true)
        {
            Marshal.StructureToPtr(sValue, Pointer, false);
        }

        /// <summary>
        /// With a borrowed pointer (freeBuffer false) the contents are not destroyed on dispose
        /// either; with an owned one they are.
        /// </summary>
        public HGlobalStructure(IntPtr sPointer, bool freeBuffer)
            : base(sPointer, _Size, freeBuffer)
        {
            _DestroyOnDispose = freeBuffer;
        }

        public HGlobalStructure(UnmanagedBuffer unmanagedBuffer)
            : base(unmanagedBuffer)
        {
        }

        #endregion

        #region UnmanagedBuffer Methods ------------------------------------------

        protected override void Dispose(bool disposing)
        {
            if (Pointer != IntPtr.Zero && _DestroyOnDispose)
            {
                Marshal.DestroyStructure(Pointer, typeof(T));
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Public Methods ---------------------------------------------------

        public void Update(ref T sValue)
        {
            // Passing true whenever a block exists releases references held by the old contents
            // before they are overwritten.
            Marshal.StructureToPtr(sValue, Pointer, Pointer != IntPtr.Zero);
        }

        public T AsStructure()
        {
            return (T)Marshal.PtrToStructure(Pointer, typeof(T))!;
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

        //--------------------------------------------------------------------------------

        private static void UpdateSize(Expression<Func<T, int>> sizeMember, ref T sValue)
        {
            if (_SetSize == null)
            {
                lock (_SetSizeSync)
                {
                    if (_SetSize == null)
                    {
                        // The expression must be a plain field access on its parameter; a property
                        // access or any other body makes these casts throw.
                        FieldInfo objFieldInfo = (FieldInfo)((MemberExpression)sizeMember.Body).Member;

                        ParameterExpression objStructureParamExpression = Expression.Parameter(typeof(T).MakeByRefType(), "Structure");
                        ParameterExpression objSizeParamExpression = Expression.Parameter(typeof(int), "Size");

                        // Builds (ref T Structure, int Size) => Structure.field = Size; the by-ref
                        // parameter makes the write land in the caller's value rather than in a
                        // copy.
                        BinaryExpression objBinaryExpression = Expression.Assign(Expression.Field(objStructureParamExpression, objFieldInfo), objSizeParamExpression);

                        Expression<SetSizeDelegate> objLambdaExpression = Expression.Lambda<SetSizeDelegate>(objBinaryExpression, objStructureParamExpression, objSizeParamExpression);

                        _SetSize = objLambdaExpression.Compile();
                    }
                }
            }

            // Example: for a struct whose marshaled size is 40, the chosen field is set to 40
            // before the value is marshaled.
            _SetSize(ref sValue, _Size);
        }

        #endregion

        #region Nested Class: Delegates ------------------------------------------

        private delegate void SetSizeDelegate(ref T sValue, int iSize);

        #endregion

    }
}
