/*
 * Builds and shows modal Windows Forms password dialogs and works out a per-user data folder. Each
 * dialog method creates its form, wires a show-password checkbox and the OK and Cancel buttons,
 * runs it with ShowDialog, then disposes it and hands values back through out parameters only when
 * accepted. ShowEditDialog and ShowEntryDialog read their two fields through HintedBox, which
 * shows grey placeholder text until the box gets focus and reports null while the placeholder or
 * an empty box is showing. PromptPassword uses a plain masked TextBox.
 */
using Grasshopper;
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

/// <summary>
/// Fully self-contained input dialogs.
/// </summary>
internal static class PasswordDialogs
{
    // ── Data folder ──────────────────────────

    internal static string ResolveDataFolder()
    {
        // First choice is a WildBoar subfolder of the Grasshopper app-data folder; any exception
        // falls through to the next attempt.
        try
        {
            string dir = Path.Combine(Grasshopper.Folders.AppDataFolder, "WildBoar");
            Directory.CreateDirectory(dir);
            return dir;
        }
        catch { }
        // Second choice builds Grasshopper\WildBoar under the roaming ApplicationData folder,
        // asking Windows to create that root if it is absent.
        try
        {
            string dir = Path.Combine(
                Environment.GetFolderPath(
                    Environment.SpecialFolder.ApplicationData,
                    Environment.SpecialFolderOption.Create),
                "Grasshopper",
                "WildBoar");
            Directory.CreateDirectory(dir);
            return dir;
        }
        catch
        {
            // Last resort returns the user's Personal folder as is, without creating a WildBoar
            // subfolder, so callers may receive a folder shared with other files.
            return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }
    }

    // ── TwoPasswordForm ──
    // 算力密码 + 个人密钥

    /// <summary>
    /// Shows a compact computing-password dialog.
    /// Returns false when user clicks 取消.
    /// </summary>
    internal static bool ShowEditDialog(out string computePwd, out string regCode)
    {
        // Out parameters start as null so every return path, including the Cancel path, leaves
        // them assigned.
        computePwd = null;
        regCode    = null;

        string localCompute = null;
        string localEdit    = null;
        bool accepted = false;

        var f = new Form
        {
            Text            = "算力授权",
            Icon            = ToolbarController.ToolbarIcon,
            MinimizeBox     = false,
            MaximizeBox     = false,
            FormBorderStyle = FormBorderStyle.FixedDialog,
            StartPosition   = FormStartPosition.CenterScreen,
            ClientSize      = new Size(440, 220)
        };
        f.Font = SystemFonts.DefaultFont;

        var lbl1 = new Label { Text = "算力密码", Location = new Point(14, 17), AutoSize = true };
        // HintedBox starts with its hint visible and unmasked; the mask is applied only once the
        // user enters the box.
        var compute = new HintedBox(new Point(110, 13), 316, "请输入算力密码");
        var lbl2 = new Label { Text = "个人密钥", Location = new Point(14, 49), AutoSize = true };
        var edit = new HintedBox(new Point(110, 45), 316, "请输入个人密钥");
        var chkShow = new CheckBox { Text = "显示密码", Location = new Point(110, 74), AutoSize = true };
        var lbl3    = new Label {
            Text      = "无效的算力密码将导致计算结果异常，\n请联系管理员获取。",
            Location  = new Point(14, 100),
            Size      = new Size(412, 66),
            ForeColor = Color.FromArgb(90, 90, 90)
        };
        // DialogResult is None so clicking OK does not close the form by itself; the Click handler
        // must read both fields first and then close it explicitly.
        var btnOk     = new Button { Text = "确定",  DialogResult = DialogResult.None,
                                     Location = new Point(266, 178), Size = new Size(76, 30) };
        var btnCancel = new Button { Text = "取消",  DialogResult = DialogResult.Cancel,
                                     Location = new Point(350, 178), Size = new Size(76, 30) };

        chkShow.CheckedChanged += (s, e) =>
        {
            // A PasswordChar of '\0' turns masking off. SetMask on a box still showing its hint
            // only records the character, so the hint stays readable.
            char mask = chkShow.Checked ? '\0' : '●';
            compute.SetMask(mask);
            edit.SetMask(mask);
        };
        // Runs both for a mouse click and for Enter, since btnOk is the AcceptButton. Clicking
        // moves focus off a text box first, so an empty box has already restored its hint and
        // Value returns null.
        btnOk.Click += (s, e) =>
        {
            localCompute = compute.Value;
            localEdit    = edit.Value;
            accepted = true;
            // Setting DialogResult to OK before Close is what makes ShowDialog return OK; Esc or
            // the title-bar close button returns Cancel instead.
            f.DialogResult = DialogResult.OK;
            f.Close();
        };

        f.Controls.Add(lbl1); f.Controls.Add(compute.Box);
        f.Controls.Add(lbl2); f.Controls.Add(edit.Box);
        f.Controls.Add(chkShow);
        f.Controls.Add(lbl3);
        f.Controls.Add(btnOk); f.Controls.Add(btnCancel);
        f.AcceptButton = btnOk;
        f.CancelButton = btnCancel;

        try
        {
            // Unlike ShowEntryDialog, no emptiness check happens here, so the method can return
            // true while either out value is null.
            if (f.ShowDialog() == DialogResult.OK && accepted)
            {
                computePwd = localCompute;
                regCode    = localEdit;
                return true;
            }
            return false;
        }
        finally { f?.Dispose(); }
    }

