/*
 * Double-clicking a component opens its definition through the owning UnlockableComponent; single
 * clicks keep the base selection and drag behaviour.
 */
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Attributes;

/// <summary>
/// 组件外观：鼠标双击时激活所属组件；单击照常选中、拖动。
/// </summary>
public class WbComponentAttributes : GH_ComponentAttributes
{
    public WbComponentAttributes(UnlockableComponent owner) : base(owner)
    {
    }

    public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
        // The cast holds because the constructor accepts only an UnlockableComponent owner.
        ActivateOwner((UnlockableComponent)Owner);
        return GH_ObjectResponse.Handled;
    }

    internal static void ActivateOwner(UnlockableComponent owner)
    {
        owner.OpenDefinition();
    }
}
