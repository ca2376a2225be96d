/*
 * A modal login dialog that collects a username and password, sends them to AuthClient2.LoginAsync
 * along with Logger's server URL and app token, and shows any failure inline. It stays open until
 * a login succeeds or the user cancels. On success it fills Result with the session data, logs the
 * outcome and closes with DialogResult.OK, so callers should read Result only after that. The
 * window icon is loaded from resources once and cached in a static field for later instances.
 */
using System;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using WildBoar;

namespace AlneVia
{
    public sealed class LoginForm : Form
    {
        /// <summary>
        /// Set only on a successful login; it stays null when the dialog is cancelled or closed
        /// after failures.
        /// </summary>
        public AuthSessionData Result { get; private set; }

        private readonly TextBox _username;
        private readonly TextBox _password;
        private readonly Label _error;
        private readonly Button _login;
        private readonly Button _cancel;
        /// <summary>
        /// Guards against re-entry while the async login is awaiting. The handler is async void, so
        /// without this a second click or Enter press could start a parallel request.
        /// </summary>
        private bool _busy;
        /// <summary>
        /// A static cache shared by every LoginForm, filled lazily by LoadFormIcon.
        /// </summary>
        private static Icon _formIcon;
        /// <summary>
        /// Resolved once, when the type initializes. It replaces the server's own message whenever
        /// the status is InvalidCredentials.
        /// </summary>
        private static readonly string InvalidCredentialsMessage = Module1.GetErrorText<string>(unchecked(1176874020u + 1801476698u) ^ 1439720576u);

