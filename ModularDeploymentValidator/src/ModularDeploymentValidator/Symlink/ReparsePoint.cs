/*
 * Inspects and removes NTFS reparse points for a single path through Win32 CreateFile and
 * DeviceIoControl. GetReparseTag opens the path for reading without following the link and
 * requests its reparse data with FSCTL_GET_REPARSE_POINT. IsSymlink compares the returned tag with
 * the symlink and mount-point tags. Delete reopens the path for writing and sends
 * FSCTL_DELETE_REPARSE_POINT naming the current tag. Every call opens and closes its own handles,
 * so nothing is held between calls.
 */
using Torritix.Obviria.FrameworkCore.Unmanaged;
using Microsoft.Win32.SafeHandles;
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

namespace ModularDeploymentValidator.Symlink
{
    public sealed class ReparsePoint
    {
        /// <summary>
        /// Size of the inline PathBuffer array; with the 16 bytes of header fields before it,
        /// REPARSE_DATA_BUFFER marshals to 1040 bytes, which is the output size GetReparseTag
        /// offers.
        /// </summary>
        private const uint BUFFER_SIZE = 1024;
        private const uint IO_REPARSE_TAG_MOUNT_POINT = 0xA0000003;
        private const uint IO_REPARSE_TAG_SYMLINK = 0xA000000C;
        /// <summary>
        /// Standard Windows control codes for deleting and reading a reparse point.
        /// </summary>
        private const int FSCTL_DELETE_REPARSE_POINT = 0x900AC;
        private const int FSCTL_GET_REPARSE_POINT = 0x900A8;

        private readonly string _Path;

        /// <summary>
        /// Only the full path is kept; each later operation reopens the path by name.
        /// </summary>
        internal ReparsePoint(DirectoryInfo directoryInfo)
        {
            _Path = directoryInfo.FullName;
        }

        internal ReparsePoint(FileInfo fileInfo)
        {
            _Path = fileInfo.FullName;
        }

        /// <summary>
        /// Returns a raw handle, which callers wrap in an owning SafeFileHandle so that it is
        /// closed on dispose.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr CreateFile(
            string lpFileName,
            EDesiredAccess dwDesiredAccess,
            EShareMode dwShareMode,
            IntPtr lpSecurityAttributes,
            ECreationDisposition dwCreationDisposition,
            EFlagsAndAttributes dwFlagsAndAttributes,
            IntPtr hTemplateFile);

