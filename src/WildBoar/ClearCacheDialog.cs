/*
 * Shows a fixed modal dialog of six checkboxes, each naming a group of stored settings, and resets
 * the checked groups when Execute is called. The static constructor first sets the cache folder
 * under the roaming application data path and the shared checkbox font. The instance constructor
 * builds one row per group through AddCheckRow, which assigns the matching checkbox field by
 * comparing titles. After the dialog is shown, the caller invokes Execute. It deletes the chosen
 * files from the cache folder or resets aliases, then returns a summary string.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace WildBoar
{
    public sealed partial class ClearCacheDialog : Form
    {
        /// <summary>
        /// AddCheckRow sets each of these when a row's title matches. Execute reads all six, so
        /// each must be assigned before it runs.
        /// </summary>
        private CheckBox _chkToolbar;
        private CheckBox _chkPluginBar;
        private CheckBox _chkMenu;
        private CheckBox _chkShortcuts;
        private CheckBox _chkMiniFeatures;
        private CheckBox _chkQuickLaunch;
        /// <summary>
        /// Folder in which DeleteIfExists looks for files, set once in the static constructor.
        /// </summary>
        private static readonly string CacheDir;
        private static readonly Font cbFont;

        public ClearCacheDialog()
        {
            // Lets the uint constant arithmetic in the lookup arguments below wrap around instead
            // of being rejected as overflowing.
            unchecked
            {
                var lblInfo = new Label { Text = "Выберите настройки для сброса:", Dock = DockStyle.Top, Padding = new Padding(16, 14, 16, 8), AutoSize = true, Font = cbFont };
                var table = new TableLayoutPanel { Dock = DockStyle.Top, ColumnCount = 1, AutoSize = true, Padding = new Padding(24, 4, 16, 8) };
                // Each title expression here must equal the one AddCheckRow compares against, or
                // that row's checkbox field stays unassigned.
                AddCheckRow(table, Module1.ResolveLogPrefix<string>(unchecked((2908007351u ^ 2911741455u) - 1996327010u) ^ 78853069u ^ 78853069u), "удаляются только панели с WB API");
                AddCheckRow(table, Module1.nie<string>(unchecked((707914415u ^ 3174229171u) + 613731506u - 3056069039u)), "пользовательские панели не затрагиваются");
                AddCheckRow(table, Module1.njj<string>(unchecked(137060696u - 3500098767u + 3198972455u) ^ 703437015u ^ 703437015u), "восстановятся настройки по умолчанию");
                AddCheckRow(table, Module1.GetDigitsSettingKey<string>(unchecked((2630260554u ^ 4070127999u) - 2513987091u) ^ 367631198u ^ 367631198u), "пользовательские клавиши не затрагиваются");
                AddCheckRow(table, Module1.niq<string>(unchecked(886886885u - 1021902559u)), "после сброса скачается актуальная версия");
                AddCheckRow(table, Module1.nir<string>(unchecked(1611808220u - 1238727613u)), "связи типов файлов с плагинами, настроенные вручную");

                // RightToLeft flow puts the first added button, Cancel, at the right edge and OK
                // to its left.
                var panel = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(8, 4, 8, 8), Height = 44 };
                var btnCancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, Width = 80, Height = 30 };
                var btnOk = new Button { Text = "Очистить", DialogResult = DialogResult.OK, Width = 80, Height = 30 };
                // Enter triggers OK and Escape triggers Cancel. Each button's DialogResult closes
                // a modal dialog with that result.
                CancelButton = btnCancel;
                AcceptButton = btnOk;
                panel.Controls.Add(btnCancel);
                panel.Controls.Add(btnOk);
                Controls.Add(lblInfo);
                Controls.Add(table);
                Controls.Add(panel);

                Text = "WildBoar — Сброс настроек";
                Icon = ToolbarController.ToolbarIcon;
                FormBorderStyle = FormBorderStyle.FixedDialog;
                StartPosition = FormStartPosition.CenterParent;
                MinimizeBox = false;
                MaximizeBox = false;
                ShowInTaskbar = false;
                Width = 400;
                Height = 340;
            }
        }

        /// <summary>
        /// Runs the resets for the checked rows in a fixed order and collects a display name for
        /// each. It returns a prefix plus the names joined by a separator, or a separate message
        /// when nothing was selected.
        /// </summary>
        public string Execute()
        {
            var deleted = new System.Collections.Generic.List<string>();
            // DeleteIfExists handles its own errors, so this catch covers the lookups and
            // ResetAliases. If an exception occurs, the remaining groups are skipped, but names
            // already collected are still reported.
            try
            {
                if (_chkToolbar.Checked) { DeleteIfExists(Module1.nki<string>(unchecked((756167817u ^ 3711730642u) - 3349035270u))); deleted.Add(Module1.GetMissingParenMessage<string>(unchecked(808311126u - 1647148332u) ^ 3177061415u ^ 3177061415u)); }
                if (_chkPluginBar.Checked) { DeleteIfExists(Module1.ResolveLaunchText<string>(unchecked(927741506u - 3417257802u))); deleted.Add(Module1.ResolveFallbackKey<string>(unchecked(86103635u - 4045903232u) ^ 2086051391u ^ 1505818604u)); }
                if (_chkMenu.Checked) { DeleteIfExists(Module1.njr<string>(unchecked((210945297u ^ 1839447208u) + 1091545468u))); deleted.Add(Module1.ResolveAccessibleName<string>(unchecked(3115682008u + 285242049u) ^ 3252233040u ^ 223834642u ^ 223834642u)); }
                // This group resets through AliasManager instead of deleting a file from the cache
                // folder.
                if (_chkMiniFeatures.Checked) { AliasManager.ResetAliases(); deleted.Add(Module1.ResolveStateKey<string>(unchecked(1762989783u + 4183186704u - 720063874u) ^ 612954049u)); }
                if (_chkShortcuts.Checked) { DeleteIfExists(Module1.niv<string>(3395899276u ^ 1452708594u ^ 1982143670u ^ 2127943635u ^ 2127943635u)); deleted.Add(Module1.GetDigitsSettingName<string>(unchecked(3510520260u + 1457786379u) ^ 3493968378u)); }
                if (_chkQuickLaunch.Checked)
                {
                    // Uses the same niv lookup as the shortcuts group but with a different
                    // argument.
                    DeleteIfExists(Module1.niv<string>(unchecked((4200633839u ^ 2122747653u) + 1228336428u) ^ 2085761803u ^ 2085761803u));
                    deleted.Add(Module1.GetFormatPrefix<string>(unchecked(3573516470u + 409082035u) ^ 816604641u ^ 816604641u));
                }
            }
            catch { }

            return deleted.Count > 0
                ? ConcatStrings(Module1.nif<string>(unchecked((151629719u ^ 4022101310u) + 3005188722u ^ 2837601898u)), string.Join(Module1.ResolveSeparatorText<string>(unchecked(2803422348u + 4144404145u)), deleted))
                : Module1.nih<string>(unchecked(2822156941u - 1013188884u - 3696821775u));
        }

        /// <summary>
        /// Resolves filename against CacheDir. A missing file or a failed delete is ignored, so the
        /// caller cannot tell whether anything was removed.
        /// </summary>
        private static void DeleteIfExists(string filename)
        {
            string path = Path.Combine(CacheDir, filename);
            try { if (File.Exists(path)) File.Delete(path); } catch { }
        }

        /// <summary>
        /// Builds one two-column row: a fixed 24-pixel column for the checkbox and an auto-sized
        /// column for a gray label showing the title, a separator and the hint. The checkbox is
        /// then stored in the field whose title matches, and a title matching none leaves it
        /// unreachable from Execute.
        /// </summary>
        private void AddCheckRow(TableLayoutPanel table, string title, string hint)
        {
            var b = new CheckBox { AutoSize = true, Font = cbFont, Margin = new Padding(0) };
            var c = new Label { Text = title + Module1.njj<string>(unchecked(926482745u + 52711539u + 4162195499u)) + hint, AutoSize = true, Font = new Font(Module1.nkf<string>(unchecked(44683537u - 2892590921u)), 8.5f), ForeColor = Color.Gray, Padding = new Padding(0, 2, 0, 0) };
            var a = new TableLayoutPanel { AutoSize = true, ColumnCount = 2, Margin = new Padding(0, 2, 0, 2) };
            a.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 24f));
            a.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            a.Controls.Add(b, 0, 0);
            a.Controls.Add(c, 1, 0);
            table.Controls.Add(a);
            if (title == Module1.ResolveLogPrefix<string>(unchecked((2908007351u ^ 2911741455u) - 1996327010u) ^ 78853069u ^ 78853069u)) _chkToolbar = b;
            if (title == Module1.nie<string>(unchecked((707914415u ^ 3174229171u) + 613731506u - 3056069039u))) _chkPluginBar = b;
            if (title == Module1.njj<string>(unchecked(137060696u - 3500098767u + 3198972455u) ^ 703437015u ^ 703437015u)) _chkMenu = b;
            if (title == Module1.GetDigitsSettingKey<string>(unchecked((2630260554u ^ 4070127999u) - 2513987091u) ^ 367631198u ^ 367631198u)) _chkShortcuts = b;
            if (title == Module1.niq<string>(unchecked(886886885u - 1021902559u))) _chkMiniFeatures = b;
            if (title == Module1.nir<string>(unchecked(1611808220u - 1238727613u))) _chkQuickLaunch = b;
        }

        /// <summary>
        /// Runs before any instance is created, so cbFont is ready when the constructor builds its
        /// labels and checkboxes.
        /// </summary>
        static ClearCacheDialog()
        {
            // Two fixed segments under the roaming ApplicationData folder form the cache path.
            CacheDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                Module1.ResolveFallbackKey<string>(unchecked((3661714760u ^ 1547296604u) + 282836705u)), Module1.GetUnknownTokenMessage<string>(unchecked(28171205u - 361780567u) ^ 3738494834u ^ 3738494834u));
            cbFont = new Font(Module1.nif<string>(unchecked(1871681099u - 4104217796u - 1535633584u - 2773277215u)), 9f);
        }
    }
}
