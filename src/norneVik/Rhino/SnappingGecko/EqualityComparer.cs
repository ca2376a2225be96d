using System;
using System.Collections;
using System.Collections.Generic;

namespace norneVik.Rhino.SnappingGecko
{
    /// <summary>
    /// Orders as the keys do, but never answers 0: an equal key ranks after the ones already
    /// there, so a sorted list takes duplicate keys.
    /// </summary>
    public class EqualityComparer<T> : IComparer<T> where T : IComparable
    {
        #region IComparer Member
        public int Compare(T x, T y)
        {
            // Throws NullReferenceException when x is a null reference.
            int nOrder = x.CompareTo(y);
            if (nOrder == 0)
                return 1;
            else
                return nOrder;
        }
        #endregion
    }
}
