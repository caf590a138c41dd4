/*
 * Steps an enum value to the next or previous entry in Enum.GetValues order, wrapping around at
 * either end.
 */
namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    public static class System_Enum
    {
        public static System.Enum Next(this System.Enum value)
        {
            var values = System.Enum.GetValues(value.GetType());

            var index = System.Array.IndexOf(values, value) + 1;
            // Stepping past the last value wraps to the first. For A, B, C, Next(C) computes index
            // 3, which equals Length, and returns A.
            if (index == values.Length)
            {
                return (System.Enum)values.GetValue(0);
            }

            return (System.Enum)values.GetValue(index);
        }

        public static System.Enum Prev(this System.Enum value)
        {
            var values = System.Enum.GetValues(value.GetType());

            var index = System.Array.IndexOf(values, value) - 1;
            // Stepping before the first value wraps to the last, so Prev(A) returns C.
            if (index == -1)
            {
                return (System.Enum)values.GetValue(values.Length - 1);
            }

            return (System.Enum)values.GetValue(index);
        }
    }
}
