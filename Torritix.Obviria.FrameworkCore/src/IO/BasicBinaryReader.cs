/*
 * Adapts a BinaryReader to BasicReader. It hands the reader's base stream up for ReadUntil and
 * reads one character at a time, and it disposes the reader unless leaveOpen is set.
 */
using System.IO;

namespace Torritix.Obviria.FrameworkCore.IO
{
	public sealed class BasicBinaryReader : BasicReader
	{
		private readonly BinaryReader _Reader;
		private readonly bool _LeaveOpen;

		public BasicBinaryReader(BinaryReader reader, bool leaveOpen = false)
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
