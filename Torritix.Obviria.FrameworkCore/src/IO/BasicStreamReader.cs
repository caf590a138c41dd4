/*
 * Adapts a StreamReader to BasicReader. It hands the reader's base stream up for ReadUntil and
 * reads one character at a time, and it disposes the reader unless leaveOpen is set.
 */
using System.IO;

namespace Torritix.Obviria.FrameworkCore.IO
{
	public sealed class BasicStreamReader : BasicReader
	{
		private readonly StreamReader _Reader;
		private readonly bool _LeaveOpen;

		public BasicStreamReader(StreamReader reader, bool leaveOpen = false) 
			: base(reader.BaseStream)
		{
			_Reader = reader;
			_LeaveOpen = leaveOpen;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing)
			{
				if (!_LeaveOpen)
				{
					_Reader.Dispose();
				}
			}
		}

		public override int Read() => _Reader.Read();
	}
}