        public LoginForm(string presetUsername, string presetServer)
        {
            Text = Module1.ResolveSnippetText<string>(unchecked(3119262434u - 190598978u) ^ 1987558278u);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            ClientSize = new Size(400, 208);
            Icon = ToolbarController.ToolbarIcon;
            // Overrides the toolbar icon assigned just above. If LoadFormIcon finds no usable
            // resource it returns null, and that null is assigned here.
            Icon = LoadFormIcon();

            var layout = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 2,
                Padding = new Padding(16, 14, 16, 10)
            };
            // A fixed 70px label column, with the remaining width going to the inputs. With a
            // 400px client width and 16px of side padding, that leaves 400 - 32 - 70 = 298px for
            // the text boxes.
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 70));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

            // Rows are username, password, error line, server line (fill) and buttons. The fixed
            // heights 32+32+20+44 plus 14+10 padding total 152, so the fill row gets about 208 -
            // 152 = 56px.
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 32));
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 32));
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 20));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 44));

            // A single 9pt font is shared by the labels, inputs and buttons.
            var font = new Font(Module1.GetDigitsSettingKey<string>(unchecked(2355313658u + 1812965176u) ^ 538952295u ^ 331786628u), 9f);

            layout.Controls.Add(MakeLabel(Module1.GetCopyCheckText<string>(341159018u ^ 1085820946u), font), 0, 0);
            _username = new TextBox { Dock = DockStyle.Fill, Font = font };
            // An empty or null preset falls back to a default text from Module1 rather than
            // leaving the box blank.
            _username.Text = string.IsNullOrEmpty(presetUsername) ? Module1.GetFormatPrefix<string>(4168342748u ^ 2781902836u ^ 2609406379u) : presetUsername;
            layout.Controls.Add(_username, 1, 0);

            layout.Controls.Add(MakeLabel(Module1.ResolveSwitchKey<string>(unchecked(1531398862u + 2449864970u + 3640203675u) ^ 3391027882u), font), 0, 1);
            _password = new TextBox
            {
                Dock = DockStyle.Fill,
                Font = font,
                UseSystemPasswordChar = true
            };
            _password.Text = Module1.ResolveSeparatorTip<string>(unchecked(3973071599u + 2225077264u) ^ 167946006u);
            layout.Controls.Add(_password, 1, 1);

            _error = new Label
            {
                Dock = DockStyle.Fill,
                ForeColor = Color.Firebrick,
                Font = font,
                TextAlign = ContentAlignment.MiddleLeft
            };
            // The error label spans both columns, so long messages use the full width.
            layout.SetColumnSpan(_error, 2);
            layout.Controls.Add(_error, 0, 2);

            var serverLine = new Label
            {
                Text = Module1.GetCopyCheckText<string>(unchecked(2277987181u - 483734430u + 3607634100u + 1494613569u)),
                Dock = DockStyle.Fill,
                ForeColor = Color.Gray,
                Font = new Font(Module1.GetHintFontName<string>(unchecked(4141272405u - 631271763u)), 8f),
                TextAlign = ContentAlignment.MiddleLeft
            };
            layout.SetColumnSpan(serverLine, 2);
            layout.Controls.Add(serverLine, 0, 3);

            // Right-to-left flow places the first-added button, Login, at the far right with
            // Cancel to its left.
            var buttonsPanel = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                FlowDirection = FlowDirection.RightToLeft,
                WrapContents = false
            };
            _login = new Button { Text = Module1.GetLoginText<string>(unchecked(1433552321u + 1145388670u)), Width = 88, Height = 34, Font = font };
            _login.Click += OnLoginClick;
            _cancel = new Button { Text = Module1.ResolveLabel<string>(unchecked(930903115u - 394578236u - 3515134310u + 1559192672u)), DialogResult = DialogResult.Cancel, Width = 88, Height = 34, Font = font };
            buttonsPanel.Controls.Add(_login);
            buttonsPanel.Controls.Add(_cancel);
            layout.SetColumnSpan(buttonsPanel, 2);
            layout.Controls.Add(buttonsPanel, 0, 4);

            Controls.Add(layout);
            // Enter triggers OnLoginClick and Escape maps to the Cancel button's
            // DialogResult.Cancel.
            AcceptButton = _login;
            CancelButton = _cancel;

            Shown += delegate
            {
                try
                {
                    // If the username is already filled in, the caret starts in the password box.
                    // Any focus exception is swallowed so that showing the dialog cannot fail.
                    if (!string.IsNullOrEmpty(_username.Text))
                        _password.Focus();
                    else
                        _username.Focus();
                }
                catch
                {
                }
            };
        }

        /// <summary>
        /// Auto-sized and left-anchored so the label sits vertically centered in its fixed-height
        /// row.
        /// </summary>
        private static Label MakeLabel(string text, Font font)
        {
            var label = new Label();
            label.Text = text;
            label.Font = font;
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Left;
            label.TextAlign = ContentAlignment.MiddleLeft;
            return label;
        }

        private async void OnLoginClick(object sender, EventArgs e)
        {
            if (_busy)
                return;

            // Both fields are trimmed before checking, so input made only of whitespace counts as
            // empty and stops here with a message and focus on that field.
            string username = _username.Text.Trim();
            string password = _password.Text.Trim();
            if (string.IsNullOrEmpty(username))
            {
                _error.Text = Module1.GetUsernameRequiredText<string>(448592635u ^ 2171351756u);
                _username.Focus();
                return;
            }
            if (string.IsNullOrEmpty(password))
            {
                _error.Text = Module1.GetPasswordRequiredText<string>(unchecked(271038339u + 1213914165u) ^ 515340264u ^ 2245794806u);
                _password.Focus();
                return;
            }

            // The busy flag is set and both buttons are disabled before the await. This keeps the
            // dialog from being submitted again or cancelled while the request runs.
            _busy = true;
            _error.Text = string.Empty;
            _login.Text = Module1.GetProgressText<string>(3309475995u ^ 3370136597u);
            _login.Enabled = false;
            _cancel.Enabled = false;

            // The server is read once, so the value used for the request is the same one logged
            // and stored in Result.
            string server = Logger.ServerUrl;
            AuthResult result = null;
            try
            {
                result = await AuthClient2.LoginAsync(username, password, Logger.GetAppToken(), server);
            }
            catch (Exception ex)
            {
                // Any exception is turned into a NetworkError failure whose message is a Module1
                // prefix plus the exception text. Later code therefore only has to deal with a
                // result, which can still be null if LoginAsync returns null.
                result = AuthResult.Fail(AuthStatus.NetworkError, Module1.ResolvePrefixText<string>(unchecked(3092165153u + 2973936380u + 3665142260u)) + ex.Message);
            }

            _busy = false;
            if (result == null || result.Status != AuthStatus.Ok)
            {
                // Message precedence: a Module1 text for a null result, otherwise the server's
                // ErrorMessage. InvalidCredentials then overrides that with the fixed message, and
                // an empty message falls back to a generic Module1 text.
                string msg = result == null ? Module1.GetEmptyResultText<string>(unchecked((1907379901u ^ 3085287903u) - 36285380u)) : result.ErrorMessage;
                if (result != null && result.Status == AuthStatus.InvalidCredentials)
                    msg = InvalidCredentialsMessage;
                _error.Text = string.IsNullOrEmpty(msg) ? Module1.GetFallbackErrorText<string>(unchecked(2216864524u + 1763825540u + 1290141101u + 2014489415u)) : msg;
                _login.Text = Module1.GetLoginText<string>(unchecked(445922485u + 2133018506u));
                _login.Enabled = true;
                _cancel.Enabled = true;
                // The failure log records username, server, status (or a Module1 text when there
                // is no result) and the displayed error, but not the password.
                Logger.Write(string.Concat(new[]
                {
                    Module1.ResolvePrefixText<string>(unchecked(659483064u - 1713501617u + 3038466053u)),
                    username,
                    Module1.ResolveLogSuffix<string>(unchecked(3806455232u + 4013645571u) ^ 1948436148u),
                    server,
                    Module1.GetDigitsSettingKey<string>(unchecked(3857480054u + 2815346611u) ^ 119011681u),
                    result == null ? Module1.ResolveSwitchKey<string>(unchecked(3163564890u + 3797519648u)) : result.Status.ToString(),
                    Module1.GetMessageFieldText<string>(1849072743u ^ 3985987813u),
                    _error.Text
                }));
                // Selecting the password lets the user retype it straight away while the username
                // is kept.
                _password.SelectAll();
                _password.Focus();
                return;
            }

            // LastVerifyUtc is stamped with local UTC time. The username the server returns wins,
            // and the typed one is used only when the server sends an empty value.
            Result = new AuthSessionData
            {
                Token = result.Token,
                ExpiresAtUtc = result.ExpiresAtUtc,
                AccountExpiresAtUtc = result.AccountExpiresAtUtc,
                CadExpiresAtUtc = result.CadExpiresAtUtc,
                LastVerifyUtc = DateTime.UtcNow,
                Username = string.IsNullOrEmpty(result.Username) ? username : result.Username,
                ServerUrl = server
            };
            Logger.Write(
                Module1.GetSuccessLogText<string>(1143082413u ^ 1357629055u) +
                Result.Username +
                Module1.GetServerFieldText<string>(unchecked(2246419931u - 883657125u)) +
                server);
            // DialogResult is set before Close so that ShowDialog returns OK to the caller.
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Returns the cached icon when present. Otherwise it looks up a resource object and
        /// accepts either an Icon directly or a Bitmap converted through an HICON. When the lookup
        /// yields nothing usable or throws, the exception is swallowed and the cache stays null, so
        /// the next call tries again.
        /// </summary>
        private static Icon LoadFormIcon()
        {
            if (_formIcon != null) return _formIcon;
            try
            {
                var iconObj = Properties.Resources.ResourceManager.GetObject(Module1.ResolveSwitchKey<string>(unchecked(3381949827u - 3402140557u - 507020880u - 3699968229u)));
                var pngIcon = iconObj as Icon;
                if (pngIcon != null)
                    _formIcon = pngIcon;
                else
                {
                    var bitmap = iconObj as Bitmap;
                    IntPtr handle;
                    if (bitmap != null)
                    {
                        handle = bitmap.GetHicon();
                        _formIcon = System.Drawing.Icon.FromHandle(handle);
                    }
                }
            }
            catch
            {
            }
            return _formIcon;
        }
    }
}
