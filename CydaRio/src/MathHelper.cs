using System;

namespace CydaRio
{
    public static class MathHelper
    {
        public static DateTime DateMin(DateTime d1, DateTime?[] l)
        {
            var ree = d1;
            foreach (var l1 in l)
            {
                if (l1.HasValue && l1 < ree) ree = l1.Value;
            }

            return ree;

        }
        public static DateTime DateMax(DateTime d1, DateTime?[] l)
        {
            var ree = d1;
            foreach (var l1 in l)
            {
                if (l1.HasValue && l1 > ree) ree = l1.Value;
            }

            return ree;

        }
    }
}
