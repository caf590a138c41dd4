using System.Linq;
using System.Collections.Generic;

namespace Torritix.Obviria.FrameworkCore.IO
{
	/// <summary>
	/// Replays console control characters into finished lines: backspace, carriage return and line
	/// feed.
	/// </summary>
	public sealed class ConsoleWriter
	{
		private readonly List<string> _LineList = new List<string>();
		private readonly List<char> _CharList = new List<char>(1024);
		private int _CharListIndex;
		private int _CharListCount;

		public void Write(char cValue)
		{
			switch (cValue)
			{
				case '\b': // Move the cursor left one if possible.
					if (_CharListIndex == 0)
					{
						// A backspace at column 0 cannot reach the line above, so it is rejected.
						throw new System.InvalidOperationException("Backspace to the upper line is not supported");
					}
					_CharListIndex--;
					break;
				case '\r': // Move the cursor to the beginning of the current line
					// The line keeps only the text before the cursor; later writes overwrite from
					// column 0.
					_CharListCount = _CharListIndex;
					_CharListIndex = 0;
					break;
				case '\n': // output a line break
					// The line runs to the further of _CharListCount and the cursor. The buffer and
					// cursor are then reset for the next line.
					_LineList.Add(new string(_CharList.ToArray(), 0, System.Math.Max(_CharListCount, _CharListIndex)));
					_CharList.Clear();
					_CharListIndex = 0;
					_CharListCount = 0;
					break;
				default: // printable character
					// Capacity grows in steps of 1024.
					if (_CharList.Count == _CharList.Capacity)
					{
						_CharList.Capacity += 1024;
					}

					if (_CharList.Count <= _CharListIndex)
					{
						_CharList.Add(cValue);
						_CharListIndex++;
					}
					else
					{
						_CharList[_CharListIndex++] = cValue;
					}
					break;
			}
		}

		public string[] ToArray() => _LineList.ToArray();

		public override string ToString() => string.Join("\r\n", _LineList);
	}
}
