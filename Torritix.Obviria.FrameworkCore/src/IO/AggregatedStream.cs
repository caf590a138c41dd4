/*
 * Presents a list of streams as one read-only stream, read in the order they were added. Reads go
 * to the current part at _StreamIndex, and _Position tracks the offset across all parts. Seeking
 * works only when every part can seek. SetPosition uses the parts' lengths to find the part
 * holding the target, positions it and rewinds every later part. Parts flagged in Add are disposed
 * along with this stream.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

namespace Torritix.Obviria.FrameworkCore.IO
{
	public class AggregatedStream : Stream
	{
		/// <summary>
		/// Pairs a part with a flag saying whether this stream disposes it.
		/// </summary>
		private class ListItem
		{
			public Stream Stream
			{
				get; set;
			}

			public bool Dispose
			{
				get; set;
			}
		}

		private readonly List<ListItem> _StreamList;
		private int _StreamIndex;
		private long _Position;

		public AggregatedStream()
		{
			_StreamList = new List<ListItem>();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				foreach (ListItem item in _StreamList)
				{
					if (item.Dispose)
					{
						item.Stream.Dispose();
					}
				}
			}
		}

		public void Add(Stream objStream, bool bDispose = true) => _StreamList.Add(new ListItem { Stream = objStream, Dispose = bDispose });

		public override void Flush() => throw new NotSupportedException("Aggregated stream is read-only stream and there is nothing to flush");

		public override int Read(byte[] buffer, int offset, int count)
		{
			int total = 0;
			bool next;

			do
			{
				int cbRead = _StreamList[_StreamIndex].Stream.Read(buffer, offset, count);
				_Position += cbRead;

				// A short read reads this part again; only a zero-byte read is taken as the end of
				// this part. On the last part the short count is returned as is.
				if (cbRead < count && _StreamIndex < _StreamList.Count - 1)
				{
					total += cbRead;
					offset += cbRead;
					count -= cbRead;
					// Example with parts of 3 and 5 bytes and a request for 6: part 0 returns 3,
					// then on the retry returns 0, so the index moves to 1; part 1 then returns
					// the remaining 3 and the loop stops with 6.
					if (cbRead == 0)
					{
						_StreamIndex++;
					}
					next = true;
				}
				else
				{
					total += cbRead;
					offset += cbRead;
					next = false;
				}
			} while (next);
			return total;
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			if (CanSeek)
			{
				switch (origin)
				{
					case SeekOrigin.Begin:
						SetPosition(offset);
						break;
					case SeekOrigin.Current:
						SetPosition(_Position + offset);
						break;
					case SeekOrigin.End:
						SetPosition(Length + offset);
						break;
					default:
						throw new ArgumentOutOfRangeException(nameof(origin));
				}
				return _Position;
			}
			throw new NotSupportedException("Seek is not supported because at least one of the aggregated streams does not support seek");
		}

		/// <summary>
		/// Only the parts from the chosen index onward are repositioned; earlier parts keep
		/// whatever position they had.
		/// </summary>
		private void SetPosition(long lPosition)
		{
			if (lPosition < 0)
			{
				throw new IndexOutOfRangeException("Position is out of range");
			}

			int index = 0;
			long position = 0;

			foreach (ListItem item in _StreamList)
			{
				// A target that falls exactly on a part boundary stops before that part, and the
				// part is then set to position 0.
				if (position == lPosition)
				{
					break;
				}

				position += item.Stream.Length;

				if (position > lPosition)
				{
					break;
				}
				index++;
			}

			if (position >= lPosition)
			{
				if (index < _StreamList.Count)
				{
					// Parts of 3 and 5 with a target of 4: the sum reaches 8 at index 1, so that
					// part's position is 5 - (8 - 4) = 1.
					_StreamList[index].Stream.Position = position > lPosition ? _StreamList[index].Stream.Length - (position - lPosition) : 0;
				}
				else if (index > 0)
				{
					// A target equal to the total length runs past the last index; the last part
					// is then placed at its own end.
					index--;
					_StreamList[index].Stream.Position = _StreamList[index].Stream.Length;
				}
				// Later parts go back to 0, so reading continues from their start after the
				// current part is used up.
				for (int i = index + 1; i < _StreamList.Count; i++)
				{
					_StreamList[i].Stream.Position = 0;
				}
				_StreamIndex = index;
				_Position = lPosition;
			}
			else
			{
				throw new IndexOutOfRangeException("Position is out of range");
			}
		}

		public override void SetLength(long value) => throw new NotSupportedException("Length cannot be set. It is a sum of the aggregated streams' length");

		public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException("Aggregated stream is read-only stream");

		public override bool CanRead => true;

		/// <summary>
		/// All returns true for an empty list, so an empty aggregate reports that it can seek.
		/// </summary>
		public override bool CanSeek => _StreamList.All(item => item.Stream.CanSeek);

		public override bool CanWrite => false;

		/// <summary>
		/// The length is summed from every part on each access, so each part must support Length.
		/// </summary>
		public override long Length => _StreamList.Aggregate(0L, (length, item) => length + item.Stream.Length);

		public override long Position
		{
			get => _Position;
			set => SetPosition(value);
		}
	}
}
