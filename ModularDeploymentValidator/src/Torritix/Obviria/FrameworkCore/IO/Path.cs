/*
 * A delimited path value. It holds either the joined string or the part array and builds the other
 * lazily on first use. A string is normalized by the delimiter type, while parts are joined as
 * given. Equality, hashing and string conversion use the joined string.
 */
namespace Torritix.Obviria.FrameworkCore.IO
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    public struct Path<TDelimiter> : IEnumerable<String> where TDelimiter : IPathDelimiter, new()
    {
        private readonly IPathDelimiter _PathDelimiter;
        private String _Value;
        private String[] _ValueArray;
        /// <summary>
        /// In a struct, the cached string lives only in the copy that computed it. For example,
        /// parts a and b with "/" join to "a/b".
        /// </summary>
        private String Value => _Value ?? (_Value = String.Join(_PathDelimiter.Delimiter, _ValueArray));
        /// <summary>
        /// Splitting keeps empty parts, so "a//b" has three parts and an empty string has one;
        /// IsEmpty therefore checks the string.
        /// </summary>
        private String[] ValueArray => _ValueArray ?? (_ValueArray = _Value.Split(new String[] { _PathDelimiter.Delimiter }, StringSplitOptions.None));
        public Int32 PartCount => ValueArray.Length;
        public Boolean IsEmpty => Value.Length == 0;
        public String this[Int32 index] => ValueArray[index];

        /// <summary>
        /// With ForwardSlash, "\a\b" becomes "/a/b" and then "a/b". A null path is treated as an
        /// empty string.
        /// </summary>
        public Path (String path)
        {
            _PathDelimiter = new TDelimiter();
            _Value = _PathDelimiter.Normalize(path ?? String.Empty);
            _ValueArray = null;
        }

        /// <summary>
        /// Parts are not normalized and are split again later. For example, parts "a/b" and "c"
        /// give "a/b/c", which has three parts.
        /// </summary>
        public Path(params String[] pathArray)
        {
            _PathDelimiter = new TDelimiter();
            _Value = String.Join(_PathDelimiter.Delimiter, pathArray);
            _ValueArray = null;
        }

        /// <summary>
        /// Copies length parts from startIndex. For example, "a/b/c" with (1, 2) gives "b/c". A
        /// zero or negative length gives the empty path, and a span past the end throws from
        /// Array.Copy.
        /// </summary>
        public Path<TDelimiter> Subpath (Int32 startIndex, Int32 length)
        {
            if (length > 0)
            {
                var subpathArray = new String[length];
                Array.Copy(ValueArray, startIndex, subpathArray, 0, length);
                return new Path<TDelimiter>(subpathArray);
            }
            else
                return new Path<TDelimiter>(String.Empty);
        }

        public Path<TDelimiter> Subpath (Int32 startIndex) => Subpath(startIndex, PartCount - startIndex);

        /// <summary>
        /// Drops trailing empty parts. For example, "a/b//" splits into a, b, "", "" and becomes
        /// "a/b"; when nothing is dropped, the same value is returned.
        /// </summary>
        public Path<TDelimiter> TrimEnd()
        {
            var limit = PartCount;
            for(var index = limit; index > 0  && ValueArray[index - 1] == String.Empty; index--)
                limit -= 1;
            if (limit < PartCount)
                return Subpath(0, limit);
            else
                return this;
        }

        public override Int32 GetHashCode() => Value.GetHashCode();
        public override Boolean Equals(Object obj)
        {
            // Matches only a Path of the same delimiter type whose joined string is ordinally
            // equal.
            if (obj is Path<TDelimiter>)
                return ((Path<TDelimiter>)obj).Value.Equals(Value);
            else
                return false;
        }
        public override String ToString() => Value;

        public IEnumerator<String> GetEnumerator()
        {
            return ((IEnumerable<String>)ValueArray).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public static implicit operator String[](Path<TDelimiter> path) => path.ValueArray;
        public static implicit operator String(Path<TDelimiter> path) => path.Value;
        public static explicit operator Path<TDelimiter>(String path) => new Path<TDelimiter>(path);
    }
}
