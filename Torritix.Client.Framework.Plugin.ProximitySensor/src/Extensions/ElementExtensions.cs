using System;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Extensions
{
    [ExcludeFromCodeCoverage]
    internal sealed class ElementExtensions
    {
        #region Methods

        /// <summary>
        /// Inserts a value into the array at the given one-based position.
        /// </summary>
        internal static void AddElementAtPosition(ref string[] arrayToAdd, int position, string valueToEnter)
        {
            // Position is one-based, so 1 inserts at the front. For example, ["a","b"] with
            // position 2 and "x" gives ["a","x","b"].
            int positionIndex = position - 1;
            // The array is grown first so the clone has room for the shifted tail. The loop then
            // stops at the old length.
            Array.Resize(ref arrayToAdd, arrayToAdd.Length + 1);
            int length = arrayToAdd.Length;
            var tempArray = (string[])arrayToAdd.Clone();
            for (int i = 0; i < length - 1; i++)
            {
                if (i == positionIndex)//case shifting
                {
                    string temp = arrayToAdd[positionIndex];
                    tempArray[positionIndex] = valueToEnter;
                    // This writes index positionIndex+1, which equals position. A position greater
                    // than the old length never matches here; appending is handled after the loop.
                    tempArray[position] = temp;
                }
                else if (i > positionIndex)
                {
                    tempArray[i + 1] = arrayToAdd[i];
                }
                else
                {
                    tempArray[i] = arrayToAdd[i];
                }
            }
            if (positionIndex == length - 1)
            {
                tempArray[positionIndex] = valueToEnter;
            }
            arrayToAdd = (string[])tempArray.Clone();
        }

        #endregion Methods
    }
}
