/*
 * Compares two results by time per cycle. When Left is faster, Ratio is Right/Left and RatioType
 * is Faster; otherwise Ratio is Left/Right and RatioType is Slower, so for positive times Ratio is
 * never below 1.
 */
namespace Torritix.Obviria.FrameworkCore.Diagnostics
{
	public sealed class PerformanceCompare
	{
		public PerformanceResult Left { get; }
		public PerformanceResult Right { get; }
		public double Ratio { get; }
		public PerformanceRatioType RatioType { get; }

		public PerformanceCompare(PerformanceResult left, PerformanceResult right)
		{
			Left = left;
			Right = right;
			// Equal times take the Slower branch with a Ratio of 1.
			if (Left < Right)
			{
				Ratio = Right.SingleCycleUs / Left.SingleCycleUs;
				RatioType = PerformanceRatioType.Faster;
			}
			else
			{
				Ratio = Left.SingleCycleUs / Right.SingleCycleUs;
				RatioType = PerformanceRatioType.Slower;
			}
		}

		public override string ToString()
		{
			return $"{Left} {EnumEx<PerformanceRatioType>.GetDescription(RatioType)} than {Right} in {Ratio:0.###} times";
		}
	}
}
