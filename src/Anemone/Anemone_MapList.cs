using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualBasic.CompilerServices;
using Rhino.Geometry;


namespace Anemone
{
    /// <summary>
    /// Represents a List of integer pairs that represent a re-mapping relation.
    /// </summary>
    public class MappingList
    {
        /// <summary>
        /// Pairs keep insertion order, and duplicates are allowed.
        /// </summary>
        private List<MappingPair> mylist;

        /// <summary>
        /// Represents a list of MappingPairs.
        /// </summary>
        public MappingList()
        {
            mylist = new List<MappingPair>();
        }


        /// <summary>
        /// Constructs a new list from a fast-write string.
        /// </summary>
        /// <param name="MappingString"></param>
        public MappingList(string MappingString)
        {
            // Pieces are split on '/', so "1>2/3>4" yields two pairs.
            string[] pieces = MappingString.Split('/');
            mylist = new List<MappingPair>();
            for (int i=0; i<pieces.Length; i++)
            {
                MappingPair P = MappingPair.FromString(pieces[i]);
                // Pieces that do not parse are dropped here, so the list holds only pairs whose
                // IsValid is true.
                if (P.IsValid) { mylist.Add(P); }
            }
        }


        /// <summary>
        /// Appends a mapping pair to the end of the list.
        /// </summary>
        /// <param name="Map"></param>
        public void Add(MappingPair Map) { mylist.Add(Map); }

        /// <summary>
        /// Adds a pair of ints to the list.
        /// </summary>
        /// <param name="Source"></param>
        /// <param name="Target"></param>
        public void Add(int Source, int Target)
        {
            MappingPair M = new MappingPair(Source, Target);
            Add(M);
        }

        /// <summary>
        /// Returns a Mapping Pair from an index.
        /// </summary>
        /// <param name="Index"></param>
        /// <returns></returns>
        public MappingPair Item(int Index) { return mylist[Index]; }

        /// <summary>
        /// Removes the mapping pair at index
        /// </summary>
        /// <param name="Index"></param>
        public void RemoveAt(int Index) { mylist.RemoveAt(Index); }

        /// <summary>
        /// Returns the number of Mapping Pairs in this list.
        /// </summary>
        /// <returns></returns>
        public int Count() { return mylist.Count; }

        /// <summary>
        /// Clears all Mapping Pairs from the list.
        /// </summary>
        public void Clear() { mylist.Clear(); }


        /// <summary>
        /// Returns the fast-write string of this mapping list.
        /// </summary>
        /// <returns></returns>
        public string Serialize() => ToString();

        public override string ToString()
        {
            string temp = string.Empty;
            int end;
            if (mylist.Count > 0)
            {
                // All pairs but the last get a trailing '/'. For example, (1,2),(3,4) gives
                // "1>2/3>4", and an empty list gives an empty string.
                end = mylist.Count - 2;
                for (int i = 0; i <= end; i++)
                {
                    temp += mylist[i].ToString() + "/";
                }
                temp += mylist[mylist.Count - 1].ToString();
            }
            return temp;
        }

        /// <summary>
        /// Generates a new Mapping List from a string.
        /// </summary>
        /// <param name="MappingList"></param>
        /// <returns></returns>
        public static MappingList FromString(string MappingList)
        {
            // An empty input gives an empty list instead of splitting into one blank piece.
            if (Operators.CompareString(MappingList, string.Empty, false) != 0)
            {
                string[] pieces = MappingList.Split('/');
                MappingList temp = new MappingList();
                foreach (string piece in pieces)
                {
                    // Unlike the string constructor, this keeps every piece, including pairs whose
                    // IsValid is false.
                    temp.Add(MappingPair.FromString(piece));
                }
                return temp;
            }
            else
            {
                return new MappingList();
            }
        }
    }


    /// <summary>
    /// Represents an integer path from a Source index to a Target index as '[int]>[int]' where the index positions are interchangeable at-will.
    /// </summary>
    public struct MappingPair
    {
        private int src;
        private int trg;
        /// <summary>
        /// This stays false for a default-constructed pair, so such a pair reads as invalid.
        /// </summary>
        private bool val;


        /// <summary>
        /// The path of the mapping.
        /// </summary>
        public int Source { get => src; set => src = value; }

        /// <summary>
        /// The terminal of the mapping path.
        /// </summary>
        public int Target { get => trg; set => trg = value; }

        /// <summary>
        /// True if the mapping is successfully created.
        /// </summary>
        public bool IsValid { get => val; }

        /// <summary>
        /// Initiates a new mapping from Source index to a Target index.
        /// </summary>
        /// <param name="Source"></param>
        /// <param name="Target"></param>
        public  MappingPair(int Source, int Target)
        {
            src = Source;
            trg = Target;
            val = true;
        }

        /// <summary>
        /// Converts a string in the form o 'a>b' as a Mapping Pair.
        /// </summary>
        /// <param name="MappingString"></param>
        public MappingPair(string MappingString)
        {
            // The single '&' evaluates both TryParse calls, so src and trg are always assigned, as
            // a struct constructor requires. A failed parse leaves that field at 0.
            if (int.TryParse(MappingString.Split('>')[0], out src) & int.TryParse(MappingString.Split('>').ElementAtOrDefault(1), out trg))
            {
                val = true;
            } else
            {
                val = false;
            }
        }

        /// <summary>
        /// Returns the fast-write string of this mapping.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return src.ToString() + ">" + trg.ToString();
        }

        /// <summary>
        /// Try to parse a switch string to convert it to values. Returns false if invalid.
        /// </summary>
        /// <param name="MappingString"></param>
        /// <returns></returns>
        public bool TryParse(string MappingString)
        {
            // Both fields are overwritten even when parsing fails, so a failed call leaves 0 in
            // whichever part did not parse.
            if (int.TryParse(MappingString.Split('>')[0], out src) & int.TryParse(MappingString.Split('>').ElementAtOrDefault(1), out trg))
            {
                val = true;
            } else
            {
                val = false;
            }
            return val;
        }

        /// <summary>
        /// Produces a Mapping Pair from a string representation.
        /// </summary>
        /// <param name="MappingString"></param>
        /// <returns></returns>
        public static MappingPair FromString(object MappingString)
        {
            // The argument is converted to text with VB conversion rules before parsing as "a>b".
            return new MappingPair(Conversions.ToString(MappingString));
        }




        /// <summary>
        /// Equality compares only Source and Target and ignores IsValid, so an invalid 0&gt;0
        /// equals a valid 0&gt;0.
        /// </summary>
        public static bool operator ==(MappingPair MP1, MappingPair MP2)
        {
            return (MP1.Source == MP2.Source) & (MP1.Target == MP2.Target);
        }

        public static bool operator !=(MappingPair MP1, MappingPair MP2)
        {
            return (MP1.Source != MP2.Source) | (MP1.Target != MP2.Target);
        }

        public override bool Equals(object obj)
        {
            if (obj is MappingPair) {
                MappingPair other = (MappingPair)obj;
                return this == other;
            } else  {
                return false;
            }
        }

        public override int GetHashCode()
        {
            // This hash is consistent with ==, because it uses the same two fields. For example,
            // (1,2) gives 397^2 = 399.
            return src * 397 ^ trg;
        }
    }
}
