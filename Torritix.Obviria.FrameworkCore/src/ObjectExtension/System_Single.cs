/*
 * Compares floats within an absolute tolerance: with the default 0.00001, 1.000001f and 1.000005f
 * are similar.
 */
using System;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    static public class System_Single
    {
        public const Single EPSILON = 0.00001f;

        static public Boolean Similar(this Single dThis, Single dOther, Single dEpsilon = EPSILON)
        {
            return Math.Abs(dThis - dOther) <= dEpsilon;
        }
    }
}
