/*
 * Builds three Guids once, in the static constructor, from the strings that Module1.nkg,
 * Module1.njp and Module1.njf return, and hands them out read-only through loopStart, loopEnd and
 * loopGen. Because the fields are set only during type initialization, every read returns the same
 * value.
 */
using System;
using Microsoft.VisualBasic.CompilerServices;

namespace Anemone.GuidsBase
{
    [StandardModule]
    internal sealed class Anemone026
    {
        /// <summary>
        /// The keys wrap modulo 2^32 because of unchecked. If a returned string is not a valid
        /// Guid, the constructor throws, and the first access to any property fails with a
        /// TypeInitializationException.
        /// </summary>
        static Anemone026()
        {
            ls026 = new Guid(Module1.nkg<string>(unchecked(1246352457u + 2771947058u) ^ 426508476u));
            le026 = new Guid(Module1.njp<string>(unchecked(3301847269u - 3979496823u)));
            lg026 = new Guid(Module1.njf<string>(unchecked(1655497262u - 3116059217u)));
        }

        internal static Guid loopStart
        {
            get
            {
                return ls026;
            }
        }

        internal static Guid loopEnd
        {
            get
            {
                return le026;
            }
        }

        internal static Guid loopGen
        {
            get
            {
                return lg026;
            }
        }

        /// <summary>
        /// Written only by the static constructor.
        /// </summary>
        private static Guid ls026;

        private static Guid le026;

        private static Guid lg026;
    }
}
