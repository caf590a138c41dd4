/*
 * Abstract character reader. ReadUntil pulls characters through the subclass's Read until a KMP
 * matcher reports the search string, and can rewind the base stream to the start of the match.
 * Dispose follows the standard pattern with a finalizer, and subclasses release their readers in
 * Dispose(bool).
 */
using System;
using System.IO;
using System.Text;

namespace Torritix.Obviria.FrameworkCore.IO
{
	public abstract class BasicReader : IDisposable
	{
		private readonly Stream _BaseStream;

		public abstract int Read();

		protected BasicReader(Stream baseStream)
		{
			_BaseStream = baseStream;
		}

		~BasicReader()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			// Suppress finalization.
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}

		public string ReadUntil(string value, bool inclusive)
		{
			int positionIndex = 0;
			// A ring of the last value.Length stream positions, each taken before a character. At
			// a match, the next slot holds the position before the match's first character.
			long[] positionArray = new long[value.Length];

			void StorePosition()
			{
				positionArray[positionIndex] = _BaseStream.Position;
				positionIndex = ++positionIndex % value.Length;
			}

			KmpStringSearch kmpSearch = new(value);
			StringBuilder sb = new();
			StorePosition();

			for (int ncChar; (ncChar = Read()) >= 0;)
			{
				char cChar = (char)ncChar;
				sb.Append(cChar);

				if (kmpSearch.IsMatch(cChar))
				{
					int length = sb.Length;

					if (!inclusive)
					{
						_BaseStream.Position = positionArray[positionIndex];
						length -= value.Length;
					}
					// Inclusive returns all the text through the match, while exclusive drops the
					// matched characters. If the stream ends with no match, everything read is
					// returned.
					return sb.ToString(startIndex: 0, length);
				}
				StorePosition();
			}
			return sb.ToString();
		}
	}
}
