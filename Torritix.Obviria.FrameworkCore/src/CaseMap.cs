/*
 * Maps each given value to its position in the constructor's list, so {a, b, c} gives a→0, b→1,
 * c→2 and any other value gives -1. A duplicate or null value makes Dictionary.Add throw in the
 * constructor.
 */
namespace Torritix.Obviria.FrameworkCore
{
    public sealed class CaseMap<T>
    {
        private readonly Dictionary<T, int> _CaseMap;

        public CaseMap(params T[] caseArray)
        {
            _CaseMap = new Dictionary<T, int>();

            var n = 0;
            foreach (var value in caseArray)
            {
                _CaseMap.Add(value, n++);
            }
        }

        public int this[T value]
        {
            get
            {
                if (_CaseMap.TryGetValue(value, out var n))
                {
                    return n;
                }

                return -1;
            }
        }
    }
}
