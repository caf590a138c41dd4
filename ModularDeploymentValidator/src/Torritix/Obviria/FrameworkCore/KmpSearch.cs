using System;
using System.Collections.Generic;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Streaming matcher fed one item at a time. Match state persists between calls, so each input
    /// stream needs its own instance.
    /// </summary>
    public sealed class KmpSearch<T>
    {
        readonly T[] _Value;
        readonly int[] _Borders;

        int _Index;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="value">Value to search</param>
        public KmpSearch(T[] value)
        {
            // borders[i] is the length of the longest proper prefix of the first i items that is
            // also their suffix, with -1 at index 0. For "abab" the table is -1, 0, 0, 1, 2.
            int[] borders = new int[value.Length + 1];
            int iPos = 0;
            int iCnd = -1;

            borders[iPos] = iCnd;

            while (iPos < value.Length)
            {
                while ((iCnd >= 0) && !EqualityComparer<T>.Default.Equals(value[iPos], value[iCnd]))
                    iCnd = borders[iCnd];

                borders[++iPos] = ++iCnd;
            }

            _Value = value;
            _Borders = borders;
        }

        /// <summary>
        /// Scan next item
        /// </summary>
        /// <param name="item">Item to scan</param>
        /// <returns>True if item completes the match.
        /// <br/>This method must be called value.Length * 2 - 1 times
        /// to cover all possible match cases.</returns>
        public bool IsMatch(T item)
        {
            // On a mismatch the index falls back through the border table. Reaching -1 means a
            // restart, and the increment below brings it to 0.
            while (_Index >= 0 && !EqualityComparer<T>.Default.Equals(item, _Value[_Index]))
                _Index = _Borders[_Index];

            _Index++;

            // True only when the item just scanned completes the whole value.
            if (_Index == _Value.Length)
            {
                _Index = _Borders[_Index];
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Same algorithm specialised for char, compared with != rather than through a comparer.
    /// </summary>
    public sealed class KmpStringSearch
    {
        readonly string _Value;
        readonly int[] _Borders;

        int _Index;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="value">Value to search</param>
        public KmpStringSearch(string value)
        {
            int[] borders = new int[value.Length + 1];
            int iPos = 0;
            int iCnd = -1;

            borders[iPos] = iCnd;

            while (iPos < value.Length)
            {
                while ((iCnd >= 0) && (value[iPos] != value[iCnd]))
                    iCnd = borders[iCnd];

                borders[++iPos] = ++iCnd;
            }

            _Value = value;
            _Borders = borders;
        }

        /// <summary>
        /// Scan next item
        /// </summary>
        /// <param name="item">Item to scan</param>
        /// <returns>True if item completes the match.
        /// <br/>This method must be called value.Length * 2 - 1 times
        /// to cover all possible match cases.</returns>
        public bool IsMatch(char item)
        {
            while (_Index >= 0 && item != _Value[_Index])
                _Index = _Borders[_Index];

            _Index++;

            if (_Index == _Value.Length)
            {
                _Index = _Borders[_Index];
                return true;
            }

            return false;
        }
    }
}
