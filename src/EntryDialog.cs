/*
 * Shows a fixed-size dialog for editing the alias of one component, identified by its Guid,
 * starting from the alias AliasManager currently maps to it. Every text change runs ValidateAlias,
 * which looks up who owns the typed alias. If a different component owns it, the dialog shows a
 * warning, offers a button that removes that alias from AliasManager, and disables OK. Callers
 * read EnteredText and IsConfirmed after the dialog closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// 컴포넌트 별칭 입력 다이얼로그.
/// 다른 컴포넌트가 이미 사용 중인 별칭이면 경고하고 삭제 버튼을 표시.
/// </summary>
public class EntryDialog : Form
{
    // ── 상태 ──────────────────────────────────────────────────
    private Guid componentId;
    /// <summary>
    /// Used only to build the prompt text at the top of the dialog.
    /// </summary>
    private string componentName;

    // ── UI ────────────────────────────────────────────────────
    private TextBox aliasTextBox;
    private Label messageLabel;
    private Button removeButton;   // [별칭 삭제]
    private Button okButton;   // [확인]
    /// <summary>
    /// Becomes true only through the OK button's Click handler, so closing by Cancel, the window
    /// frame or Escape leaves it false.
    /// </summary>
    private bool isConfirmed = false;

    /// <summary>입력된 별칭 (앞뒤 공백 제거)</summary>
    public string EnteredText => aliasTextBox.Text.Trim();
    public Keys ShortcutKey => Keys.None;
    public bool IsConfirmed { get { return isConfirmed; } private set { isConfirmed = value; } }

    // ── 생성자 ────────────────────────────────────────────────
    public EntryDialog(Guid componentId, string componentName, Keys shortcutKey = Keys.None)
    {
        this.componentId = componentId;
        this.componentName = componentName;
        InitializeUi();
    }

    public EntryDialog(Guid componentId, string componentName)
    {
        this.componentId = componentId;
        this.componentName = componentName;
        InitializeUi();
    }

    // ── UI 구성 ───────────────────────────────────────────────
    private void InitializeUi()
    {
        Text = Module1.ResolveSwitchKey<string>(3427560547u ^ 361628663u);
        MinimizeBox = false;
        MaximizeBox = false;
        StartPosition = FormStartPosition.CenterParent;
        FormBorderStyle = FormBorderStyle.FixedDialog; this.Size = new Size(420, 210);
        Font = new Font(Module1.ResolveSwitchKey<string>(unchecked(2580530774u - 1238864573u - 66644404u + 2221060673u)), 9f);
        KeyPreview = true;
        this.Icon = ToolbarController.ToolbarIcon;
        // The null fallback keeps the Length check on the clear button safe when the component has
        // no alias yet.
        string currentAlias = AliasManager.GetAliasForGuid(componentId) ?? "";

        var label1 = new Label
        {
            Text = Module1.GetFormatPrefix<string>(unchecked(2740855296u + 2946727643u + 2642562055u ^ 1042606679u ^ 1042606679u)) + componentName + Module1.ResolveLabel<string>(unchecked(760175477u - 3520408421u ^ 456561196u)),
            Location = new Point(16, 12),
            AutoSize = true,
            Font = new Font(Module1.nih<string>(unchecked(3373817724u - 468887498u + 1313455678u - 917555165u)), 10f)
        };

        aliasTextBox = new TextBox
        {
            Text = currentAlias,
            Location = new Point(16, 60),
            Width = 340,
            Height = 28,
            Font = new Font(Module1.niz<string>(unchecked((1782253191u ^ 654649980u) - 1248555487u) ^ 790179862u ^ 790179862u), 11f),
            ImeMode = ImeMode.Disable
        };

        messageLabel = new Label
        {
            Location = new Point(16, 95),
            AutoSize = false,
            Size = new Size(380, 24),
            ForeColor = Color.Red,
            Visible = false
        };

        removeButton = new Button
        {
            Text = Module1.nir<string>(unchecked(4074779066u + 4105212235u) ^ 3020715741u ^ 4288733901u ^ 4288733901u),
            Location = new Point(16, 122),
            Width = 100,
            Height = 26,
            Visible = false
        };

        okButton = new Button
        {
            Text = Module1.nit<string>(3627673186u ^ 4120552853u ^ 243011119u ^ 243011119u),
            Location = new Point(220, 125),
            Width = 75,
            Height = 28,
            DialogResult = DialogResult.OK,
            Enabled = true
        };

        var button1 = new Button
        {
            Text = Module1.GetIdentifierText<string>(unchecked((1393109339u ^ 3872373007u) + 1896226916u + 621596210u) ^ 996648260u ^ 996648260u),
            Location = new Point(305, 125),
            Width = 75,
            Height = 28,
            DialogResult = DialogResult.Cancel
        };
        // Clears the text box, and is shown only if the component already had an alias when the
        // dialog opened.
        var button2 = new Button
        {
            Text = Module1.njf<string>(unchecked(2313872452u - 3783653810u - 1724048029u) ^ 3907895881u ^ 3907895881u),
            Location = new Point(16, 154),
            Width = 65,
            Height = 26,
            Visible = currentAlias.Length > 0
        };

        Controls.AddRange(new Control[] { label1, aliasTextBox, messageLabel, removeButton, okButton, button1, button2 });

        // Runs before the handlers below are attached so the first state is set directly. A
        // preloaded alias owned by another component opens with OK disabled and the warning
        // visible.
        ValidateAlias(); // 초기 검증

        aliasTextBox.TextChanged += (sender, e) => ValidateAlias();
        // The OK button also carries DialogResult.OK. This handler additionally records the
        // confirmation that callers check through IsConfirmed.
        okButton.Click += (sender, e) => { IsConfirmed = true; Close(); };
        // Removes whatever alias is typed, which may belong to the other component, then unblocks
        // OK without validating again.
        removeButton.Click += (sender, e) =>
        {
            string alias = aliasTextBox.Text.Trim();
            if (alias.Length > 0)
                AliasManager.RemoveAlias(alias);
            removeButton.Visible = false;
            okButton.Enabled = true;
            messageLabel.Visible = false;
        };

        // Clear raises TextChanged, which already runs ValidateAlias. The empty text then passes
        // validation, and the explicit resets give the same state.
        button2.Click += (sender, e) => { aliasTextBox.Clear(); okButton.Enabled = true; removeButton.Visible = false; messageLabel.Visible = false; };

        // With KeyPreview on, the form receives letter keys before the focused control. This lets
        // A–Z reach the text box from any control.
        this.KeyDown += (sender, e) =>
        {
            if (e.KeyCode >= Keys.A && e.KeyCode <= Keys.Z)
            {
                // Maps the key code to an uppercase letter whatever the Shift state. For example,
                // Keys.C is two past Keys.A, which gives 65 + 2 = 'C'.
                char c = (char)(65 + (e.KeyCode - Keys.A));
                if (!aliasTextBox.Focused) { aliasTextBox.Focus(); aliasTextBox.SelectionStart = aliasTextBox.Text.Length; }
                // Replacing the selection raises TextChanged, so every typed letter is validated at once.
                aliasTextBox.SelectedText = c.ToString();
                // Suppresses the original key press, so the text box does not insert a second,
                // lowercase character.
                e.SuppressKeyPress = true;
            }
        };
    }

    /// <summary>
    /// Keeps the rule that OK is disabled exactly while the trimmed alias is non-empty and resolves
    /// to a Guid other than this component's own.
    /// </summary>
    private void ValidateAlias()
    {
        string alias = aliasTextBox.Text.Trim();
        // An empty alias is always accepted. The code falls through to the reset at the end.
        if (alias.Length != 0)
        {
            Guid? owner = AliasManager.ResolveAliasGuid(alias);
            // An alias that is unowned or already owned by this same component counts as valid.
            if (owner.HasValue && owner.Value != componentId)
            {
                var info = AliasManager.DescribeComponent(owner.Value);
                // Uses fallback text for the owner name when DescribeComponent gives an empty or
                // null first item.
                string ownerName = string.IsNullOrEmpty(info.Item1)
                    ? Module1.ResolveAccessibleName<string>(unchecked(855904390u + 1409441721u + 641787725u) ^ 832353319u)
                    : info.Item1;
                messageLabel.Text = Module1.nka<string>(unchecked(3967885457u + 245752584u)) + alias + Module1.njs<string>(unchecked(1631357948u - 2463734069u)) + ownerName + Module1.GetIdentifierText<string>(unchecked((3478611037u ^ 2171241960u) + 2490755396u ^ 269383956u ^ 269383956u));
                messageLabel.Visible = true;
                removeButton.Visible = true;
                okButton.Enabled = false;
                // Returns early so that the reset below does not undo the warning state.
                return;
            }
        }
        messageLabel.Visible = false;
        removeButton.Visible = false;
        okButton.Enabled = true;
    }
}