    // ── OnePasswordForm ──

    /// <summary>
    /// Shows a compact password dialog with a personal key field.
    /// Returns false when user clicks 取消 or leaves a field empty.
    /// <param name="doubtful">When true → computing-password wording.</param>
    /// </summary>
    internal static bool ShowEntryDialog(bool doubtful,
                                         out string computePwd, out string regCode)
    {
        // Same form and control flow as ShowEditDialog; doubtful changes only the title, hint and
        // note texts, not the field labels.
        computePwd = null;
        regCode    = null;

        // Both HintedBoxes below receive this same hint string.
        string hintTxt = doubtful ? "请输入算力密码" : "请输入密码";
        string noteTxt = doubtful ? "无效的算力密码将导致计算结果异常，\n请联系管理员获取。"
                                  : "无效的授权密码将导致功能受限，\n请联系管理员获取。";

        string localCompute = null;
        string localEdit    = null;
        bool accepted = false;

        string title   = doubtful ? "算力授权"       : "输入授权密码";

        var f = new Form
        {
            Text            = title,
            Icon            = ToolbarController.ToolbarIcon,
            MinimizeBox     = false,
            MaximizeBox     = false,
            FormBorderStyle = FormBorderStyle.FixedDialog,
            StartPosition   = FormStartPosition.CenterScreen,
            ClientSize      = new Size(440, 220)
        };
        f.Font = SystemFonts.DefaultFont;

        var lbl1    = new Label { Text = "授权密码", Location = new Point(14, 17), AutoSize = true };
        var compute = new HintedBox(new Point(110, 13), 316, hintTxt);
        var lbl2    = new Label { Text = "个人密钥", Location = new Point(14, 49), AutoSize = true };
        var edit    = new HintedBox(new Point(110, 45), 316, hintTxt);
        var chkShow = new CheckBox
        {
            Text     = "显示密码",
            Location = new Point(110, 74),
            AutoSize = true
        };
        var lbl3 = new Label
        {
            Text      = noteTxt,
            Location  = new Point(14, 100),
            Size      = new Size(412, 66),
            ForeColor = Color.FromArgb(90, 90, 90)
        };
        var btnOk     = new Button { Text = "确定",  DialogResult = DialogResult.None,
                                     Location = new Point(266, 178), Size = new Size(76, 30) };
        var btnCancel = new Button { Text = "取消",  DialogResult = DialogResult.Cancel,
                                     Location = new Point(350, 178), Size = new Size(76, 30) };

        chkShow.CheckedChanged += (s, e) =>
        {
            char mask = chkShow.Checked ? '\0' : '●';
            compute.SetMask(mask);
            edit.SetMask(mask);
        };
        btnOk.Click += (s, e) =>
        {
            localCompute = compute.Value;
            localEdit    = edit.Value;
            accepted = true;
            f.DialogResult = DialogResult.OK;
            f.Close();
        };

        f.Controls.Add(lbl1); f.Controls.Add(compute.Box);
        f.Controls.Add(lbl2); f.Controls.Add(edit.Box);
        f.Controls.Add(chkShow);
        f.Controls.Add(lbl3);
        f.Controls.Add(btnOk); f.Controls.Add(btnCancel);
        f.AcceptButton = btnOk;
        f.CancelButton = btnCancel;

        try
        {
            // Acceptance additionally needs both values non-empty. HintedBox.Value already maps
            // the placeholder and empty text to null, so a blank field makes the method return
            // false even after OK.
            if (f.ShowDialog() == DialogResult.OK && accepted
                && !string.IsNullOrEmpty(localCompute)
                && !string.IsNullOrEmpty(localEdit))
            {
                computePwd = localCompute;
                regCode    = localEdit;
                return true;
            }
            return false;
        }
        finally { f?.Dispose(); }
    }

    // ── SingleInputForm ──

