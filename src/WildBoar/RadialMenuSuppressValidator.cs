/*
 * Implements a Grasshopper canvas validator that allows every checked action except opening the
 * canvas menu while its public Suppressing flag is set. MiddleDragPanHook owns this instance and
 * toggles the flag. AppliesToDocument returns true for any id, and each check logs its name
 * through MiddleDragPanHook.Log until a shared cap is reached.
 */
using System;
using System.Drawing;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace WildBoar
{
    /// <summary>径向菜单否决闸：注册成 canvas 验证器（AppliesToDocument=true 即对所有文档生效），
    /// Suppressing 为 true 时 CanShowCanvasMenu 返回 false，画布菜单就开不出来。</summary>
    public class RadialMenuSuppressValidator : IGH_CanvasValidator
    {
        public bool Suppressing;

        // 诊断：记录前 10 次被 GH 画布调用的方法（无论 Suppressing 状态），
        // 用来判定验证器有没有真正被 GH 纳入检查、否决返回是否生效。
        private int _logged;
        private void LogCall(string name, string args)
        {
            if (_logged >= 10) return;
            _logged++;
            MiddleDragPanHook.Log("验证器被调用 " + name + "(" + args + ")");
        }

        public void AddedToCanvas(GH_Canvas canvas) { LogCall("AddedToCanvas", ""); }
        /// <summary>
        /// Neither logs nor clears Suppressing; the hook resets the flag itself.
        /// </summary>
        public void RemovedFromCanvas(GH_Canvas canvas) { }

        public bool AppliesToDocument(Guid id)
        {
            return true;
        }

        public bool CanAcceptObject(Guid id) { LogCall("CanAcceptObject", ""); return true; }
        public bool CanCreateObject(Guid id, PointF pt) { LogCall("CanCreateObject", ""); return true; }
        public bool CanCreateWire(IGH_Param source, IGH_Param target) { LogCall("CanCreateWire", ""); return true; }
        public bool CanDeleteWire(IGH_Param source, IGH_Param target) { LogCall("CanDeleteWire", ""); return true; }
        public bool CanDeleteObject(IGH_DocumentObject obj) { LogCall("CanDeleteObject", ""); return true; }
        public bool CanDragObject(IGH_DocumentObject obj, PointF pt) { LogCall("CanDragObject", ""); return true; }
        public bool CanShowComponentSearchBox(PointF pt) { LogCall("CanShowComponentSearchBox", ""); return true; }
        public bool CanShowCanvasMenu(PointF pt)
        {
            LogCall("CanShowCanvasMenu", "Suppressing=" + Suppressing); // 唯一开菜单闸门
            // Returning false vetoes the menu until MiddleDragPanHook.ResetState clears the flag.
            return !Suppressing;
        }
        public bool CanShowObjectMenu(IGH_DocumentObject obj) { LogCall("CanShowObjectMenu", ""); return true; }
        public bool CanNavigateCanvas() { LogCall("CanNavigateCanvas", ""); return true; }
    }
}
