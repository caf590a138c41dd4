/*
 * Wraps a system handle as a file handle and resolves the path behind it with a two-call
 * Kernel.GetFinalPathNameByHandle pattern. FileInfo recomputes the path on every access and gives
 * null when no path comes back. FindHandleCount scans every handle returned by
 * SystemResources.EnumerateFileHandles and counts those whose handle value equals this one.
 */
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Collections.Generic;
using Torritix.Obviria.Interop;

namespace Torritix.Obviria.FrameworkCore.Diagnostics
{
	public class FileHandle : SystemHandle
	{
		private const bool IS_DEBUG = false;
		public FileInfo FileInfo
		{
			get
			{
				string path = GetFilePathByHandle();
				return !string.IsNullOrWhiteSpace(path) ? new FileInfo(path) : null;
			}
		}

		public FileHandle(System.IntPtr handle)
			: base(handle)
		{
		}

		public FileHandle(Global.SYSTEM_HANDLE handle)
			: base(handle)
		{
		}

		public int FindHandleCount()
		{
			IEnumerable<FileHandle> list = SystemResources.EnumerateFileHandles();
			int counter = 0;
			foreach (FileHandle x in list)
			{
				if (x.Handle == this.Handle)
				{
					counter++;
				}
			}
			return counter;
		}

		private string GetFilePathByHandle()
		{
			var sb = new StringBuilder(260);

			// The first call passes a zero-length buffer to learn the needed size; a positive size
			// triggers a second call with a buffer of exactly that size.
			uint size = Kernel.GetFinalPathNameByHandle(Handle, sb, 0, Global.FinalPathFlags.NONE);
			if (size > 0)
			{
				uint hResult = Kernel.GetLastError();
				Trace.WriteLineIf(IS_DEBUG, $"Error code: {hResult}");
				sb = new StringBuilder((int)size);
				Kernel.GetFinalPathNameByHandle(Handle, sb, size, Global.FinalPathFlags.NONE);
			}
			string path = sb.ToString();
			// An empty or whitespace result becomes null, which FileInfo turns into a null
			// FileInfo.
			return (!string.IsNullOrWhiteSpace(path)) ? path : null;
		}
	}
}
