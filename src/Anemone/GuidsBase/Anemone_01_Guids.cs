/*
 * Two modules each hold a fixed pair of Guid values and expose them through read-only loopStart
 * and loopEnd properties. Each property returns a field that the type's static constructor fills
 * once. Anemone01 and Anemone02 carry different pairs, so a caller picks a pair by naming the
 * module. Nothing shown changes a value after it is set.
 */
namespace Anemone.GuidsBase
{
    [global::Microsoft.VisualBasic.CompilerServices.StandardModule]
    internal sealed class Anemone01
    {
        private static global::System.Guid ls01;
        private static global::System.Guid le01;

        internal static global::System.Guid loopStart
        {
            get
            {
                return ls01;
            }
        }

        internal static global::System.Guid loopEnd
        {
            get
            {
                return le01;
            }
        }

        /// <summary>
        /// The Guid strings are parsed when either property is first read.
        /// </summary>
        static Anemone01()
        {
            ls01 = new global::System.Guid("1c9c353c-97cb-4b91-8a46-0c051de2d9dc");
            le01 = new global::System.Guid("4adc02b0-b33b-4ca8-85ee-d40f72e9ee00");
        }
    }
}

namespace Anemone.GuidsBase
{
    [global::Microsoft.VisualBasic.CompilerServices.StandardModule]
    internal sealed class Anemone02
    {
        private static global::System.Guid ls02;
        private static global::System.Guid le02;
        internal static global::System.Guid loopStart
        {
            get
            {
                return ls02;
            }
        }
        internal static global::System.Guid loopEnd
        {
            get
            {
                return le02;
            }
        }

        /// <summary>
        /// Each Guid string must stay in a format the Guid constructor accepts. If it does not, the
        /// constructor throws and the first use of this type fails with
        /// TypeInitializationException.
        /// </summary>
        static Anemone02()
        {
            ls02 = new global::System.Guid("ff03d310-bb95-40b9-9e03-e823db979eab");
            le02 = new global::System.Guid("ce63e2e0-8adc-4ef1-bdb2-67ef3fc7a8a2");
        }
    }
}
