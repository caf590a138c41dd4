/*
 * Keeps one lock-guarded step counter for each type argument T: Check advances it only when the
 * expected step matches, Release moves it back by a count, and ReleaseAll resets it to zero.
 */
namespace Torritix.Obviria.FrameworkCore.Diagnostics
{
    using System;

    public static class CheckOrderController<T>
    {
        private static readonly Object _Sync = new Object();
        private static Int32 _Value = 0;

        public static void Check(Int32 expected)
        {
            lock (_Sync)
                if (expected == _Value)
                    _Value++;
        }

        public static void Release(Int32 count)
        {
            lock (_Sync)
                _Value -= count;
        }

        public static void ReleaseAll()
        {
            lock (_Sync)
                _Value = 0;
        }
    }
}
