/*
 * Wraps a system handle as a file handle. It resolves the DOS path through
 * GetFinalPathNameByHandle and counts how many enumerated file handles share its value.
 */
namespace Torritix.Obviria.FrameworkCore.Diagnostics
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using static Interop.Global;

    public class FileHandle : SystemHandle
    {
        private const Boolean IS_DEBUG = false;

        /// <summary>
        /// The path is looked up again on every read; the result is null when no path resolves.
        /// </summary>
        public FileInfo FileInfo
        {
            get
            {
                var filePathName = GetFilePathByHandle();
                if (!String.IsNullOrWhiteSpace(filePathName))
                    return new FileInfo(filePathName);
                else
                    return null;
           }
        }

        public FileHandle(IntPtr handle) :
            base(handle) { }
        public FileHandle(SYSTEM_HANDLE handle) :
            base(handle) { }

        public Int32 FindHandleCount()
        {
            return SystemResources.EnumerateFileHandles().Count(handle => handle.Handle == Handle);
        }

        private String GetFilePathByHandle()
        {
	        var filePathSb = new System.Text.StringBuilder(260);
	        // The first call passes a zero buffer length. A positive return is taken as the needed
	        // size, and the path is then read into a buffer of that size.
	        UInt32 ret = Interop.Kernel.GetFinalPathNameByHandle(Handle, filePathSb, 0, FinalPathFlags.VOLUME_NAME_DOS);
	        UInt32 errCode;
             if (ret > 0)
	        {
                errCode = Interop.Kernel.GetLastError();
                Trace.WriteLineIf(IS_DEBUG, String.Format("Error code: {0}", errCode));
		        filePathSb = new System.Text.StringBuilder((Int32)ret);
		        Interop.Kernel.GetFinalPathNameByHandle(Handle, filePathSb, ret, FinalPathFlags.VOLUME_NAME_DOS);
	        }

	        // When the first call returns zero, the buffer stays empty and null is returned.
	        var filePathName = filePathSb.ToString();
	        if (!String.IsNullOrWhiteSpace(filePathName))
                return filePathName;
            else
                return null;
        }
    }
}
