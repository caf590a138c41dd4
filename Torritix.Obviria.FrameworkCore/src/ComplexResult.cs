/*
 * Holds either a success enum value or a failure enum value, boxed in a single object field, and
 * the runtime type of that object tells which case it is. IsSucceeded and IsFailed test that type
 * and return the value through an out parameter.
 */
namespace Torritix.Obviria.FrameworkCore
{
    [Serializable]
    public struct ComplexResult<TSuccessEnum, TFailEnum>
        where TSuccessEnum : Enum
        where TFailEnum : Enum
    {
        private readonly Object _Result;

        public ComplexResult(TSuccessEnum success)
        {
            _Result = success;
        }

        public ComplexResult(TFailEnum fail)
        {
            _Result = fail;
        }

        public override int GetHashCode()
        {
            // Mixing in the hash of the type makes equal numeric values from the two enums hash
            // differently.
            return _Result.GetHashCode() ^ (_Result.GetType().GetHashCode());    
        }

        public override bool Equals(Object? obj)
        {
            if (obj is ComplexResult<TSuccessEnum, TFailEnum> cResult)
            {
                // Comparing runtime types first keeps a success and a failure with the same
                // numeric value unequal. Two default instances both have null results and compare
                // equal.
                if (_Result?.GetType() == cResult._Result?.GetType())
                {
                    return Equals(_Result, cResult._Result);
                }
            }

            return false;
        }

        public bool IsSucceeded(out TSuccessEnum success)
        {
            if (_Result is TSuccessEnum tuccess)
            {
                success = tuccess;
                return true;
            }
            
            success = default;
            return false;
        }

        public bool IsFailed(out TFailEnum fail)
        {
            if (_Result is TFailEnum tail)
            {
                fail = tail;
                return true;
            }
            
            fail = default;
            return false;
        }

        public static bool operator ==(ComplexResult<TSuccessEnum, TFailEnum> left, ComplexResult<TSuccessEnum, TFailEnum> right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(ComplexResult<TSuccessEnum, TFailEnum> left, ComplexResult<TSuccessEnum, TFailEnum> right)
        {
            return !left.Equals(right);
        }
    }
}