        /// <summary>
        /// Issues the FSCTL requests; the result is true on success.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool DeviceIoControl(
            IntPtr hDevice,
            uint dwIoControlCode,
            IntPtr InBuffer,
            int nInBufferSize,
            IntPtr OutBuffer,
            int nOutBufferSize,
            out int pBytesReturned,
            IntPtr lpOverlapped);

        /// <summary>
        /// Win32 generic access rights; only GenericRead and GenericWrite are used.
        /// </summary>
        [Flags]
        private enum EDesiredAccess : uint
        {
            GenericRead = 0x80000000,
            GenericWrite = 0x40000000,
            GenericExecute = 0x20000000,
            GenericAll = 0x10000000,
        }

        /// <summary>
        /// Only BackupSemantics and OpenReparsePoint are used: BackupSemantics allows a directory
        /// to be opened as a handle, and OpenReparsePoint opens the link itself rather than its
        /// target.
        /// </summary>
        [Flags]
        private enum EFlagsAndAttributes : uint
        {
            Readonly = 0x00000001,
            Hidden = 0x00000002,
            System = 0x00000004,
            Directory = 0x00000010,
            Archive = 0x00000020,
            Device = 0x00000040,
            Normal = 0x00000080,
            Temporary = 0x00000100,
            SparseFile = 0x00000200,
            ReparsePoint = 0x00000400,
            Compressed = 0x00000800,
            Offline = 0x00001000,
            NotContentIndexed = 0x00002000,
            Encrypted = 0x00004000,
            Write_Through = 0x80000000,
            Overlapped = 0x40000000,
            NoBuffering = 0x20000000,
            RandomAccess = 0x10000000,
            SequentialScan = 0x08000000,
            DeleteOnClose = 0x04000000,
            BackupSemantics = 0x02000000,
            PosixSemantics = 0x01000000,
            OpenReparsePoint = 0x00200000,
            OpenNoRecall = 0x00100000,
            FirstPipeInstance = 0x00080000,
        }

        [Flags]
        private enum EShareMode : uint
        {
            FileShareNone = 0x00,
            FileShareRead = 0x01,
            FileShareWrite = 0x02,
            FileShareDelete = 0x04,
        }

        /// <summary>
        /// Only OpenExisting is used, so a missing path fails to open instead of being created.
        /// </summary>
        private enum ECreationDisposition : uint
        {
            New = 1,
            CreateAlways = 2,
            OpenExisting = 3,
            OpenAlways = 4,
            TruncateExisting = 5,
        }

        /// <summary>
        /// Mount points such as directory junctions count as links too. A tag of 0, from a path
        /// that is not a reparse point or from a failed open or request, gives false.
        /// </summary>
        public bool IsSymlink()
        {
            var tag = GetReparseTag();
            return tag == IO_REPARSE_TAG_SYMLINK || tag == IO_REPARSE_TAG_MOUNT_POINT;
        }

        /// <summary>
        /// Opens the path for writing with all sharing modes, so the separate read handle that
        /// GetReparseTag opens during the call can coexist with it.
        /// </summary>
        public void Delete()
        {
            using (var reparsePointHandle = new SafeFileHandle(
                CreateFile(
                    _Path,
                    EDesiredAccess.GenericWrite,
                    EShareMode.FileShareRead | EShareMode.FileShareWrite | EShareMode.FileShareDelete,
                    IntPtr.Zero,
                    ECreationDisposition.OpenExisting,
                    EFlagsAndAttributes.BackupSemantics | EFlagsAndAttributes.OpenReparsePoint,
                    IntPtr.Zero), true))
            {
                // The delete request carries the path's current tag with a data length of zero and
                // no path data.
                var reparseDataBuffer = new REPARSE_DATA_BUFFER
                {
                    ReparseTag = GetReparseTag(),
                    ReparseDataLength = 0,
                    PathBuffer = new byte[BUFFER_SIZE],
                };

                var status = false;
                using (var buffer = new HGlobalStructure<REPARSE_DATA_BUFFER>(ref reparseDataBuffer))
                {
                    // Only the first 8 bytes are sent: ReparseTag, ReparseDataLength and Reserved.
                    status = DeviceIoControl(
                    reparsePointHandle.DangerousGetHandle(),
                    FSCTL_DELETE_REPARSE_POINT,
                    buffer,
                    8,
                    IntPtr.Zero,
                    0,
                    out var bytesWritten,
                    IntPtr.Zero);
                }

                // A failed request counts as an error only if the path still reports a link tag;
                // when the tag is gone, for example because the path was never a reparse point,
                // Delete returns without throwing.
                if (!status && IsSymlink())
                {
                    throw new Win32Exception();
                }
            }
        }

        #region Structures

        /// <summary>
        /// Sequential layout of 4 + 6 × 2 header bytes followed by BUFFER_SIZE inline bytes;
        /// GetReparseTag reads only ReparseTag back, and Delete fills only the first two fields.
        /// </summary>
        private struct REPARSE_DATA_BUFFER
        {
            // Reparse point tag. Must be a Microsoft reparse point tag.
            public uint ReparseTag;
            // Size, in bytes, of the reparse data in the DataBuffer member.
            public ushort ReparseDataLength;
            // Reserved; do not use.
            public ushort Reserved;
            // Offset, in bytes, of the substitute name string in the PathBuffer array.
            public ushort SubstituteNameOffset;
            // Length, in bytes, of the substitute name string. If this string is null-terminated,
            // SubstituteNameLength does not include space for the null character.
            public ushort SubstituteNameLength;
            // Offset, in bytes, of the print name string in the PathBuffer array.
            public ushort PrintNameOffset;
            // Length, in bytes, of the print name string. If this string is null-terminated,
            // PrintNameLength does not include space for the null character.
            public ushort PrintNameLength;
            // A buffer containing the unicode-encoded path string. The path string contains
            // the substitute name string and print name string.
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)BUFFER_SIZE)]
            public byte[] PathBuffer;
        };

        #endregion

        #region Helper Methods

        /// <summary>
        /// Returns the reparse tag of the path, or 0 when the request fails.
        /// </summary>
        private UInt32 GetReparseTag()
        {
            uint reparseTag = 0;
            using (var reparsePointHandle = new SafeFileHandle(
                CreateFile(
                    _Path,
                    EDesiredAccess.GenericRead,
                    EShareMode.FileShareRead | EShareMode.FileShareWrite | EShareMode.FileShareDelete,
                    IntPtr.Zero,
                    ECreationDisposition.OpenExisting,
                    EFlagsAndAttributes.BackupSemantics | EFlagsAndAttributes.OpenReparsePoint,
                    IntPtr.Zero), true))
            {
                var reparseDataBuffer = default(REPARSE_DATA_BUFFER);

                using (var buffer = new HGlobalStructure<REPARSE_DATA_BUFFER>(ref reparseDataBuffer))
                {
                    // The output buffer is the whole marshaled structure, so the reply's tag lands
                    // in its first field.
                    var status = DeviceIoControl(
                        reparsePointHandle.DangerousGetHandle(),
                        FSCTL_GET_REPARSE_POINT,
                        IntPtr.Zero,
                        0,
                        buffer,
                        Marshal.SizeOf(typeof(REPARSE_DATA_BUFFER)),
                        out var bytesWritten,
                        IntPtr.Zero);

                    // On failure reparseTag keeps its initial 0.
                    if (status)
                    {
                        reparseTag = buffer.AsStructure().ReparseTag;
                    }
                }
            }

            return reparseTag;
        }
        #endregion

    }
}
