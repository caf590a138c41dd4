using Torritix.Obviria.FrameworkCore.Unmanaged;
using Torritix.Obviria.Interop;
using Microsoft.Win32.SafeHandles;
using System;
using System.IO;
using System.Runtime.InteropServices;
using static Torritix.Obviria.Interop.Kernel;

namespace Torritix.Obviria.FrameworkCore.IO
{
  /// <summary>
  /// Provides members to create a reparase point
  /// </summary>
  public sealed class ReparsePoint
  {
    // ReSharper disable once InconsistentNaming
    private readonly FileSystemInfo _FileInfo;

    /// <summary>
    /// Instantiates a new instance of this class based on an existing filesystem object.
    /// </summary>
    /// <param name="fileSystemObject">The file or folder associated with the reparase point.</param>
    public ReparsePoint(FileSystemInfo fileSystemObject)
    {
      _FileInfo = fileSystemObject;
    }

    /// <summary>
    /// Determines whether the current reparse point is a symbolic link.
    /// </summary>
    public bool IsSymbolicLink
    {
      get
      {
        // Opening the file needs read access only; a tag of 0 means the reparse point could not
        // be read.
        uint reparseTag = GetReparsePointTag(_FileInfo);

        // Mount-point junctions are counted as symbolic links too.
        if ((reparseTag == Interop.Global.IO_REPARSE_TAG_MOUNT_POINT || reparseTag == Interop.Global.IO_REPARSE_TAG_SYMLINK))
        {
          return true;
        }

        return false;
      }
    }

    /// <summary>
    /// Creates a reparse point thatpoints to a specified target.
    /// </summary>
    /// <param name="target">The file or directory that the reparse point should point to.</param>
    /// <returns>True if the symbolic link was created; otherwise, false.</returns>
    public bool Create(FileSystemInfo target)
    {
      if (_FileInfo == null || target == null)
      {
        return false;
      }

      // A DirectoryInfo source creates a directory link; anything else creates a file link.
      SymbolicLink symbolicLinkType = (_FileInfo is DirectoryInfo) ? SymbolicLink.Directory : SymbolicLink.File;
      // The argument order is link target first and then link path, which follows this helper's
      // parameter order.
      return CreateSymbolicLink(target.FullName, _FileInfo.FullName, symbolicLinkType);
    }

    /// <summary>
    /// Deletes the current reparse point.
    /// </summary>
    /// <returns>True if the reparse point was successfully deleted; otherwise, false.</returns>
    public bool Delete()
    {
      uint objTag = GetReparsePointTag(_FileInfo);

      var objBuffer = new Interop.Global.REPARSE_DATA_BUFFER()
      {
        ReparseTag = objTag,
        ReparseDataLength = 0,
        PathBuffer = new byte[1024] // 1024 Bytes
      };

      using (var objAccessor = new HGlobalStructure<Interop.Global.REPARSE_DATA_BUFFER>(ref objBuffer))
      {
        using (var hHandle = GetSafeFileHandle(_FileInfo))
        {
          int outBytes;
          // An input length of 8 covers only the header: the tag, the data length and the reserved
          // field. Deleting a point needs nothing beyond that.
          return DeviceIoControl(hHandle.DangerousGetHandle(), Interop.Global.FSCTL_DELETE_REPARSE_POINT, objAccessor,
                                 8, IntPtr.Zero, 0, out outBytes, IntPtr.Zero);
        }
      }
    }

    private static uint GetReparsePointTag(FileSystemInfo fileSystemObject)
    {
      using (var hHandle = GetSafeFileHandle(fileSystemObject, EDesiredAccess.GenericRead))
      {
        Interop.Global.REPARSE_DATA_BUFFER objBuffer = new Interop.Global.REPARSE_DATA_BUFFER();
        using (HGlobalStructure<Interop.Global.REPARSE_DATA_BUFFER> objAccessor = new HGlobalStructure<Interop.Global.REPARSE_DATA_BUFFER>(ref objBuffer))
        {
          int outBytes;
          return DeviceIoControl(hHandle.DangerousGetHandle(), Interop.Global.FSCTL_GET_REPARSE_POINT,
                            IntPtr.Zero, 0,
                            objAccessor, objAccessor.Size, out outBytes, IntPtr.Zero) ? objAccessor.AsStructure().ReparseTag : 0;
        }
      }
    }

    private static SafeHandle GetSafeFileHandle(FileSystemInfo fileSystemObject, EDesiredAccess desiredAccess = EDesiredAccess.GenericWrite)
    {
      // BackupSemantics lets directories be opened, and OpenReparsePoint opens the link itself
      // rather than its target.
      return new SafeFileHandle(Interop.Kernel.CreateFile(fileSystemObject.FullName, // File name
                     desiredAccess, // Desired access
                     EShareMode.FileShareRead | EShareMode.FileShareWrite | EShareMode.FileShareDelete, // Share mode
                     IntPtr.Zero, // Security attributes
                     ECreationDisposition.OpenExisting, // Creation disposition
                     EFlagsAndAttributes.BackupSemantics | EFlagsAndAttributes.OpenReparsePoint, // Flags and attributes
                     IntPtr.Zero), // Template file handle
                   true);
    }
  }
}
