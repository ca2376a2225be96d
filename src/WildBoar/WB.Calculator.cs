/*
 * Adds a small calculator to the Grasshopper canvas toolbar: an input box, a ":" label and a
 * read-only result box, inserted at toolbar positions 3 to 5. Each edit of the input runs a nested
 * recursive-descent parser and writes the value, formatted to a user-chosen number of decimals
 * kept in Grasshopper settings, into the result box. SetEnabled records the wanted state and calls
 * Show or Hide; Show builds the items through EnsureCreated before inserting them. The items live
 * in static fields, so all callers share one calculator. Clicking the result copies it, and
 * right-clicking the input opens a 0–9 digits menu.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino;

namespace WildBoar
{
    public static partial class ToolbarCalculator
    {
        /// <summary>
        /// Settings key under which the chosen number of decimals is stored and read.
        /// </summary>
        private const string DigitsKey = "WildBoar:CalcDigits";

        /// <summary>
        /// Set before Show/Hide run, so it holds the requested state even when toolbar changes fail
        /// and are swallowed.
        /// </summary>
        private static bool _enabled;

        private static ToolStripTextBox _input;
        private static ToolStripLabel _eq;
        private static ToolStripTextBox _result;
        private static ContextMenuStrip _digitsMenu;

        public static bool Enabled { get => _enabled; }

        public static int Digits
        {
            get
            {
                try
                {
                    // Clamps the stored value into 0..9: a stored 12 reads as 9 and -1 as 0, and
                    // any failure reading settings falls back to 2.
                    return Math.Min(Math.Max(Instances.Settings.GetValue(DigitsKey, 2), 0), 9);
                }
                catch { return 2; }
            }
        }

        public static void SetEnabled(bool enabled)
        {
            _enabled = enabled;
            // Exceptions while changing the toolbar are swallowed, so Enabled can be true while
            // the items are not on the toolbar.
            try
            {
                if (enabled) Show(); else Hide();
            }
            catch { }
        }

        public static bool IsOurs(ToolStripItem item)
        {
            // Compares by reference, so items replaced by EnsureCreated after disposal are no
            // longer recognised.
            return (item != null && (ReferenceEquals(item, _input) || ReferenceEquals(item, _eq) || ReferenceEquals(item, _result)));
        }

        public static ToolStripTextBox InputItem { get => _input; }

        public static ToolStripLabel EqItem { get => _eq; }

        public static ToolStripTextBox ResultItem { get => _result; }

        public static bool IsShown(ToolStrip toolbar)
        {
            // Checks only the input box; the label and result box are assumed to travel with it.
            return (toolbar != null && _input != null && toolbar.Items.Contains(_input));
        }

        /// <summary>
        /// Recreates each item on its own when it is null or disposed and keeps the others.
        /// </summary>
        private static void EnsureCreated()
        {
            if (_input == null || _input.IsDisposed)
            {
                ToolStripTextBox inTb = new ToolStripTextBox();
                inTb.AutoSize = false;
                inTb.Width = 108;
                inTb.ToolTipText = "Expression (e.g. 1/3+sqrt(2))";
                inTb.BorderStyle = BorderStyle.FixedSingle;
                inTb.TextBox.TextAlign = HorizontalAlignment.Right;
                // Re-evaluates on every keystroke, so the result tracks the input live.
                inTb.TextChanged += delegate { Evaluate(); };
                // Builds a new digits menu with each new input box, replacing the shared
                // _digitsMenu field.
                inTb.TextBox.ContextMenuStrip = BuildDigitsMenu();
                _input = inTb;
            }

            if (_result == null || _result.IsDisposed)
            {
                ToolStripTextBox outTb = new ToolStripTextBox();
                outTb.AutoSize = false;
                outTb.Width = 63;
                outTb.ReadOnly = true;
                outTb.BorderStyle = BorderStyle.FixedSingle;
                outTb.ToolTipText = "Result (click to copy)";
                outTb.BackColor = SystemColors.Window;
                outTb.TextBox.Cursor = Cursors.Hand;
                // Handler sits on the inner TextBox because a click there does not raise the
                // ToolStrip item's own Click.
                outTb.TextBox.Click += delegate { CopyResult(); };
                _result = outTb;
            }

            if (_eq == null || _eq.IsDisposed)
            {
                ToolStripLabel eqLbl = new ToolStripLabel();
                eqLbl.Text = ":";
                eqLbl.ToolTipText = "Calculator";
                _eq = eqLbl;
            }
        }

        private static void CopyResult()
        {
            try
            {
                string t = (_result.Text ?? "").Trim();
                // Nothing is copied when the result is blank or equals the text returned by
                // Module1.GetCopyCheckText.
                if ((t.Length == 0 || t == Module1.GetCopyCheckText<string>(unchecked(3576748360u + 1934047994u) ^ 4068271918u))) { return; }
                // Selecting the text gives visible feedback that the copy happened.
                _result.TextBox.SelectAll();
                Clipboard.SetText(t);
            }
            catch { }
        }

        private static ContextMenuStrip BuildDigitsMenu()
        {
            _digitsMenu = new ContextMenuStrip();
            for (int d = 0; d <= 9; d++)
            {
                // The for-loop variable is shared by every closure, so each handler captures its
                // own copy; without it every item would store the value left after the loop.
                int i = d;
                ToolStripMenuItem mi = new ToolStripMenuItem(i.ToString());
                mi.CheckOnClick = false;
                mi.Click += delegate
                {
                    try
                    {
                        // A failed write is ignored; the check marks and result still refresh from
                        // whatever Digits then reads.
                        Instances.Settings.SetValue(DigitsKey, i);
                    }
                    catch { }
                    RefreshDigitsCheck();
                    Evaluate();
                };
                _digitsMenu.Items.Add(mi);
            }
            _digitsMenu.Opening += delegate { RefreshDigitsCheck(); };
            return _digitsMenu;
        }

        private static void RefreshDigitsCheck()
        {
            // Relies on item index equalling the digit, which holds because items are added in
            // order 0 to 9.
            int cur = Digits;
            for (int idx = 0; idx < _digitsMenu.Items.Count; idx++)
            {
                ((ToolStripMenuItem) _digitsMenu.Items[idx]).Checked = (idx == cur);
            }
        }

        private static void Show()
        {
            EnsureCreated();
            ToolStrip canvasToolbar = ToolbarManager.GetCanvasToolbar();
            // A missing or disposed toolbar leaves the items uninserted while _enabled stays true.
            if (canvasToolbar == null || IsToolbarDisposed(canvasToolbar)) return;
            // Testing only the input box prevents inserting the three items twice on repeated
            // calls.
            if (!canvasToolbar.Items.Contains(_input))
            {
                // Fixed indices need at least three existing items; otherwise Insert throws and
                // SetEnabled swallows it.
                canvasToolbar.Items.Insert(3, _input);
                canvasToolbar.Items.Insert(4, _eq);
                canvasToolbar.Items.Insert(5, _result);
            }
            Evaluate();
        }

        private static void Hide()
        {
            // Items are only removed, not disposed, so a later Show reinserts the same instances.
            ToolStrip canvasToolbar = ToolbarManager.GetCanvasToolbar();
            if (canvasToolbar != null && !IsToolbarDisposed(canvasToolbar))
            {
                if (_input != null && canvasToolbar.Items.Contains(_input))
                {
                    canvasToolbar.Items.Remove(_input);
                }
                if (_eq != null && canvasToolbar.Items.Contains(_eq))
                {
                    canvasToolbar.Items.Remove(_eq);
                }
                if (_result != null && canvasToolbar.Items.Contains(_result))
                {
                    canvasToolbar.Items.Remove(_result);
                }
            }
        }

        private static void Evaluate()
        {
            if ((_result == null)) return;
            try
            {
                string src = (_input.Text ?? "").Trim();
                // Empty input clears the result and greys it rather than showing an error.
                if ((src.Length == 0)) { _result.Text = ""; _result.ForeColor = SystemColors.GrayText; return; }
                double? v = ExpressionParser.TryEvaluate(src);
                if ((v.HasValue) && !double.IsNaN(v.Value) && !double.IsInfinity(v.Value))
                {
                    // Uses the "N" format with invariant culture: with 2 digits, 1/3 shows "0.33"
                    // and 1234.5 shows "1,234.50".
                    _result.Text = v.Value.ToString(("N" + Digits.ToString()), CultureInfo.InvariantCulture);
                    _result.ForeColor = SystemColors.WindowText;
                }
                else
                {
                    // Parse failures, NaN and infinities (such as 1/0) show "?" in red.
                    _result.Text = "?";
                    _result.ForeColor = Color.Firebrick;
                }
            }
            catch
            {
                // Any other exception, including a null input box, shows "X".
                _result.Text = "X";
                _result.ForeColor = Color.Firebrick;
            }
        }

        private static partial class ExpressionParser
        {
            public static double? TryEvaluate(string s)
            {
                double? result = null;
                try
                {
                    Parser p = new Parser(s);
                    double v = p.ParseExpr();
                    p.SkipWs();
                    // Trailing text makes the whole parse fail: "2 3" parses 2, stops before 3,
                    // and returns null.
                    result = (p.End ? new double?(v) : default(double?));
                    return result;
                }
                catch { return result; }
            }

            private sealed partial class Parser
            {
                private readonly string _s;
                /// <summary>
                /// Cursor into _s shared by all parse methods; each consumes characters and leaves
                /// it past what it read.
                /// </summary>
                private int _i;

                public Parser(string s)
                {
                    _s = (s ?? "");
                    _i = 0;
                }

                public bool End
                {
                    get { return _i >= _s.Length; }
                }

                public void SkipWs()
                {
                    // Only the space character is skipped; a tab is not whitespace here and ends
                    // parsing.
                    while (!End && _s[_i] == ' ') { _i++; }
                }

                /// <summary>
                /// Lowest precedence level, left-associative: "8-3-2" gives (8-3)-2 = 3.
                /// </summary>
                public double ParseExpr()
                {
                    double value = ParseTerm();
                    while (true)
                    {
                        SkipWs();
                        if (End) { return value; }
                        char c = _s[_i];
                        if ((c != '+' && c != '-')) { return value; }
                        _i++;
                        if ((c == '+')) { value += ParseTerm(); } else { value -= ParseTerm(); }
                    }
                }

                /// <summary>
                /// '%' is the C# remainder, whose sign follows the dividend: -7 % 3 gives -1.
                /// </summary>
                private double ParseTerm()
                {
                    double value = ParseFactor();
                    while (true)
                    {
                        SkipWs();
                        if (End) { return value; }
                        char c = _s[_i];
                        if ((c != '*' && c != '/' && c != '%')) { return value; }
                        _i++;
                        switch (c)
                        {
                            case '*':
                                value *= ParseFactor();
                                break;
                            case '/':
                                value /= ParseFactor();
                                break;
                            default:
                                value %= ParseFactor();
                                break;
                        }
                    }
                }

                /// <summary>
                /// The loop always returns in its first pass; recursion into ParseFactor makes '^'
                /// right-associative, so 2^3^2 = 2^9 = 512.
                /// </summary>
                private double ParseFactor()
                {
                    double b = ParseUnary();
                    while (true)
                    {
                        SkipWs();
                        if (End) { return b; }
                        if ((_s[_i] != '^')) { return b; }
                        _i++;
                        return Math.Pow(b, ParseFactor());
                    }
                }

                /// <summary>
                /// A sign applies to a whole factor, so "-2^2" gives -(2^2) = -4, "--3" gives 3 and
                /// "2^-1" gives 0.5.
                /// </summary>
                private double ParseUnary()
                {
                    SkipWs();
                    if ((End || (_s[_i] != '-' & _s[_i] != '+'))) { return ParsePrimary(); }
                    _i++;
                    if (((_s[_i - 1] == '-'))) { return -ParseFactor(); } else { return ParseFactor(); }
                }

                private double ParsePrimary()
                {
                    SkipWs();
                    if (End)
                    {
                        // Reached when an operand is expected but input has ended, such as "3+".
                        throw new FormatException(Module1.GetFormatPrefix<string>(unchecked((2886201138u ^ 3071946569u) - 2168662696u + 3593912613u)));
                    }

                    if (_s[_i] == '(')
                    {
                        _i++;
                        double inner = ParseExpr();
                        SkipWs();
                        // An unclosed group such as "(1+2" raises the missing-parenthesis error.
                        if (End || _s[_i] != ')')
                        {
                            throw new FormatException(Module1.GetMissingParenMessage<string>(unchecked(773925701u - 620089950u - 835938216u)));
                        }
                        _i++;
                        return inner;
                    }

                    if (char.IsLetter(_s[_i]))
                    {
                        int nameStart = _i;
                        while (!End && char.IsLetter(_s[_i])) { _i++; }
                        // Reads a run of letters and lowercases it, so names match
                        // case-insensitively.
                        string text = _s.Substring(nameStart, _i - nameStart).ToLowerInvariant();
                        // The two names compared here come from Module1 and map to the constants π
                        // and e.
                        if (text == Module1.GetIdentifierText<string>(unchecked(2636218875u + 3314869121u) ^ 1300689529u))
                        {
                            return 3.141592653589793;
                        }
                        if (text == Module1.GetLabelText<string>(unchecked(3391873357u + 4183406862u + 1741891985u) ^ 2763151591u))
                        {
                            return 2.718281828459045;
                        }
                        // Any other letter run, including one followed by "(", is rejected.
                        throw new FormatException(ConcatText("Unknown identifier: ", text));
                    }

                    // Scans a number: digits, at most one dot before any exponent, and an 'e' only
                    // after some characters and only when followed by a sign or digit; "1.5e-3" is
                    // taken whole, while "2e" stops after "2".
                    int start = _i;
                    bool seenDot = false;
                    bool seenExp = false;
                    while (!End)
                    {
                        char c = _s[_i];
                        if (char.IsDigit(c)) { _i++; continue; }
                        if (c == '.' && !seenDot && !seenExp) { seenDot = true; _i++; continue; }
                        if ((c == 'e' || c == 'E') && !seenExp && _i > start)
                        {
                            if (_i + 1 < _s.Length && (_s[_i + 1] == '+' || _s[_i + 1] == '-'))
                            {
                                seenExp = true;
                                _i += 2;
                                continue;
                            }
                            if (_i + 1 < _s.Length && char.IsDigit(_s[_i + 1]))
                            {
                                seenExp = true;
                                _i++;
                                continue;
                            }
                        }
                        break;
                    }

                    // Nothing consumed, e.g. input starting with '*' or ')'.
                    if (_i == start)
                    {
                        throw new FormatException("Unexpected token");
                    }

                    double num;
                    // Invariant culture keeps '.' as the decimal separator whatever the system
                    // locale; text like "." or "2e+" fails here and throws.
                    if (double.TryParse(_s.Substring(start, _i - start), NumberStyles.Float, CultureInfo.InvariantCulture, out num))
                    {
                        return num;
                    }
                    throw new FormatException(Module1.GetParseErrorMessage<string>(unchecked((152499380u ^ 2282626565u ^ 4142327425u) + 3598958586u)));
                }
            }
        }
    }
}
