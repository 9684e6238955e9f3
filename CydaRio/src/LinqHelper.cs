/*
 * Sums nullable decimals so that an empty sequence, or one whose selected values are all null,
 * yields null instead of zero.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace CydaRio
{
    //https://stackoverflow.com/questions/15114268/linq-to-entities-sum-not-supporting-null-valuesof c
    public static class LinqHelper
    {

        public static decimal? OurSum<TSource>(this IEnumerable<TSource> source, Func<TSource, decimal?> selector)
        {
            decimal? ret = null;
            foreach (var l in source)
            {
                var value = selector(l);
                // Null values are skipped, and the first non-null value turns ret into a number:
                // {null, 2, 3} gives 5 and {null} gives null.
                if (value.HasValue)
                    ret = ret.GetValueOrDefault() + value.Value;
            }

            return ret;
        }

    }
}
