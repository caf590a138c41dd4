/*
 * Wraps a handle, optionally one entry of a system handle listing with its owning process id and
 * granted access, and queries the kernel object's basic, name and type information through
 * NtQueryObject on first use. Each property runs its query at most once and caches the outcome, a
 * null result included. The name and type queries try a fixed-size buffer first and retry once
 * with the size the kernel reports on STATUS_INFO_LENGTH_MISMATCH. Successful name and type
 * results point into unmanaged memory, which is kept in _resultBuffers for as long as the object
 * lives.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Torritix.Obviria.FrameworkCore.Unmanaged;
using Torritix.Obviria.Interop;
using Torritix.Obviria.Interop.Global;

namespace Torritix.Obviria.FrameworkCore.Diagnostics
{
    public class SystemHandle
    {
        /// <summary>
        /// A separate flag is needed because a null value can be a cached failure; without it a
        /// failed query would rerun on every read.
        /// </summary>
        private bool _isBasicInfoPopulated;
        private OBJECT_BASIC_INFORMATION? _basicInfo;

        private bool _isNameInfoPopulated;
        private OBJECT_NAME_INFORMATION? _nameInfo;

        private bool _isTypeInfoPopulated;
        private OBJECT_TYPE_INFORMATION? _typeInfo;

        private readonly ACCESS_MASK _access;

        /// <summary>
        /// The query buffers the cached name and type structures point into; they live as long as
        /// this handle.
        /// </summary>
        private readonly List<HGlobalBuffer> _resultBuffers = new List<HGlobalBuffer>();

        /// <summary>
        /// The first-try size is the structure plus a fixed 522 extra bytes for the string data
        /// after it; a larger result takes the retry path.
        /// </summary>
        private static int UnicodeStringSize => Marshal.SizeOf(typeof(UNICODE_STRING)) + 520 + 2;
        private static int ObjectTypeInfoSize => Marshal.SizeOf(typeof(OBJECT_TYPE_INFORMATION)) + 520 + 2;

        protected IntPtr Handle { get; }
        public uint ProcessId { get; }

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

        /// <summary>
        /// This constructor leaves ProcessId at zero and _access at its default value.
        /// </summary>
        protected SystemHandle(IntPtr handle)
        {
            Handle = handle;
        }

        /// <summary>
        /// The listing's numeric handle value is widened into an IntPtr.
        /// </summary>
        protected SystemHandle(SYSTEM_HANDLE handle)
        {
            Handle = new IntPtr(handle.Handle);
            ProcessId = handle.ProcessID;

            _access = handle.GrantedAccess;
        }

        /// <summary>
        /// Basic information has a fixed size, so a single query into a buffer sized to the
        /// structure is made.
        /// </summary>
        private OBJECT_BASIC_INFORMATION? QueryBasicInformation()
        {
            using (var queryBuffer = new HGlobalStructure<OBJECT_BASIC_INFORMATION>())
            {
                var dwQuerySize = 0U;
                Ntdll.NtQueryObject(Handle, OBJECT_INFORMATION_CLASS.ObjectBasicInformation, queryBuffer, (uint) queryBuffer.Size, ref dwQuerySize);

                return queryBuffer.AsStructure();
            }
        }

        private OBJECT_NAME_INFORMATION? QueryNameInformation()
        {
            // The name query is skipped, and null returned, for ACCESS_ERROR and four exact access
            // masks. Each test compares the whole mask for equality, not individual bits, so a
            // mask with one bit more or less than a listed set still goes on to the query.
            if (_access == ACCESS_MASK.ACCESS_ERROR ||
                _access == (
                    ACCESS_MASK.READ_CONTROL |
                    ACCESS_MASK.WRITE_OWNER |
                    ACCESS_MASK.SYNCHRONIZE |
                    ACCESS_MASK.DESKTOP_READOBJECTS |
                    ACCESS_MASK.DESKTOP_CREATEWINDOW |
                    ACCESS_MASK.DESKTOP_CREATEMENU |
                    ACCESS_MASK.DESKTOP_HOOKCONTROL |
                    ACCESS_MASK.DESKTOP_JOURNALRECORD |
                    ACCESS_MASK.DESKTOP_WRITEOBJECTS |
                    ACCESS_MASK.DESKTOP_SWITCHDESKTOP
                ) ||
                _access == (
                    ACCESS_MASK.READ_CONTROL |
                    ACCESS_MASK.SYNCHRONIZE |
                    ACCESS_MASK.DESKTOP_READOBJECTS |
                    ACCESS_MASK.DESKTOP_HOOKCONTROL |
                    ACCESS_MASK.DESKTOP_WRITEOBJECTS |
                    ACCESS_MASK.DESKTOP_SWITCHDESKTOP
                ) ||
                _access == (
                    ACCESS_MASK.READ_CONTROL |
                    ACCESS_MASK.WRITE_OWNER |
                    ACCESS_MASK.SYNCHRONIZE |
                    ACCESS_MASK.DESKTOP_READOBJECTS |
                    ACCESS_MASK.DESKTOP_HOOKCONTROL |
                    ACCESS_MASK.DESKTOP_WRITEOBJECTS
                ) ||
                _access == (
                    ACCESS_MASK.READ_CONTROL |
                    ACCESS_MASK.WRITE_OWNER |
                    ACCESS_MASK.SYNCHRONIZE |
                    ACCESS_MASK.DESKTOP_CREATEWINDOW |
                    ACCESS_MASK.DESKTOP_CREATEMENU |
                    ACCESS_MASK.DESKTOP_JOURNALRECORD |
                    ACCESS_MASK.DESKTOP_SWITCHDESKTOP
                )
            )
                return null;

            using (var queryBuffer = new HGlobalBuffer(UnicodeStringSize))
            {
                var dwQuerySize = 0U;
                var status = Ntdll.NtQueryObject(Handle, OBJECT_INFORMATION_CLASS.ObjectNameInformation, queryBuffer, (uint) queryBuffer.Size, ref dwQuerySize);
                // Only one retry is made, with the larger of the default size and the reported
                // size; any other failing status yields null.
                if (status == NTSTATUS.STATUS_INFO_LENGTH_MISMATCH)
                {
                    using (var queryBuffer2 = new HGlobalBuffer(Math.Max(UnicodeStringSize, (int) dwQuerySize)))
                    {
                        status = Ntdll.NtQueryObject(Handle, OBJECT_INFORMATION_CLASS.ObjectNameInformation, queryBuffer2, (uint) queryBuffer2.Size, ref dwQuerySize);

                        // queryBuffer2 is disposed when this block ends, but ObjectInfoResult has
                        // already moved its memory into a buffer the object keeps.
                        return status == NTSTATUS.STATUS_SUCCESS ? ObjectInfoResult<OBJECT_NAME_INFORMATION>(status, queryBuffer2) : (OBJECT_NAME_INFORMATION?) null;
                    }
                }

                return status == NTSTATUS.STATUS_SUCCESS ? ObjectInfoResult<OBJECT_NAME_INFORMATION>(status, queryBuffer) : (OBJECT_NAME_INFORMATION?) null;
            }
        }

        /// <summary>
        /// Same two-step query as the name lookup, but made regardless of the granted access.
        /// </summary>
        private OBJECT_TYPE_INFORMATION? QueryTypeInformation()
        {
            using (var queryBuffer = new HGlobalBuffer(ObjectTypeInfoSize))
            {
                var dwQuerySize = 0U;
                var status = Ntdll.NtQueryObject(Handle, OBJECT_INFORMATION_CLASS.ObjectTypeInformation, queryBuffer, (uint) queryBuffer.Size, ref dwQuerySize);
                if (status == NTSTATUS.STATUS_INFO_LENGTH_MISMATCH)
                {
                    using (var queryBuffer2 = new HGlobalBuffer(Math.Max(ObjectTypeInfoSize, (int) dwQuerySize)))
                    {
                        status = Ntdll.NtQueryObject(Handle, OBJECT_INFORMATION_CLASS.ObjectTypeInformation, queryBuffer2, (uint) queryBuffer2.Size, ref dwQuerySize);

                        return status == NTSTATUS.STATUS_SUCCESS ? ObjectInfoResult<OBJECT_TYPE_INFORMATION>(status, queryBuffer2) : (OBJECT_TYPE_INFORMATION?) null;
                    }
                }

                return status == NTSTATUS.STATUS_SUCCESS ? ObjectInfoResult<OBJECT_TYPE_INFORMATION>(status, queryBuffer) : (OBJECT_TYPE_INFORMATION?) null;
            }
        }

        /// <summary>
        /// Any status other than success gives default(T); the callers return null themselves in
        /// that case.
        /// </summary>
        private T ObjectInfoResult<T>(NTSTATUS status, HGlobalBuffer queryBuffer)
        {
            // A nullable caller would receive a null here, since default of a nullable structure
            // type is null.
            if (status != NTSTATUS.STATUS_SUCCESS)
            {
                return default(T);
            }

            // The structure's string fields point into the unmanaged buffer, so its memory is
            // moved into a buffer this handle keeps; the caller's Dispose then frees nothing.
            var result = Marshal.PtrToStructure<T>(queryBuffer);
            // Because each property's query runs at most once, this list holds at most two
            // buffers, one for the name and one for the type.
            _resultBuffers.Add(new HGlobalBuffer(queryBuffer));
            return result;
        }
    }
}
