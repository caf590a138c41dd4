/*
 * Compares two results by average microseconds per cycle. It stores the larger time divided by the
 * smaller, and whether Left is faster or slower.
 */
namespace Torritix.Obviria.FrameworkCore.Diagnostics
{
    using System;

    public sealed class PerformanceCompare
    {
        public PerformanceResult Left { get; }
        public PerformanceResult Right { get; }
        public Double Ratio { get; }
        public PerformanceRatioType RatioType { get; }
        public PerformanceCompare(PerformanceResult left, PerformanceResult right)
        {
            Left = left;
            Right = right;
            // Equal times take the else branch and give Slower with ratio 1. For example, Left 2
            // µs and Right 6 µs give Faster by 3.
            if (Left < Right)
            {
                Ratio = (Double)Right.SingleCycleUs / left.SingleCycleUs;
                RatioType = PerformanceRatioType.Faster;
            }
            else
            {
                Ratio = (Double)Left.SingleCycleUs / right.SingleCycleUs;
                RatioType = PerformanceRatioType.Slower;
            }
        }

        public override String ToString() => $"{Left} {EnumEx<PerformanceRatioType>.GetDescription(RatioType)} than {Right} in {Ratio:0.###} times";
    }
}
