namespace Torritix.Obviria.FrameworkCore.IO
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Rebuilds console output as lines from single characters, honouring backspace and carriage
    /// return so progress text that overwrites itself keeps only its last state.
    /// </summary>
    public sealed class ConsoleWriter
    {
        private readonly List<String> _LineList = new List<String>();
        private readonly List<Char> _CharList = new List<Char>(1024);
        private Int32 _CharListIndex;
        private Int32 _CharListCount;

        public void Write(Char cValue)
        {
            switch (cValue)
            {
                case '\b': // backspace
                    // Only backspace within the current line is supported; at column zero it
                    // throws.
                    if (_CharListIndex == 0)
                        throw new InvalidOperationException("Backspace to the upper line is not supported");
                    _CharListIndex--;
                    break;

                case '\r': // '\r' does not change the position in linux
                    // After a carriage return the line length is frozen at the cursor, so later
                    // characters overwrite from column zero but text past the old cursor is
                    // dropped when the line is stored.
                    _CharListCount = _CharListIndex;
                    _CharListIndex = 0;
                    break;

                case '\n': // '\n' advance the line
                    // The line is stored up to the furthest of the cursor and the frozen count,
                    // then the index and the count are reset for the next line.
                    _LineList.Add(new String(_CharList.ToArray(), 0, Math.Max(_CharListCount, _CharListIndex)));
                    _CharListIndex = 0;
                    _CharListCount = 0;
                    break;

                default:
                    // Capacity grows in 1024-character steps.
                    if (_CharList.Count == _CharList.Capacity)
                        _CharList.Capacity += 1024;
                    // Writes past the filled part append; writes inside it overwrite in place.
                    if (_CharList.Count <= _CharListIndex)
                    {
                        _CharList.Add(cValue);
                        _CharListIndex++;
                    }
                    else
                        _CharList[_CharListIndex++] = cValue;
                    break;
            }
        }

        public String[] ToArray() => _LineList.ToArray();

        public override String ToString() => String.Join("\r\n", _LineList);
    }
}
