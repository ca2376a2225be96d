/*
 * A read-only text box shows the key bound to one canvas shortcut entry and, once focused,
 * captures the next key press to rebind it. Gaining focus starts capture and sets the static
 * CanvasShortcutHook.IsKeyCaptureActive flag. Losing focus, Escape, Delete or a finished bind
 * clears that flag, and those three keys end by focusing the parent so OnLostFocus redraws the
 * text. Every binding change goes through CanvasShortcutRegistry, which is also queried for
 * conflicts first. Other boxes are then refreshed by walking a FlowLayoutPanel two parents up,
 * whose rows hold the boxes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WildBoar
{
    public class KeyCaptureTextBox : TextBox
    {
        /// <summary>
        /// Entry being shown and edited; while null the box shows the placeholder text and never
        /// enters capture.
        /// </summary>
        private CanvasShortcutEntry _entry;
        private ToolTip _tooltip;
        /// <summary>
        /// True only from focus gain on a non-fixed entry until capture ends; RefreshDisplay does
        /// nothing while it is set, so the prompt text stays visible.
        /// </summary>
        private bool _capturing;

        public CanvasShortcutEntry Entry
        {
            get { return _entry; }
            // Assigning a new entry redraws at once, unless a capture is in progress.
            set
            {
                _entry = value;
                RefreshDisplay();
            }
        }

        public KeyCaptureTextBox()
        {
            ReadOnly = true;
            TextAlign = HorizontalAlignment.Center;
            Cursor = Cursors.Hand;
            BackColor = SystemColors.Window;
            ForeColor = SystemColors.WindowText;
            BorderStyle = BorderStyle.FixedSingle;
        }

        /// <summary>
        /// The tooltip is optional; every use below checks it for null first.
        /// </summary>
        public void SetToolTip(ToolTip tooltip)
        {
            _tooltip = tooltip;
        }

        /// <summary>
        /// Shows the placeholder for a missing entry or Keys.None, otherwise the readable key name.
        /// </summary>
        public void RefreshDisplay()
        {
            if (_capturing) return;
            if (_entry == null || _entry.Key == Keys.None)
            {
                Text = "(없음)";
                return;
            }

            Text = KeyToString(_entry.Key);
        }

        /// <summary>
        /// The show-guides and hide-guides entries are handled as a pair when binding.
        /// </summary>
        private static bool IsGhToggle(string id)
        {
            return id == "GH_SHOW_GUIDES" || id == "GH_HIDE_GUIDES";
        }

        /// <summary>
        /// Any id other than the show id maps to it, so this is only meaningful for the two pair
        /// ids.
        /// </summary>
        private static string OtherGhToggleId(string id)
        {
            return id == "GH_SHOW_GUIDES" ? "GH_HIDE_GUIDES" : "GH_SHOW_GUIDES";
        }

        /// <summary>
        /// Modal Yes/No prompt used before taking over the paired toggle's key; the caller treats
        /// any result but Yes as a refusal.
        /// </summary>
        private static DialogResult ShowGhToggleConflict(string otherName)
        {
            Form box = new Form();
            box.Text = Settings.APP_NAME;
            box.Width = 430;
            box.Height = 200;
            box.StartPosition = FormStartPosition.CenterParent;
            box.FormBorderStyle = FormBorderStyle.FixedDialog;
            box.MinimizeBox = false;
            box.MaximizeBox = false;
            box.ShowInTaskbar = false;
            box.Icon = ToolbarController.ToolbarIcon;

            Label lbl = new Label();
            lbl.Text = "이 조합은 이미 \"" + otherName + "\"항목에 설정되어 있습니다.\n덮어씌우면 그 항목의 조합이 사라집니다.\n계속하시겠습니까?";
            lbl.Dock = DockStyle.Top;
            lbl.Padding = new Padding(16, 16, 16, 8);
            lbl.AutoSize = true;
            box.Controls.Add(lbl);

            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.Dock = DockStyle.Bottom;
            buttons.FlowDirection = FlowDirection.RightToLeft;
            buttons.Padding = new Padding(8, 4, 8, 8);
            buttons.Height = 48;

            // With right-to-left flow the first button added sits rightmost, so cancel ends up to
            // the right of yes.
            Button btnNo = new Button();
            btnNo.Text = "취소";
            btnNo.DialogResult = DialogResult.No;
            btnNo.Width = 100;
            btnNo.Height = 30;
            buttons.Controls.Add(btnNo);

            Button btnYes = new Button();
            btnYes.Text = "예";
            btnYes.DialogResult = DialogResult.Yes;
            btnYes.Width = 100;
            btnYes.Height = 30;
            buttons.Controls.Add(btnYes);

            box.Controls.Add(buttons);
            // Enter answers yes and Escape answers cancel.
            box.AcceptButton = btnYes;
            box.CancelButton = btnNo;

            return box.ShowDialog();
        }

        /// <summary>
        /// Turns enum names into display text, for example Keys.Oemplus becomes "+", Keys.D5
        /// becomes "5" and Keys.F5 stays "F5".
        /// </summary>
        private static string KeyToString(Keys key)
        {
            string name = key.ToString();

            switch (name)
            {
                case "Oemplus":
                    return "+";
                case "OemPipe":
                    return "|";
                case "OemMinus":
                    return "-";
                case "Oemcomma":
                    return ",";
                case "Oemtilde":
                    return "`";
                case "OemPeriod":
                    return ".";
                case "OemQuotes":
                    return "'";
                case "OemQuestion":
                    return "?";
                case "OemSemicolon":
                    return ";";
                case "OemOpenBrackets":
                    return "[";
                case "OemCloseBrackets":
                    return "]";
                case "Oem5":
                    return "\\";
            }

            // Only the top-row digit names D0 to D9 match: two characters, 'D' then a digit.
            if (name.Length == 2 && name[0] == 'D' && char.IsDigit(name[1]))
                return name.Substring(1);

            return name;
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            // Fixed entries can get focus but never start a capture.
            if (_entry == null || _entry.IsFixed) return;
            _capturing = true;
            CanvasShortcutHook.IsKeyCaptureActive = true;
            Text = "키 입력...";
            if (_tooltip != null)
            {
                _tooltip.SetToolTip(this, "원하는 키 조합이나 숫자 키를 누르세요.");
            }
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            // Every way of leaving the box ends capture and releases the shared hook flag before
            // redrawing.
            _capturing = false;
            CanvasShortcutHook.IsKeyCaptureActive = false;
            RefreshDisplay();
            if (_tooltip != null && _entry != null && !string.IsNullOrEmpty(_entry.TooltipText))
            {
                _tooltip.SetToolTip(this, _entry.TooltipText);
            }
        }

        /// <summary>
        /// Without capture the key goes to the base handler. During capture the order is Escape,
        /// Delete, ignored keys, the toggle pair, the general conflict check, and finally the bind.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (!_capturing || _entry == null)
            {
                base.OnKeyDown(e);
                return;
            }

            // Escape keeps the old binding; moving focus away triggers OnLostFocus, which ends
            // capture and redraws.
            if (e.KeyCode == Keys.Escape)
            {
                e.SuppressKeyPress = true;
                e.Handled = true;

                Control parent = this.Parent;
                if (parent != null) parent.Focus();
                return;
            }

            // Delete clears the binding to Keys.None and ends capture here, before the parent
            // takes focus.
            if (e.KeyCode == Keys.Delete)
            {
                e.SuppressKeyPress = true;
                e.Handled = true;

                CanvasShortcutRegistry.UpdateBinding(_entry, Keys.None);
                _capturing = false;
                CanvasShortcutHook.IsKeyCaptureActive = false;
                RefreshDisplay();

                if (_tooltip != null)
                {
                    _tooltip.SetToolTip(this, "단축키: (없음)\n" + _entry.TooltipText);
                }

                Control parent2 = this.Parent;
                if (parent2 != null) parent2.Focus();
                return;
            }

            // Modifier-only and other listed keys are swallowed and capture stays open for another
            // key.
            if (IsInvalidBindingKey(e.KeyCode))
            {
                e.SuppressKeyPress = true;
                e.Handled = true;
                return;
            }

            // Binding one guide toggle to a new key first asks whether to clear the other toggle's
            // different key.
            if (IsGhToggle(_entry.Id))
            {
                CanvasShortcutEntry sibling = CanvasShortcutRegistry.FindById(OtherGhToggleId(_entry.Id));
                // If the sibling already has this same key, no dialog appears here; the general
                // conflict check below catches it.
                if (sibling != null && sibling.Key != Keys.None && sibling.Key != e.KeyCode)
                {
                    DialogResult answer = ShowGhToggleConflict(sibling.DisplayText);
                    if (answer != DialogResult.Yes)
                    {
                        e.SuppressKeyPress = true;
                        e.Handled = true;
                        return;
                    }

                    if (answer == DialogResult.Yes)
                    {
                        // The sibling is cleared before this entry is bound.
                        CanvasShortcutRegistry.UpdateBinding(sibling, Keys.None);

                        // Only the sibling's box is redrawn, found in the rows of the panel two
                        // levels up.
                        Control parent = this.Parent;
                        Control focusHost = parent != null ? parent.Parent : null;
                        FlowLayoutPanel panel = focusHost as FlowLayoutPanel;
                        if (panel != null)
                        {
                            foreach (Control row in panel.Controls)
                            {
                                foreach (Control c in row.Controls)
                                {
                                    KeyCaptureTextBox tb = c as KeyCaptureTextBox;
                                    if (tb != null && tb.Entry == sibling) tb.RefreshDisplay();
                                }
                            }
                        }
                    }
                }
            }

            // KeyCode carries no modifier bits, so only the bare key is looked up and later bound.
            CanvasShortcutEntry conflict = CanvasShortcutRegistry.Find(e.KeyCode);

            // Pressing the key this entry already has skips the prompt and just rebinds it.
            if (conflict != null && conflict != _entry)
            {
                string msg = "키 조합 '" +
                    KeyToString(e.KeyCode) +
                    "'(은)는 이미 \"" + conflict.DisplayText + "\" 기능에서 사용 중입니다.\n덮어씌우시겠습니까?";
                DialogResult confirm = MessageBox.Show(msg, "키 충돌", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation);
                if (confirm != DialogResult.OK)
                {
                    e.SuppressKeyPress = true;
                    e.Handled = true;
                    return;
                }
            }

            // SuppressKeyPress stops the character from reaching the text box.
            CanvasShortcutRegistry.UpdateBinding(_entry, e.KeyCode);
            e.SuppressKeyPress = true;
            e.Handled = true;
            _capturing = false;
            CanvasShortcutHook.IsKeyCaptureActive = false;
            RefreshDisplay();

            string tip = "단축키: " + KeyToString(e.KeyCode) + "\n" + _entry.TooltipText;
            if (_tooltip != null)
            {
                _tooltip.SetToolTip(this, tip);
            }

            // Focus leaves the box, so OnLostFocus runs again after capture has already ended
            // here.
            Control pp = this.Parent;
            if (pp != null) pp.Focus();

            // Every other box in the panel is redrawn, so any whose entry the registry changed
            // shows its new key.
            Control host = this.Parent;
            Control focusHost2 = host != null ? host.Parent : null;
            FlowLayoutPanel panel5 = focusHost2 as FlowLayoutPanel;
            if (panel5 == null) return;
            foreach (Control row in panel5.Controls)
            {
                foreach (Control c in row.Controls)
                {
                    KeyCaptureTextBox tb = c as KeyCaptureTextBox;
                    if (tb != null && tb != this) tb.RefreshDisplay();
                }
            }
        }

        /// <summary>
        /// True for keys that cannot be bound: Tab, Enter, modifier keys, lock keys, Windows and
        /// menu keys, Pause, Print Screen and Delete.
        /// </summary>
        private static bool IsInvalidBindingKey(Keys key)
        {
            switch (key)
            {
                case Keys.Tab:
                case Keys.Return:
                case Keys.ShiftKey:
                case Keys.ControlKey:
                case Keys.Menu:
                case Keys.Pause:
                case Keys.Capital:
                case Keys.Snapshot:
                case Keys.Delete:
                case Keys.LWin:
                case Keys.RWin:
                case Keys.Apps:
                case Keys.NumLock:
                case Keys.Scroll:
                    return true;
            }

            return false;
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            // Keeps the hand cursor each time the pointer enters.
            Cursor = Cursors.Hand;
        }
    }
}
