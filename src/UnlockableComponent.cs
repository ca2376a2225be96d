/*
 * Exposes the component's unlock tier, lock state, hook map and owning document, and supplies an
 * icon that is built once and shared by all instances.
 */
using System.Drawing;
using Grasshopper.Kernel;
using WildBoar;

public partial class UnlockableComponent
  : WB_Component, IGH_VariableParameterComponent, IGH_DocumentOwner, IGH_InstanceGuidDependent
{
    /// <summary>
    /// This is false whenever no document is attached, whatever the tier; otherwise only the Edit
    /// and None tiers count as locked.
    /// </summary>
    internal bool IsLocked => this.document != null && (this.unlockTier == PackUnlocker.UnlockTier.Edit || this.unlockTier == PackUnlocker.UnlockTier.None);

    internal PackUnlocker.UnlockTier UnlockLevel => this.unlockTier;

    internal WbHookMap HookMap => this.hookMap;

    internal GH_Document OwnerDocument2 => GetFlag(this) ? this.document : (GH_Document)null;

    protected override Bitmap Icon
    {
        get
        {
            // The icon is static, so it is cached across instances. If both sources fail, it stays
            // null and is retried on the next access.
            if (UnlockableComponent.icon == null)
            {
                try
                {
                    UnlockableComponent.icon = this.GetBatteryImage();
                }
                catch
                {
                    UnlockableComponent.icon = (Bitmap)null;
                }
                // The fallback from CreateIcon runs only when the battery image threw or returned
                // null.
                if (UnlockableComponent.icon == null)
                {
                    try
                    {
                        UnlockableComponent.icon = CreateIcon();
                    }
                    catch
                    {
                        UnlockableComponent.icon = (Bitmap)null;
                    }
                }
            }
            return UnlockableComponent.icon;
        }
    }
}
