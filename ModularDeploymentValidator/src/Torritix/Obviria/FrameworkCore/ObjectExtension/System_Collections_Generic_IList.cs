using System;
using System.Collections.Generic;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
	public static class System_Collections_Generic_IList
	{
        // https://stackoverflow.com/questions/273313/randomize-a-listt
		
		public static IList<T> Shuffle<T>(this IList<T> objList)
		{
			// Builds a new time-seeded generator on each call, so calls made very close together
			// can produce the same order.
			Random rngRandom = new Random();
			// Shuffles a copy, so the caller's list is never reordered.
			List<T> lstResult = new List<T>(objList);

			///
            // Shuffle - use Fisher-Yates
            ///
			{
				for (int iIndex = lstResult.Count - 1; iIndex > 0; --iIndex)
				{
					// Picks from 0..iIndex inclusive, which lets an item stay in place and keeps
					// every order equally likely.
					int iSwap = rngRandom.Next(iIndex + 1);
					T objSwap = lstResult[iSwap];
					lstResult[iSwap] = lstResult[iIndex];
					lstResult[iIndex] = objSwap;
				}
			}

			return lstResult;
		}
		
		///
		// Code start - https://stackoverflow.com/questions/3650787/fastest-way-to-swap-two-elements-in-a-liststring-in-c-sharp
		///
		public static void Swap<T>(this IList<T> objList, int iIndex1, int iIndex2)
		{
			T objTemp = objList[iIndex1];
			objList[iIndex1] = objList[iIndex2];
			objList[iIndex2] = objTemp;
		}
		///
		// Code end - https://stackoverflow.com/questions/3650787/fastest-way-to-swap-two-elements-in-a-liststring-in-c-sharp
		///
		
        ///
        // Code start - https://stackoverflow.com/questions/5879026/split-list-into-sublists-with-linq
        ///
        ///
        // Consistent sum for each group, but it needs to know value count in advance
        ///
        public static IEnumerable<IList<T>> BresenhamGroup<T>(this IList<T> objValue, int iGroupCount)
        {
            // A group count of zero or less yields no groups at all.
            if (iGroupCount > 0)
            {
                int iValueCount = objValue.Count;
                int iPartialSumForEachValue = 0;
                int iPartialSumTarget = iGroupCount;

                List<T> lstValue = new List<T>();

                for (int iValueIndex = 0; iValueIndex < iValueCount; iValueIndex++)
                {
                    lstValue.Add(objValue[iValueIndex]);

                    // Each value adds groupCount to the running sum, and a group closes once
                    // twice the sum plus groupCount reaches twice the value count, while values
                    // remain. With 10 values and 3 groups, the
                    // groups have 3, 4 and 3 values.
                    iPartialSumForEachValue += iPartialSumTarget;

                    if (iValueIndex < iValueCount - 1 && iPartialSumForEachValue * 2 + iGroupCount >= iValueCount * 2)
                    {
                        yield return lstValue;

                        // Carries the leftover past the threshold forward instead of resetting it,
                        // so group sizes stay balanced.
                        iPartialSumForEachValue -= iValueCount;
                        lstValue = new List<T>();
                    }
                }

                 // Always yields the last group, even when it is empty, such as for an empty
                 // input.
                 yield return lstValue;
            }
        }
        ///
        // Code end - https://stackoverflow.com/questions/5879026/split-list-into-sublists-with-linq
        ///

        ///
        // Code start - https://stackoverflow.com/questions/419019/split-listt-into-sublists-with-linq
        ///
        ///
        // Consistent difference between the groups count, but need to know the value count
        ///
        public static IEnumerable<IList<T>> SimilarGroup<T>(this IList<T> objValue, int iGroupCount)
        {
            if (iGroupCount > 0)
            {
                int iValueCount = objValue.Count;

                // With 10 values and 3 groups the base size is 3 with remainder 1, so the groups
                // have 4, 3 and 3 values. The earliest groups each take one extra value.
                int iGroupValueCount = iValueCount / iGroupCount;
                int iGroupRemainderValueCount = iValueCount % iGroupCount;

                List<T> lstValue = new List<T>();

                for (int iValueIndex = 0; iValueIndex < iValueCount; iValueIndex++)
                {
                    // When there are fewer values than groups, the base size is 0. This check is
                    // then true at once, and an empty first group is yielded.
                    if (lstValue.Count == iGroupValueCount)
                    {
                        if (iGroupRemainderValueCount > 0)
                        {
                            lstValue.Add(objValue[iValueIndex]);
                            yield return lstValue;

                            iGroupRemainderValueCount--;

                            lstValue = new List<T>();
                            continue;
                        }
                        else
                        {
                            yield return lstValue;
                        }

                        lstValue = new List<T>();
                    }

                    lstValue.Add(objValue[iValueIndex]);
                }

                 // Always yields the last group, so an empty input gives one empty group.
                 yield return lstValue;
            }
        }
        ///
        // Code end - https://stackoverflow.com/questions/419019/split-listt-into-sublists-with-linq
        ///
    }
}
