using System;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Represents a searcher that efficient match one sequence to another.
    /// </summary>
    public sealed class KmpSearch<T>
    {
        private readonly T[] _Value;
        /// <summary>
        /// Entry i is the length of the longest proper prefix of the first i pattern items that is
        /// also their suffix. Entry 0 holds -1 as a stop marker. For "abab" the table is [-1, 0, 0,
        /// 1, 2].
        /// </summary>
        private readonly int[] _Borders;
        /// <summary>
        /// Count of pattern items matched so far. It carries over between IsMatch calls, so one
        /// instance follows one input stream.
        /// </summary>
        private int _Index;
        
        /// <summary>
        /// Initializes a new instanceof the <see cref="KmpSearch{T}"/> class.
        /// </summary>
        /// <param name="value">Sequence to search for.</param>
        public KmpSearch(T[] value)
        {
            var objBorders = new int[value.Length + 1];
            int i = 0, j = -1;
            objBorders[i] = j;
            while (i < value.Length)
            {
                // Static object.Equals is used, so two nulls match and value types are boxed.
                while (j >= 0 && !Equals(value[i], value[j]))
                    j = objBorders[j];
                objBorders[++i] = ++j;
            }

            _Value = value;
            _Borders = objBorders;
        }
        
        /// <summary>
        /// Gets a value indicating whether match was complete.
        /// </summary>
        /// <param name="item">Item to match.</param>
        /// <returns>
        /// True, if match was complete; otherwise false.
        /// </returns>
        public bool IsMatch(T item)
        {
            // A mismatch falls back along the border table instead of restarting, so earlier input
            // never has to be read again.
            while (_Index >= 0 && !Equals(item, _Value[_Index]))
                _Index = _Borders[_Index];
            _Index++;
            // True only for the item that completes the pattern.
            if (_Index == _Value.Length)
            {
                _Index = _Borders[_Index];
                return true;
            }
            return false;
        }
    }
    
    /// <summary>
    /// Represents a searcher that efficient match one string to another.
    /// </summary>
    public sealed class KmpStringSearch
    {
        private readonly string _Value;
        private readonly int[] _Borders;
        private int _Index;

        /// <summary>
        /// Initializes a new instanceof the <see cref="KmpStringSearch"/> class.
        /// </summary>
        /// <param name="value">String to search for.</param>
        public KmpStringSearch(string value)
        {
            var objBorders = new int[value.Length + 1];
            int i = 0, j = -1;
            objBorders[i] = j;
            while (i < value.Length)
            {
                // Builds the same table as KmpSearch, comparing chars by ordinal value.
                while (j >= 0 && value[i] != value[j])
                    j = objBorders[j];
                objBorders[++i] = ++j;
            }

            _Value = value;
            _Borders = objBorders;
        }

        /// <summary>
        /// Gets a value indicating whether match was complete.
        /// </summary>
        /// <param name="item">Item to match.</param>
        /// <returns>
        /// True, if match was complete; otherwise false.
        /// </returns>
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
