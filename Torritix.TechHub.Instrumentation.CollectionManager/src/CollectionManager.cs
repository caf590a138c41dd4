using Torritix.TechHub.Sdk.Common.Utilities.Extensions;

namespace Torritix.TechHub.Instrumentation.CollectionManager;

public partial class CollectionManager
{
	/// <summary>
	/// Collection performance metrics.
	/// </summary>
	private class ExecutionMetrics
	{

		/// <summary>
		/// Minimum execution time.
		/// </summary>
		public int Min { get; private set; } = int.MaxValue;
		/// <summary>
		/// Maximum execution time.
		/// </summary>
		public int Max { get; private set; } = int.MinValue;
		/// <summary>
		/// Average execution time.
		/// </summary>
		public float Average => EvalCount > 0 ? (float)( _totalElapsedMs / EvalCount ) : 0.0f;
		/// <summary>
		/// Number of evaluations.
		/// </summary>
		public long EvalCount { get; private set; }
		/// <summary>
		/// Summing int samples in a double avoids int overflow. Average divides in double: samples
		/// 3 and 4 give 3.5.
		/// </summary>
		private double _totalElapsedMs = 0.0;

		/// <summary>
		/// Updates the metrics with the specified execution time.
		/// </summary>
		public void Register(int elapsedMs)
		{
			_totalElapsedMs += elapsedMs;
			// Min and Max start at opposite extremes and are checked independently, so the first
			// sample sets both. Before any sample they still hold int.MaxValue and int.MinValue.
			if (elapsedMs < Min)
			{
				Min = elapsedMs;
			}
			if (elapsedMs > Max)
			{
				Max = elapsedMs;
			}
			++EvalCount;
		}
	}

}