    /// <summary>
    /// Shows a minimal single password input form.
    /// Returns false when user clicks 取消.
    /// </summary>
    internal static bool PromptPassword(string hint, out string regCode)
    {
        // Null when the dialog is cancelled; after OK it is always the box text, which can be an
        // empty string.
        regCode = null;

        var f = new Form
        {
            Text            = "输入授权密码",
            Icon            = ToolbarController.ToolbarIcon,
            MinimizeBox     = false,
            MaximizeBox     = false,
            FormBorderStyle = FormBorderStyle.FixedDialog,
            StartPosition   = FormStartPosition.CenterScreen,
            ClientSize      = new Size(330, 200)
        };
        f.Font = SystemFonts.DefaultFont;

        var lbl     = new Label { Text = string.IsNullOrEmpty(hint) ? "请输入授权密码" : hint, Location = new Point(14, 10), Size = new Size(302, 54) };
        var lbl2    = new Label { Text = "授权密码", Location = new Point(14, 74), AutoSize = true };
        var txtPwd  = new TextBox  { Location = new Point(70, 70), Width = 246, PasswordChar = '●' };
        var chkShow = new CheckBox { Text = "显示密码", Location = new Point(70, 100), AutoSize = true };
        // Here OK carries DialogResult.OK directly, so the click closes the form without a
        // handler, and the text is read after ShowDialog returns but before the finally block
        // disposes the form.
        var btnOk     = new Button { Text = "确定",  DialogResult = DialogResult.OK,
                                     Location = new Point(162, 158), Size = new Size(76, 30) };
        var btnCancel = new Button { Text = "取消",  DialogResult = DialogResult.Cancel,
                                     Location = new Point(246, 158), Size = new Size(76, 30) };

        // '\0' shows plain text; otherwise typed characters are masked with '●'.
        chkShow.CheckedChanged += (s, e) =>
            txtPwd.PasswordChar = chkShow.Checked ? '\0' : '●';

        f.Controls.Add(lbl);  f.Controls.Add(lbl2);  f.Controls.Add(txtPwd);
        f.Controls.Add(chkShow);
        f.Controls.Add(btnOk); f.Controls.Add(btnCancel);
        f.AcceptButton = btnOk;
        f.CancelButton = btnCancel;

        try
        {
            if (f.ShowDialog() == DialogResult.OK)
            {
                // No validation: an empty box still returns true with regCode set to "".
                regCode = txtPwd.Text;
                return true;
            }
            return false;
        }
        finally { f?.Dispose(); }
    }

    // ── Text box with grey hint text ──

    private sealed class HintedBox
    {
        /// <summary>
        /// Exposed so the dialog can add it to its Controls collection; all hint handling is tied
        /// to its Enter and Leave events.
        /// </summary>
        internal readonly TextBox Box;
        private readonly string _hint;
        private readonly Color _normalColor;
        private readonly Color _hintColor = Color.FromArgb(150, 150, 150);
        /// <summary>
        /// Remembered mask that OnEnter applies; it starts masked and is changed only through
        /// SetMask.
        /// </summary>
        private char _mask = '●';
        /// <summary>
        /// True while the box displays the hint rather than user input; Value and SetMask both
        /// depend on it.
        /// </summary>
        private bool _showingHint = true;

        internal HintedBox(Point location, int width, string hint)
        {
            _hint = hint;
            Box = new TextBox { Location = location, Width = width, Text = hint, PasswordChar = '\0' };
            // Captured before the grey hint colour is set, so OnEnter can restore the control's
            // default text colour.
            _normalColor = Box.ForeColor;
            Box.ForeColor = _hintColor;
            Box.Enter += OnEnter;
            Box.Leave += OnLeave;
        }

        /// <summary>
        /// Stores the mask for the next time the box is entered and applies it at once only when
        /// real input is showing.
        /// </summary>
        internal void SetMask(char mask)
        {
            _mask = mask;
            if (!_showingHint)
                Box.PasswordChar = mask;
        }

        internal string Value
        {
            get
            {
                // Guards against returning the placeholder text as if the user had typed it.
                // Example: an untouched box showing its hint returns null, not the hint.
                if (_showingHint)
                    return null;
                return string.IsNullOrEmpty(Box.Text) ? null : Box.Text;
            }
        }

        private void OnEnter(object sender, EventArgs e)
        {
            // The box keeps its text when focus returns while real input is showing; the hint is
            // cleared only on the first entry after being shown.
            if (!_showingHint)
                return;
            _showingHint = false;
            // Clearing the text before applying the mask keeps the hint from ever being shown as
            // mask characters.
            Box.Text = "";
            Box.ForeColor = _normalColor;
            Box.PasswordChar = _mask;
        }

        private void OnLeave(object sender, EventArgs e)
        {
            // Any typed text is kept when focus leaves; only an empty box gets its hint back.
            if (Box.Text.Length > 0)
                return;
            _showingHint = true;
            // Masking is turned off before the hint text is restored so the hint reads as plain
            // grey text, while the stored mask is kept for the next entry.
            Box.PasswordChar = '\0';
            Box.Text = _hint;
            Box.ForeColor = _hintColor;
        }
    }
}
