/*
 * Supplies Grasshopper's assembly metadata for this plugin: name, id and author come from Module1
 * calls, while icon, description and contact are empty.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;


namespace RCPMenu
{
    public class RcpPanelInfo : GH_AssemblyInfo
    {

        public override string Name => Module1.njz<string>(unchecked(3532977119u + 549121507u + 2014912396u));

        public override Bitmap Icon => null;

        public override string Description => "";

        /// <summary>
        /// The Guid constructor throws if the returned string is not a valid GUID.
        /// </summary>
        public override Guid Id => new Guid(Module1.nji<string>(unchecked(1023924606u + 1475656963u - 2046542105u + 2669015158u)));

        public override string AuthorName => Module1.njv<string>(unchecked(3614796125u - 1856508616u - 3383097958u) ^ 214687222u ^ 214687222u);

        public override string AuthorContact => "";
    }
}
