/*
 * Finds the earliest or latest of a required start date and an array of optional dates, ignoring
 * null entries.
 */
using System;

namespace CydaRio
{
    public static class MathHelper
    {
        /// <summary>
        /// Returns d1 when the array is empty or no entry is earlier. A null array throws when
        /// enumerated.
        /// </summary>
        public static DateTime DateMin(DateTime d1, DateTime?[] l)
        {
            var ret = d1;
            foreach (var l1 in l)
            {
                if (l1.HasValue && l1 < ret) ret = l1.Value;
            }

            return ret;

        }
        public static DateTime DateMax(DateTime d1, DateTime?[] l)
        {
            var ret = d1;
            foreach (var l1 in l)
            {
                if (l1.HasValue && l1 > ret) ret = l1.Value;
            }

            return ret;

        }
    }
}
