/*
 * Exposes ten Guids, each built from a string that a Module1 call returns for a key computed with
 * unchecked arithmetic. Nothing is cached: every property read calls Module1 again and parses a
 * new Guid. A string that does not parse fails only the getter that read it, with a
 * FormatException.
 */
using System;
using Microsoft.VisualBasic.CompilerServices;

namespace Anemone.GuidsBase
{
    [StandardModule]
    internal sealed class Anemone04
    {
        /// <summary>
        /// The unchecked subtraction chain wraps modulo 2^32 rather than throwing on underflow.
        /// </summary>
        public static Guid ClassicLoopStart
        {
            get
            {
                return new Guid(Module1.GetUnexpectedCharMessage<string>(unchecked(3553383981u - 2731556231u - 2546591575u)));
            }
        }

        public static Guid ClassicLoopEnd
        {
            get
            {
                return new Guid(Module1.njf<string>(4239359537u ^ 1258847744u));
            }
        }

        public static Guid SpeedyLoopStart
        {
            get
            {
                // XOR with the same constant twice cancels out, so only the wrapped sum of the
                // four values reaches njp.
                return new Guid(Module1.njp<string>(unchecked(3359722396u + 2873750982u + 1416767607u + 584287277u) ^ 3950148678u ^ 3950148678u));
            }
        }

        public static Guid SpeedyLoopEnd
        {
            get
            {
                return new Guid(Module1.njj<string>(2605329284u ^ 3238053895u));
            }
        }

        public static Guid OutOfCoreLoop
        {
            get
            {
                return new Guid(Module1.njy<string>(unchecked(2335450456u + 232335447u - 3355918721u)));
            }
        }

        public static Guid OutOfCoreInput
        {
            get
            {
                // The two trailing XORs by 3213438489u cancel each other, leaving the wrapped
                // difference XORed with 3740683410u as the key.
                return new Guid(Module1.njd<string>(unchecked(505884238u - 2278418147u) ^ 3740683410u ^ 3213438489u ^ 3213438489u));
            }
        }

        public static Guid OutOfCoreOutput
        {
            get
            {
                return new Guid(Module1.nin<string>(unchecked(2441355328u - 3408995353u - 3963579269u) ^ 1696308449u ^ 3223599105u ^ 3223599105u));
            }
        }

        public static Guid OutOfCorePassword
        {
            get
            {
                return new Guid(Module1.ResolveAccessibleName<string>(unchecked(1338626580u + 3710904017u + 4090706414u) ^ 56699923u ^ 2743003725u ^ 2743003725u));
            }
        }

        public static Guid TimeBuffer
        {
            get
            {
                return new Guid(Module1.nit<string>(3969593773u ^ 1241981575u));
            }
        }

        /// <summary>
        /// Reads through njf, the same accessor that Anemone026 and ClassicLoopEnd use, with its
        /// own key.
        /// </summary>
        public static Guid LinkParameter
        {
            get
            {
                return new Guid(Module1.njf<string>(unchecked(334945384u - 256134663u)));
            }
        }
    }
}
