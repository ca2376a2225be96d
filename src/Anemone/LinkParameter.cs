/*
 * Defines a Grasshopper parameter carrying GH_String data, kept off the toolbar panels and
 * identified by a fixed GUID; its right-click menu is cut down to a short fixed set of entries.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

namespace Anemone
{
    public class LinkParameter : GH_Param<GH_String>
    {
        public override Guid ComponentGuid
        {
            get
            {
                // Grasshopper matches this GUID when it reads a saved document, so changing it
                // stops existing files from resolving this parameter.
                return GuidsBase.Anemone04.LinkParameter;
            }
        }

        protected override Bitmap Icon
        {
            get
            {
                return global::Anemone.My.Resources.Resources.paramiko2;
            }
        }

        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.hidden;
            }
        }

        public LinkParameter()
            : base(new GH_InstanceDescription("Link Text Parameter", "LinkParameterText",
    "\r\nLast edited: 03.07.2024 (dd.mm.yyyy)\r\nVersion: 1.0\r\nFeature of switching links compatible with Architectural Module\r\nJane Doe / Example Studio and John Roe / Example Institute\r\nInput a text and connect it to a preferred component\r\nDefault Input: just put a text in manually\r\n", "☆Anemone☆", "04NoRef"))
        {
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);

            // Clearing after the base call drops every item the base just added, so only the
            // entries appended below remain.
            menu.Items.Clear();
            this.Menu_AppendDisconnectWires(menu);
            this.Menu_AppendRuntimeMessages(menu);
            this.Menu_AppendObjectName(menu);
            this.Menu_AppendWireDisplay(menu);
            // Two separators are appended one after the other at the end of the menu.
            GH_DocumentObject.Menu_AppendSeparator(menu);
            GH_DocumentObject.Menu_AppendSeparator(menu);
        }
    }
}
