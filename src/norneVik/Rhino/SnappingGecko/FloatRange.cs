/*
 * A float interval held as Start and End, with Length derived as their difference. Because it is a
 * mutable struct, Shift and the setters change only the copy they are called on. Sorting compares
 * Start values only.
 */
using System;

namespace norneVik.Rhino.SnappingGecko
{
    public struct FloatRange : IComparable
    {
        public float Start { get; set; }

        public float End { get; set; }

        public float Length
        {
            get
            {
                return End - Start;
            }

            // Keeps Start and moves End; for example, with Start 2, setting Length to 5 makes End
            // 7.
            set
            {
                End = Start + value;
            }
        }

        public FloatRange(float start, float end)
        {
            Start = start;
            End = end;
        }

        public void Shift(float shift)
        {
            Start += shift;
            End += shift;
        }

        public static FloatRange FromLength(float start, float length)
        {
            return new FloatRange(start, start + length);
        }

        /// <summary>
        /// Ranges with equal Start compare as 0 even when their End values differ. An object that
        /// is not a FloatRange throws InvalidCastException, and null throws NullReferenceException
        /// when unboxed.
        /// </summary>
        public int CompareTo(object obj)
        {
            FloatRange compared = (FloatRange)obj;
            if (compared.Start == Start)
            {
                return 0;
            }
            else if (compared.Start < Start)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }

        public override string ToString()
        {
            return string.Format(Module1.ResolveLabel<string>(unchecked((1022419412u ^ 1825369064u ^ 1636167803u) + 1749569969u)), Start, End, Length);
        }
    }
}
