using System;
using System.Collections;
using System.Collections.Generic;

namespace Torritix.Obviria.FrameworkCore.IO
{
	/// <summary>
	/// Path of parts joined by TDelimiter. It keeps the string, the part array or both, and builds
	/// the missing one lazily on first use.
	/// </summary>
	public struct Path<TDelimiter> : IEnumerable<string> where TDelimiter : IPathDelimiter, new()
	{
		/// <summary>
		/// Preseve path delimiter
		/// </summary>
		private readonly IPathDelimiter _PathDelimiter;

		/// <summary>
		/// Source value
		/// </summary>
		private string _Value;

		/// <summary>
		/// Parts of the <see cref="_Value"/>
		/// </summary>
		private string[] _ValueArray;

		/// <summary>
		/// Preserve value reference in case <see cref="_ValueArray"/> is populated
		/// </summary>
		private string Value => this._Value ?? (this._Value = String.Join(this._PathDelimiter.Delimiter, this._ValueArray));

		/// <summary>
		/// Preserve value's array reference
		/// </summary>
		private string[] ValueArray => this._ValueArray ?? (this._ValueArray = this._Value.Split(new string[] { this._PathDelimiter.Delimiter }, StringSplitOptions.None));

		/// <summary>
		/// Number of the path parts
		/// </summary>
		public int PartCount => this.ValueArray.Length;

		/// <summary>
		/// Path is empty
		/// </summary>
		public bool IsEmpty => this.Value.Length == 0;

		/// <summary>
		/// Get part of the path
		/// e.g. [this[0]] <-> [this.ValueArray[0]]
		/// </summary>
		/// <param name="index">Index of the part in <see cref="ValueArray"/></param>
		/// <returns>separately provided parts</returns>
		public string this[int index] => this.ValueArray[index];

		/// <summary>
		/// Contructor initialized by single path string
		/// </summary>
		/// <param name="path">path as a single string</param>
		public Path(string path)
		{
			this._PathDelimiter = new TDelimiter();
			// A null path is taken as empty and normalized through the delimiter.
			this._Value = this._PathDelimiter.Normalize(path ?? String.Empty);
			this._ValueArray = null;
		}

		/// <summary>
		/// Contructor initialized by multiple parts of path
		/// </summary>
		/// <param name="pathArray">parts of path</param>
		public Path(params string[] pathArray)
		{
			this._PathDelimiter = new TDelimiter();
			// The parts are joined without normalizing, so delimiters inside a part split into
			// extra parts later.
			this._Value = String.Join(this._PathDelimiter.Delimiter, pathArray);
			this._ValueArray = null;
		}

		/// <summary>
		/// Subpath
		/// </summary>
		/// <param name="startIndex">first element index to start from</param>
		/// <param name="length">number of elements</param>
		/// <returns>new instance based on original with specified start index</returns>
		public Path<TDelimiter> Subpath(int startIndex, int length)
		{
			// A length of zero or less gives the empty path and skips the copy.
			if (length > 0)
			{
				string[] array = new string[length];
				Array.Copy(this.ValueArray, startIndex, array, 0, length);
				return new Path<TDelimiter>(array);
			}
			return new Path<TDelimiter>(String.Empty);
		}

		/// <summary>
		/// Subpath from the specified start index to the end
		/// </summary>
		/// <param name="startIndex">first element index to start from</param>
		/// <returns>new instance based on original with specified start index</returns>
		public Path<TDelimiter> Subpath(int startIndex)
		{
			// Example: parts a,b,c with startIndex 1 gives b,c.
			return this.Subpath(startIndex, this.PartCount - startIndex);
		}

		/// <summary>
		/// Removes trailing empty parts
		/// </summary>
		/// <returns>path without trailing empty parts</returns>
		public Path<TDelimiter> TrimEnd()
		{
			int startPartCount = this.PartCount;
			int length = startPartCount;

			// Example: "a/b//" splits into a,b,"","", so the length drops to 2 and the result is
			// "a/b".
			while (length > 0 && this.ValueArray[length - 1] == String.Empty)
			{
				length--;
			}
			return length < startPartCount ? this.Subpath(0, length) : this;
		}

		public override int GetHashCode()
		{
			return this.Value.GetHashCode();
		}

		/// <summary>
		/// Two paths are equal when their joined strings match exactly, case included.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is Path<TDelimiter>)
			{
				return ((Path<TDelimiter>)obj).Value.Equals(this.Value);
			}
			return false;
		}

		public override string ToString()
		{
			return this.Value;
		}

		public IEnumerator<string> GetEnumerator() => ((IEnumerable<string>)this.ValueArray).GetEnumerator();

		System.Collections.IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

		public static implicit operator string[](Path<TDelimiter> path)
		{
			return path.ValueArray;
		}

		public static implicit operator string(Path<TDelimiter> path)
		{
			return path.Value;
		}

		public static explicit operator Path<TDelimiter>(string path)
		{
			return new Path<TDelimiter>(path);
		}
	}
}
