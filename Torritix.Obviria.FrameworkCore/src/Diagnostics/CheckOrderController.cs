/*
 * For each type T, a locked counter that Check advances only when given its current value; Release
 * subtracts from it and ReleaseAll sets it to zero.
 */
namespace Torritix.Obviria.FrameworkCore.Diagnostics
{
	public static class CheckOrderController<T>
	{
		private static readonly object _Sync = new();

		private static int _Value = 0;

		public static void Check(int expected)
		{
			lock (_Sync)
			{
				if (expected == _Value)
				{
					_Value++;
				}
			}
		}

		public static void Release(int count)
		{
			lock (_Sync)
			{
				_Value -= count;
			}
		}

		public static void ReleaseAll()
		{
			lock (_Sync)
			{
				_Value = 0;
			}
		}
	}
}
