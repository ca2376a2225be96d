/*
 * Supplies the plugin's assembly metadata to Grasshopper: a bitmap icon, an empty author contact,
 * and name, author, description, id and version strings, each read from a Module1 generic method
 * using a numeric key computed inline.
 */
using Grasshopper.Kernel;
using System.Drawing;
using System.Resources;

namespace Anemone
{
    public class descript : GH_AssemblyInfo
    {
        public override string AuthorContact
        {
            get
            {
                return "";
            }
        }

        public override string Description
        {
            get
            {
                return Module1.GetLabelTooltip<string>(1174461414u - 314077969u);
            }
        }

        public override string AuthorName
        {
            get
            {
                return Module1.nkg<string>(unchecked((3560857329u ^ 4181774537u) - 658630483u - 2284298254u));
            }
        }

        public override Bitmap Icon
        {
            get
            {
                return global::Anemone.My.Resources.Resources.IkoBitmap27;
            }
        }

        public override System.Guid Id
        {
            get
            {
                // The returned text must be in a valid GUID format; otherwise the Guid constructor
                // throws FormatException from this getter.
                return new System.Guid(Module1.GetInputTooltip<string>(1595854951u - 1318929490u));
            }
        }

        public override string Name
        {
            get
            {
                return Module1.GetErrorText<string>(3066334856u ^ 3291511141u ^ 613652541u);
            }
        }

        public override string Version
        {
            get
            {
                // The version string comes from the same kind of lookup as the other strings, not
                // from the assembly's own version attributes.
                return Module1.ResolveLogPrefix<string>(1560161879u - 138310493u + 264913521u);
            }
        }
    }
}
