/*
 * Wraps an OS handle value and reads basic, name and type information about its object through
 * NtQueryObject. Each kind is queried on first access and then cached, with a flag per kind so
 * that even a null result is kept and not queried again. The name and type queries start with a
 * fixed-size unmanaged buffer and retry once with the size the call reports when that buffer is
 * too small. Successful results are marshaled to structures, and their buffers are kept in
 * _resultBuffers for this object's lifetime.
 */
using Torritix.Obviria.FrameworkCore.Unmanaged;
using Torritix.Obviria.Interop;
using static Torritix.Obviria.Interop.Global;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Torritix.Obviria.FrameworkCore.Diagnostics
{
    public class SystemHandle
    {
        /// <summary>
        /// Buffer size for the name query: the structure itself plus fixed extra bytes for the text
        /// it refers to.
        /// </summary>
        private static int UnicodeStringSize { get { return Marshal.SizeOf(typeof(UNICODE_STRING)) + 520 + 2; } }

        private static int ObjectTypeInfoSize { get { return Marshal.SizeOf(typeof(OBJECT_TYPE_INFORMATION)) + 520 + 2; } }

        protected IntPtr Handle { get; }

        public UInt32 ProcessId { get; }

        /// <summary>
        /// This flag is kept separate from the nullable cache because null is a valid cached result
        /// for a query that failed.
        /// </summary>
        private bool _isBasicInfoPopulated;
        private OBJECT_BASIC_INFORMATION? _basicInfo;
        protected OBJECT_BASIC_INFORMATION? BasicInfo 
        { 
            get
            {
                if (_isBasicInfoPopulated)
                {
                    return _basicInfo;
                }

                _basicInfo = QueryBasicInformation();
                _isBasicInfoPopulated = true;
                return _basicInfo;
            }
        }

        private bool _isNameInfoPopulated;
        private OBJECT_NAME_INFORMATION? _nameInfo;
        protected OBJECT_NAME_INFORMATION? NameInfo
        {
            get
            {
                if (_isNameInfoPopulated)
                {
                    return _nameInfo;
                }

                _nameInfo = QueryNameInformation();
                _isNameInfoPopulated = true;
                return _nameInfo;
            }
        }

        private bool _isTypeInfoPopulated;
        private OBJECT_TYPE_INFORMATION? _typeInfo;
        protected OBJECT_TYPE_INFORMATION? TypeInfo
        {
            get
            {
                if (_isTypeInfoPopulated)
                {
                    return _typeInfo;
                }

                _typeInfo = QueryTypeInformation();
                _isTypeInfoPopulated = true;
                return _typeInfo;
            }
        }

        private readonly ACCESS_MASK _access;

        /// <summary>
        /// The query buffers the cached name and type structures point into; they live as long as
        /// this handle.
        /// </summary>
        private readonly List<HGlobalBuffer> _resultBuffers = new List<HGlobalBuffer>();

        /// <summary>
        /// When built from a bare handle, ProcessId stays 0 and _access keeps its default value, so
        /// the access check in QueryNameInformation sees that default.
        /// </summary>
        protected SystemHandle(IntPtr handle)
        {
            this.Handle = handle;
        }

        /// <summary>
        /// Copies the handle value, the owning process id and the granted access from a system
        /// handle table entry.
        /// </summary>
        protected SystemHandle(SYSTEM_HANDLE handle)
        {
            this.Handle = new IntPtr(handle.Handle);
            ProcessId = handle.ProcessID;
            _access = handle.GrantedAccess;
        }

        /// <summary>
        /// Reads the fixed-size basic information into a structure-sized buffer that is freed when
        /// the using block ends.
        /// </summary>
        private OBJECT_BASIC_INFORMATION? QueryBasicInformation()
        {
            NTSTATUS status;

            using (var result = new HGlobalStructure<OBJECT_BASIC_INFORMATION>())
            {
                UInt32 length = 0;

                status = Ntdll.NtQueryObject(Handle, OBJECT_INFORMATION_CLASS.BasicInformation, result, (UInt32)result.Size, ref length);
                return result.AsStructure();
            }
         }

        private OBJECT_NAME_INFORMATION? QueryNameInformation()
        {
            // For a handle whose granted access equals one of these listed masks, the name is not
            // queried and null is cached.
            if (_access == (ACCESS_MASK)1180063 ||
                _access == (ACCESS_MASK)1704351 ||
                _access == (ACCESS_MASK)1180041 ||
                _access == (ACCESS_MASK)1704073 ||
                _access == (ACCESS_MASK)1704214)
            {
                return null;
            }

            var queryBuffer = new HGlobalBuffer(UnicodeStringSize);
            try
            {
                UInt32 length = 0;
                NTSTATUS status = Ntdll.NtQueryObject(Handle, OBJECT_INFORMATION_CLASS.NameInformation, queryBuffer, (UInt32)queryBuffer.Size, ref length);

                // A buffer that is too small makes the call report INFO_LENGTH_MISMATCH with the
                // needed size in length. The retry buffer is never smaller than the default size,
                // so a reported length below it still gets the default.
                if (status == NTSTATUS.INFO_LENGTH_MISMATCH)
                {
                    using (var bigQueryBuffer = new HGlobalBuffer(Math.Max(UnicodeStringSize, (Int32)length)))
                    {
                        status = Ntdll.NtQueryObject(Handle, OBJECT_INFORMATION_CLASS.NameInformation, bigQueryBuffer, (UInt32)bigQueryBuffer.Size, ref length);
                        return ObjectInfoResult<OBJECT_NAME_INFORMATION?>(status, bigQueryBuffer);
                    }
                }
                else
                {
                    return ObjectInfoResult<OBJECT_NAME_INFORMATION?>(status, queryBuffer);
                }
            }
            finally
            {
                // Frees the first buffer on every path, including after the retry.
                queryBuffer?.Dispose();
            }
        }

        private OBJECT_TYPE_INFORMATION? QueryTypeInformation()
        {

            using (var queryBuffer = new HGlobalBuffer(ObjectTypeInfoSize))
            {
                UInt32 length = 0;
                NTSTATUS status = Ntdll.NtQueryObject(Handle, OBJECT_INFORMATION_CLASS.TypeInformation, queryBuffer, (UInt32)queryBuffer.Size, ref length);

                if (status == NTSTATUS.INFO_LENGTH_MISMATCH)
                {
                    using (var bigQueryBuffer = new HGlobalBuffer(Math.Max(ObjectTypeInfoSize, (Int32)length)))
                    {
                        status = Ntdll.NtQueryObject(Handle, OBJECT_INFORMATION_CLASS.TypeInformation, bigQueryBuffer, (UInt32)bigQueryBuffer.Size, ref length);
                        return ObjectInfoResult<OBJECT_TYPE_INFORMATION?>(status, bigQueryBuffer);
                    }
                }
                else
                {

                    return ObjectInfoResult<OBJECT_TYPE_INFORMATION?>(status, queryBuffer);
                }
            }
        }

        /// <summary>
        /// Any status other than SUCCESS yields default(T), which is null for the nullable structs
        /// used here. On success the buffer is marshaled as T's underlying struct, for example
        /// OBJECT_TYPE_INFORMATION for OBJECT_TYPE_INFORMATION?, because PtrToStructure needs a
        /// non-nullable struct type.
        /// </summary>
        private T ObjectInfoResult<T>(NTSTATUS status, HGlobalBuffer queryBuffer)
        {
            if (status != NTSTATUS.SUCCESS)
            {
                return default(T);
            }

            // The structure's string fields point into the unmanaged buffer, so its memory is
            // moved into a buffer this handle keeps; the caller's Dispose then frees nothing.
            var result = (T)Marshal.PtrToStructure(queryBuffer, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
            _resultBuffers.Add(new HGlobalBuffer(queryBuffer));
            return result;
        }

    }
}
