using System;
using System.Collections;
using System.Collections.Generic;

namespace norneVik.Rhino.SnappingGecko
{
    /// <summary>
    /// Only tells equal from unequal: every unequal pair returns 1 whichever argument is larger, so
    /// Compare(a,b) and Compare(b,a) both give 1 and sorting with it yields no meaningful order.
    /// </summary>
    public class EqualityComparer<T> : IComparer<T> where T : IComparable
    {
        #region IComparer Member
        public int Compare(T x, T y)
        {
            // Throws NullReferenceException when x is a null reference.
            int nOrder = x.CompareTo(y);
            if (nOrder == 0)
                return 0;
            else
                return 1;
        }
        #endregion
    }
}
