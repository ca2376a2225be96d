/*
 * Describes the plugin assembly to Grasshopper by overriding GH_AssemblyInfo properties. The name,
 * description, id and author fields each return a string fetched from a Module1 method with an
 * integer key, while the icon, license and version are fixed or inherited.
 */
using System;

namespace Sunglasses
{
    public class SunglassesInfo : Grasshopper.Kernel.GH_AssemblyInfo
    {
        public override string Name
        {
            get
            {
                // The key is built with unchecked uint arithmetic, so sums past uint.MaxValue wrap
                // modulo 2^32 instead of throwing an OverflowException.
                return Module1.GetStoredText<string>(unchecked(211381401u + 4176655022u + 888058930u));
            }
        }

        public override System.Drawing.Bitmap Icon
        {
            get
            {
                return null;
            }
        }

        public override string Description
        {
            get
            {
                return Module1.GetDigitsSettingName<string>(759413977u ^ 3406083863u);
            }
        }

        public override Guid Id
        {
            get
            {
                // The Guid constructor throws a FormatException if the fetched string is not in a
                // recognized GUID format.
                return new Guid(Module1.GetDigitsSettingKey<string>(unchecked(22598885u + 2905514134u - 4020135005u)));
            }
        }

        public override string AuthorName
        {
            get
            {
                return Module1.GetResultText<string>(unchecked(2792443627u - 4159826507u + 1653555910u + 2850838200u));
            }
        }

        public override string AuthorContact
        {
            get
            {
                return Module1.GetStoredValue<string>(unchecked(3843442181u + 4275581564u));
            }
        }

        public override global::Grasshopper.Kernel.GH_LibraryLicense License
        {
            get
            {
                return global::Grasshopper.Kernel.GH_LibraryLicense.commercial;
            }
        }

        public override string AssemblyVersion
        {
            get
            {
                // Returns the base class value unchanged.
                return base.AssemblyVersion;
            }
        }

        public SunglassesInfo()
        {
        }
    }
}
