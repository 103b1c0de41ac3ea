using System;

namespace Amazifier
{
    public static class FloatingPointUtils
    {
        /// <summary>
        /// True when a and b differ by no more than tolerance.
        /// </summary>
        public static bool IsEquivalent(double a, double b, double tolerance)
        {
            return Math.Abs(a - b) <= tolerance;
        }
    }
}
