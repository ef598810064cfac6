/*
 * Clamps int, long and decimal values into a range. Each overload caps the value with Math.Min and
 * then lifts it with Math.Max. An upper bound below the lower bound is replaced by the lower
 * bound, so the result always lies in the lower bound to max(lower, upper).
 */
using System;

namespace NoRA.Helper
{
    /// <summary>
    /// Functions to limit a value to a specified range
    /// </summary>
    public static class Range
    {
        /// <summary>
        /// Clamps to 0..maxValue, with a negative maxValue treated as 0. Unsigned(7, 5) gives
        /// min(7, 5) = 5, then max(0, 5) = 5. Unsigned(-3, 5) gives -3 and then 0. Unsigned(4, -2)
        /// gives 0.
        /// </summary>
        public static int Unsigned(int newValue, int maxValue)
        {
            int tmp = Math.Min(newValue, Math.Max(0, maxValue));
            return Math.Max(0, tmp);
        }

        public static long Unsigned(long newValue, long maxValue)
        {
            long tmp = Math.Min(newValue, Math.Max(0, maxValue));
            return Math.Max(0, tmp);
        }

        public static decimal Unsigned(decimal newValue, decimal maxValue)
        {
            decimal tmp = Math.Min(newValue, Math.Max(0, maxValue));
            return Math.Max(0, tmp);
        }

        /// <summary>
        /// Clamps to minValue..maxValue. When maxValue is below minValue, the cap becomes minValue:
        /// Signed(10, 2, 1) computes max(2, 1) = 2, then min(10, 2) = 2, then max(2, 2) = 2.
        /// </summary>
        public static int Signed(int newValue, int minValue, int maxValue)
        {
            int tmp = Math.Min(newValue, Math.Max(minValue, maxValue));
            return Math.Max(minValue, tmp);
        }

        public static long Signed(long newValue, long minValue, long maxValue)
        {
            long tmp = Math.Min(newValue, Math.Max(minValue, maxValue));
            return Math.Max(minValue, tmp);
        }

        public static decimal Signed(decimal newValue, decimal minValue, decimal maxValue)
        {
            decimal tmp = Math.Min(newValue, Math.Max(minValue, maxValue));
            return Math.Max(minValue, tmp);
        }

        /// <summary>
        /// Clamps to a zero-based index for a collection of count items. Count(5, 3) becomes
        /// Unsigned(5, 2) = 2. A count of 0 or less yields 0.
        /// </summary>
        public static int Count(int newValue, int count)
        {
            return Range.Unsigned(newValue, count - 1);
        }

        public static long Count(long newValue, long count)
        {
            return Range.Unsigned(newValue, count - 1);
        }

        public static decimal Count(decimal newValue, decimal count)
        {
            return Range.Unsigned(newValue, count - 1);
        }
    }
}
