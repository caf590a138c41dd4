/*
 * Wraps the boolean outcome of a native call together with the thread's last error code, which is
 * read at construction so that later calls cannot overwrite it. A success has error code 0.
 * Equality treats any two successes as equal and compares failures by their error codes. ToString
 * gives "Succeeded", or "Failed[0x…]" with eight hex digits.
 */
using System;
using System.Text;
using Torritix.Obviria.Interop;
using System.Globalization;

namespace Torritix.Obviria.FrameworkCore.Unmanaged
{
    [Serializable]
    public struct NativeResult
    {
        private readonly bool _Result;
        private uint? _ErrorCode;

        public bool IsSucceeded
        {
            get { return _Result; }
        }

        public bool IsFailed
        {
            get { return !_Result; }
        }

        public uint ErrorCode
        {
            get
            {
                // Captured at construction, right after the native call. Only a default instance
                // fetches it here on first access.
                _ErrorCode ??= _Result ? 0 : Kernel.GetLastError();

                return _ErrorCode.Value;
            }
        }

        public NativeResult(bool result)
        {
            _Result = result;
            // Must be constructed right after the native call, before any other call that may
            // change the last error.
            _ErrorCode = result ? 0 : Kernel.GetLastError();
        }

        public override int GetHashCode()
        {
            // All successes hash alike, matching Equals, which ignores the error code for them.
            return _Result ? _Result.GetHashCode() : ObjectEx.CombineHashCode(_Result, ErrorCode);
        }

        public override bool Equals(object? obj)
        {
            bool result = obj is NativeResult;

            if (result)
            {
                NativeResult right = (NativeResult)obj!;

                result = _Result.Equals(true) && right._Result.Equals(true) ? true : _Result.Equals(right._Result) && ErrorCode.Equals(right.ErrorCode);
            }

            return result;
        }

        public override string ToString()
        {
            StringBuilder strValue = new();

            if (_Result)
            {
                _ = strValue.Append("Succeeded");
            }
            else
            {
                _ = strValue.Append("Failed[");
                // Example: error code 5 prints as Failed[0x00000005].
                _ = strValue.AppendFormat(CultureInfo.CurrentCulture, "0x{0:x8}", ErrorCode);
                _ = strValue.Append(']');
            }

            return strValue.ToString();
        }

        public static bool operator ==(NativeResult left, NativeResult right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(NativeResult left, NativeResult right)
        {
            return !(left == right);
        }
    }
}
