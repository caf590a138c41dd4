/*
 * SafeHandle for a kernel handle that is closed with CloseHandle on release; a value equal to
 * INVALID_HANDLE_VALUE counts as invalid and is not released.
 */
using System;
using Torritix.Obviria.Interop;
using System.Runtime.InteropServices;

namespace Torritix.Obviria.FrameworkCore.Unmanaged
{
    public sealed class SafeGeneralHandle : SafeHandle
    {
        public SafeGeneralHandle(IntPtr value)
            : base(value, true)
        {
        }

        protected override bool ReleaseHandle()
        {
            return Kernel.CloseHandle(handle);
        }

        public override bool IsInvalid
        {
            get { return handle == Global.INVALID_HANDLE_VALUE; }
        }
    }
}
