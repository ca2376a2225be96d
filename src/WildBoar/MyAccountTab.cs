/*
 * Builds the account tab as a user control that holds two full-size panels. One is a logged-out
 * panel with a hint and a login button. The other is a logged-in panel split into account details,
 * password change, update status with download progress, and a clear-cache button. The constructor
 * builds both panels, adds them, then calls RefreshState and RefreshUpdatePanel; OnTabShown
 * repeats those calls and also calls RefreshMeAsync when IsLoggedIn accepts the session from
 * Logger.GetSession. The Build methods only create controls and wire click handlers, storing
 * labels, buttons and text boxes in fields that the refresh and handler methods share, and
 * failures in the constructor and OnTabShown are logged rather than thrown.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WildBoar
{
    /// <summary>
    /// "My Account" tab: shows the cloud session state, account details, the update check and the password change.
    /// - Logged in: account details, update panel, password change and cache clearing.
    /// - Not logged in: a prompt and a button that opens the login window.
    /// </summary>
    public partial class MyAccountTab : UserControl, IManagerTab
    {
        // ──────────────────────────────────────────────────────────
        // UI
        // ──────────────────────────────────────────────────────────
        private Panel _loginPanel;
        private Label _loginHint;

        private Panel _accountPanel;
        /// <summary>
        /// Value labels returned by AddInfoRow, one per account row; _lblSource is not an info row
        /// but sits beside the Logout button.
        /// </summary>
        private Label _lblUsername, _lblCreated, _lblExpires, _lblMachineId, _lblMachines, _lblSource;
        private Button _btnLogout;
        // ── WildBoarEx ───────────────────────────────────────────────────────────────
        private Label _lblCurVersion, _lblUpdateStatus, _lblUpdateNotes;
        private Button _btnCheckUpdate;
        private Button _btnDoUpdate;
        private LinkLabel _lnkIgnore;
        // Download status panel (shows progress + speed while downloading, hidden otherwise)
        private ProgressBar _dlProgress;
        private Label _lblDlSpeed;
        private Panel _dlPanel;

        private bool _busyUpdate;
        private string _updateError;

        // ── Password change panel ───────────────────────────────────────────────────
        private TextBox _oldPwd, _newPwd, _newPwd2;
        private Button _btnChangePwd;
        private Label _pwdStatus;

        private bool _busyMe, _busyPwd;
        private Button _btnClearCache;
        /// <summary>
        /// Static, so one Font object is shared by every instance and by each button and group box;
        /// labels that need other sizes create their own Font instead.
        /// </summary>
        private static readonly Font _font = new Font("Segoe UI", 9F);
        private static readonly Color AccentGreen = Color.FromArgb(35, 157, 77);

        public string Title { get { return "My Account"; } }

        /// <summary>
        /// The control returns itself, so the host receives this same instance on every call rather
        /// than a new one.
        /// </summary>
        public Control CreateContent() { return this; }

        /// <summary>Refreshes the login state and the update panel when the tab is shown; nothing is downloaded here.</summary>
        public void OnTabShown()
        {
            // Any exception from the refresh calls is caught below and logged with its description
            // instead of being passed to the caller.
            try
            {
                // RefreshState and RefreshUpdatePanel run whether or not a session exists; only
                // RefreshMeAsync is gated on IsLoggedIn.
                RefreshState();
                if (IsLoggedIn(Logger.GetSession()))
                {
                    RefreshMeAsync();
                }
                RefreshUpdatePanel();
            }
            catch (Exception ex) { Logger.Log(JoinText(Module1.GetLogMessage<string>(unchecked((2557528120u ^ 158644u) - 3861672016u) ^ 1911734456u), DescribeException(ex))); }
        }

        public MyAccountTab()
        {
            try
            {
                // The build calls assign the UI fields, so they run before RefreshState and
                // RefreshUpdatePanel.
                BuildLoginPanel();
                BuildAccountPanel();
                // Both panels are Fill-docked over the same client area, so what the user sees
                // depends on their Visible state and stacking order, not on layout.
                Controls.Add(_accountPanel);
                Controls.Add(_loginPanel);
                RefreshState();
                RefreshUpdatePanel();
            }
            catch (Exception ex)
            {
                // A failure at any step leaves the control partly built; the error is only logged,
                // so the constructor still returns an instance.
                Logger.Log(JoinText(Module1.GetInitMessage<string>(unchecked(3680222562u - 32309403u) ^ 1591525024u), DescribeException(ex)));
            }
        }

        // ──────────────────────────────────────────────────────────
        // Logged-out panel
        // ──────────────────────────────────────────────────────────
        private void BuildLoginPanel()
        {
            _loginPanel = new Panel { Dock = DockStyle.Fill, Padding = new Padding(20) };

            _loginHint = new Label
            {
                Text = "Not logged in. Open the login/register window to continue.",
                Font = new Font("Segoe UI", 11f),
                ForeColor = Color.Gray,
                Dock = DockStyle.Top,
                Height = 40,
                TextAlign = ContentAlignment.MiddleCenter,
            };

            // Single main entry: login / update
            var btnMain = new Button
            {
                Text = "LOGIN / UPDATE",
                Width = 120, Height = 32,
                Font = _font,
            };
            btnMain.Click += OnLoginClick;

            var rowBtn = new FlowLayoutPanel
            {
                Dock = DockStyle.Top,
                Height = 50,
                FlowDirection = FlowDirection.LeftToRight,
                WrapContents = false,
            };
            // Invisible 220 px spacer that pushes the button to the right, since a FlowLayoutPanel
            // has no centering of its own.
            rowBtn.Controls.Add(new Panel { Width = 220, Height = 1 });
            rowBtn.Controls.Add(btnMain);
            rowBtn.Dock = DockStyle.Top;
            _loginHint.Dock = DockStyle.Top;
            // Top-docked controls are laid out from the last added to the first, so _loginHint,
            // added second, sits at the top with the button row below it.
            _loginPanel.Controls.Add(rowBtn);
            _loginPanel.Controls.Add(_loginHint);
        }

        // ──────────────────────────────────────────────────────────
        // Logged-in panel: left top My Account, right top Update, left bottom Change Password
        // Clear cache button at the bottom right
        // ──────────────────────────────────────────────────────────
        private void BuildAccountPanel()
        {
            _accountPanel = new Panel { Dock = DockStyle.Fill, Padding = new Padding(10) };

            var tl2 = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 2,
                RowCount = 1,
            };
            // Two equal columns: at 800 px wide, each side gets about 400 px before the 4 px inner
            // paddings.
            tl2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
            tl2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));

            // Left = My Account + Change Password
            var leftPanel = new Panel { Dock = DockStyle.Fill, Padding = new Padding(0, 0, 4, 0) };
            // Right = Update + bottom Clear cache
            var rightPanel = new Panel { Dock = DockStyle.Fill, Padding = new Padding(4, 0, 0, 0) };

            tl2.Controls.Add(leftPanel, 0, 0);
            tl2.Controls.Add(rightPanel, 1, 0);
            _accountPanel.Controls.Add(tl2);

            // Left: two stacked groups
            var tlLeft = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 1,
                RowCount = 3,
            };
            tlLeft.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tlLeft.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            // The two AutoSize rows fit the groups to their content; the third takes the 100%
            // remainder, so the groups stay packed at the top.
            tlLeft.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            tlLeft.Controls.Add(BuildAccountGroup(), 0, 0);
            tlLeft.Controls.Add(BuildPasswordGroup(), 0, 1);
            leftPanel.Controls.Add(tlLeft);

            // Right: top Update, bottom Clear cache
            var tlRight = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 1,
                RowCount = 3,
            };
            tlRight.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tlRight.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            // Row 1 absorbs spare height, which pins the 80 px row holding the clear-cache button
            // to the bottom of the right column.
            tlRight.RowStyles.Add(new RowStyle(SizeType.Absolute, 80f));
            tlRight.Controls.Add(BuildUpdateGroup(), 0, 0);
            // Row 1 stays empty and acts as the spacer.
            tlRight.Controls.Add(BuildBottomButtons(), 0, 2);
            rightPanel.Controls.Add(tlRight);
        }

        // Left top group: My Account
        private GroupBox BuildAccountGroup()
        {
            // AutoSize with Dock Top lets the group grow to its table's height while spanning the
            // column width; the other two groups use the same settings.
            var gb = new GroupBox
            {
                Text = "My Account",
                Font = _font,
                Dock = DockStyle.Top,
                AutoSize = true,
                Padding = new Padding(10, 6, 10, 10),
                Margin = new Padding(3, 3, 3, 8),
            };
            var tl = MakeTwoColTable();
            int row = 0;
            // row++ passes the current index and then increments it, so the five info rows land in
            // rows 0 to 4 and row is 5 when the action row is added.
            _lblUsername   = AddInfoRow(tl, row++, "Username:");
            _lblCreated    = AddInfoRow(tl, row++, "Registered:");
            _lblExpires    = AddInfoRow(tl, row++, "Plan Expires:");
            _lblMachineId  = AddInfoRow(tl, row++, "This Machine:");
            _lblMachines   = AddInfoRow(tl, row++, "Bound Machines:");
            var actionRow = new FlowLayoutPanel
            {
                Dock = DockStyle.Top, FlowDirection = FlowDirection.LeftToRight,
                WrapContents = false, AutoSize = true,
            };
            _btnLogout = new Button { Text = "Logout", Width = 90, Height = 26, Font = _font };
            _btnLogout.Click += OnLogoutClick;
            _lblSource = new Label
            {
                Font = new Font("Segoe UI", 8f), ForeColor = Color.Gray,
                AutoSize = true, TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(8, 6, 0, 0),
            };
            actionRow.Controls.Add(_btnLogout);
            actionRow.Controls.Add(_lblSource);
            // The Logout button and source label share row 5, spanning both columns.
            tl.Controls.Add(actionRow, 0, row);
            tl.SetColumnSpan(actionRow, 2);
            gb.Controls.Add(tl);
            return gb;
        }

        // Right top group: Update
        private GroupBox BuildUpdateGroup()
        {
            var gb = new GroupBox
            {
                Text = "Update",
                Font = _font,
                Dock = DockStyle.Top,
                AutoSize = true,
                Padding = new Padding(10, 6, 10, 10),
                Margin = new Padding(3, 3, 3, 8),
            };
            var tl = MakeTwoColTable();
            int row = 0;
            // Rows are filled as 0 Build, 1 Status, 2 button row, 3 Notes caption, 4 notes text, 5
            // download panel; after the info rows, row is advanced by hand.
            _lblCurVersion = AddInfoRow(tl, row++, "Build:");
            _lblUpdateStatus = AddInfoRow(tl, row++, "Status:");

            var updateRow = new FlowLayoutPanel
            {
                Dock = DockStyle.Top, FlowDirection = FlowDirection.LeftToRight,
                WrapContents = true, AutoSize = true,
            };
            _btnCheckUpdate = new Button { Text = "Check", Width = 82, Height = 26, Font = _font };
            _btnCheckUpdate.Click += OnCheckUpdateClick;

            // Starts disabled, so no update can be started from this button until other code
            // enables it.
            _btnDoUpdate = new Button
            {
                Text = "Update Now", Width = 130, Height = 26, Font = _font,
                Enabled = false, BackColor = Color.FromArgb(224, 224, 224),
                ForeColor = Color.White, FlatStyle = FlatStyle.Flat,
            };
            _btnDoUpdate.FlatAppearance.BorderSize = 0;
            _btnDoUpdate.Click += OnDoUpdateClick;

            // Hidden at first; it is wired with Click, which fires for a click anywhere on the
            // label, not only on the link text.
            _lnkIgnore = new LinkLabel
            {
                Text = "Ignore (Allow Next)",
                Font = new Font("Segoe UI", 8f), AutoSize = true,
                Padding = new Padding(6, 5, 0, 0), Visible = false, LinkColor = Color.Gray,
            };
            _lnkIgnore.Click += OnIgnoreVersionClick;
            updateRow.Controls.Add(_btnCheckUpdate);
            updateRow.Controls.Add(_btnDoUpdate);
            updateRow.Controls.Add(_lnkIgnore);

            tl.Controls.Add(updateRow, 0, row);
            tl.SetColumnSpan(updateRow, 2);
            row++;

            tl.Controls.Add(MakeKeyLabel("Notes:"), 0, row);
            row++;
            // Fixed 150 px height with AutoEllipsis, so notes longer than the box are cut off with
            // an ellipsis instead of growing the group; hidden until shown.
            _lblUpdateNotes = new Label
            {
                Font = new Font("Segoe UI", 8.5f),
                ForeColor = Color.DimGray,
                Dock = DockStyle.Top,
                Height = 150,
                AutoEllipsis = true,
                Padding = new Padding(0, 2, 0, 2),
                Visible = false,
            };
            tl.Controls.Add(_lblUpdateNotes, 0, row);
            tl.SetColumnSpan(_lblUpdateNotes, 2);
            row++;

            // Download status panel: progress + speed (hidden by default, shown while downloading)
            _dlPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 40,
                Visible = false,
                Padding = new Padding(0, 2, 0, 2),
            };
            _dlProgress = new ProgressBar
            {
                Dock = DockStyle.Top,
                Height = 14,
                Minimum = 0,
                Maximum = 100,
                Value = 0,
            };
            _lblDlSpeed = new Label
            {
                Font = new Font("Segoe UI", 8f),
                ForeColor = Color.Gray,
                Dock = DockStyle.Top,
                Height = 20,
                AutoEllipsis = true,
                Padding = new Padding(0, 2, 0, 0),
            };
            // Added before the bar, so under reverse docking order the progress bar sits on top
            // and the speed text below it.
            _dlPanel.Controls.Add(_lblDlSpeed);
            _dlPanel.Controls.Add(_dlProgress);
            tl.Controls.Add(_dlPanel, 0, row);
            tl.SetColumnSpan(_dlPanel, 2);

            gb.Controls.Add(tl);
            return gb;
        }

        // Left bottom group: Change Password
        private GroupBox BuildPasswordGroup()
        {
            var gb = new GroupBox
            {
                Text = "Change Password",
                Font = _font,
                Dock = DockStyle.Top,
                AutoSize = true,
                Padding = new Padding(10, 6, 10, 10),
                Margin = new Padding(3, 3, 3, 8),
            };
            var tl = MakeTwoColTable();
            // Rows 0 to 2 hold the three password boxes, and the button row is placed in row 3.
            _oldPwd  = AddPwdRow(tl, 0, "Current Password:");
            _newPwd  = AddPwdRow(tl, 1, "New Password:");
            _newPwd2 = AddPwdRow(tl, 2, "Confirm New:");

            var pwdRowPanel = new FlowLayoutPanel
            {
                Dock = DockStyle.Top, FlowDirection = FlowDirection.LeftToRight,
                WrapContents = false, AutoSize = true,
            };

            _btnChangePwd = new Button { Text = "Change", Width = 100, Height = 28, Font = _font };
            _btnChangePwd.Click += OnChangePassword;

            // MaximumSize caps the width at 380 px while the zero height leaves height free, so
            // long status messages wrap onto more lines instead of widening the row.
            _pwdStatus = new Label
            {
                Font = new Font("Segoe UI", 8f),
                ForeColor = Color.Firebrick,
                AutoSize = true,
                TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(8, 6, 0, 0),
                MaximumSize = new Size(380, 0),
            };
            pwdRowPanel.Controls.Add(_btnChangePwd);
            pwdRowPanel.Controls.Add(_pwdStatus);
            tl.Controls.Add(pwdRowPanel, 0, 3);
            tl.SetColumnSpan(pwdRowPanel, 2);
            gb.Controls.Add(tl);
            return gb;
        }

        // Bottom row: Clear cache button, aligned right
        private Panel BuildBottomButtons()
        {
            // RightToLeft flow puts the first added control at the right edge, which right-aligns
            // the button; the 12 px top padding lowers it within the 80 px row.
            var fp = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                FlowDirection = FlowDirection.RightToLeft,
                WrapContents = false,
                Padding = new Padding(0, 12, 0, 0),
            };
            _btnClearCache = new Button { Text = "Clear cache", Width = 130, Height = 32, Font = _font };
            _btnClearCache.Click += OnClearCacheClick;
            fp.Controls.Add(_btnClearCache);
            return fp;
        }
    }
}
