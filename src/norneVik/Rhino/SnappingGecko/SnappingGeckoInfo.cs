/*
 * Gives Grasshopper this plugin's identifying metadata (name, icon, description, author and a
 * fixed identifier) through GH_AssemblyInfo overrides.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;

namespace norneVik.Rhino.SnappingGecko
{
  public class SnappingGeckoInfo : GH_AssemblyInfo
  {
    public override string Name => "SnappingGecko";
    public override Bitmap Icon => Properties.Resources.SG_Icon;
    public override string Description => "renveren SnappingGecko plugin";
    /// <summary>
    /// Each read builds a new Guid from the same constant string, so the identifier never changes
    /// between reads.
    /// </summary>
    public override Guid Id => new Guid("a35de73d-2890-4eb9-8620-8b155f73a8c7");
    public override string AuthorName => "renveren studio";
    public override string AuthorContact => "";
  }
}
