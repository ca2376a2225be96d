/*
 * Drives the plug-in's account tab, cache-clearing dialog, update client and disable flag against
 * a local RefusingSignInServer that also serves files from a temporary folder. xUnit builds a new
 * instance for each test, so every test gets its own folder with an updates subfolder, a server on
 * a free port and the WildBoar:AuthServer setting pointed at that server. Dispose clears the
 * stored session, removes the setting, stops the server and deletes the folder. Non-public members
 * are reached by reflection through Field, GetMethod and Token, and the helpers Closing, Answer,
 * Pump and All come from the static Canvas class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AlneVia;
using Grasshopper;
using Grasshopper.GUI;
using WildBoar;
using Xunit;
using static Canvas;

/// <summary>The account tab, cache clearing, the update check and download, and the disable flag, against the stand-in servers.</summary>
public class AccountTests : IDisposable
{
    /// <summary>
    /// A fresh Guid in the name keeps the folders of separate test instances apart.
    /// </summary>
    private readonly string _files = Path.Combine(Path.GetTempPath(), "wb-updates-" + Guid.NewGuid().ToString("N"));
    private readonly RefusingSignInServer _server;

    public AccountTests()
    {
        // Manifest writes updates/manifest.json here, and the server answers a GET for
        // /updates/manifest.json with that file.
        Directory.CreateDirectory(Path.Combine(_files, "updates"));
        _server = new RefusingSignInServer(0, _files);
        Instances.Settings.SetValue("WildBoar:AuthServer", _server.Url);
    }

    public void Dispose()
    {
        Logger.ResetSession();
        Instances.Settings.DeleteValue("WildBoar:AuthServer");
        _server.Dispose();
        Directory.Delete(_files, true);
    }

    /// <summary>
    /// Invokes the non-public static Token method of the plug-in's Module1 type with "#" followed
    /// by the decimal key. The returned strings serve as the cache file names and manifest field
    /// names, so the tests use the same strings the plug-in itself uses.
    /// </summary>
    private static string Token(uint key) =>
        (string)typeof(WB_Component).Assembly.GetType("Module1").GetMethod("Token", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { "#" + key });

    /// <summary>
    /// Reads a non-public instance field by name. A wrong name makes GetField return null and the
    /// call throw, and a wrong T fails the cast.
    /// </summary>
    private static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);

    [Fact]
    public void TheAccountTabOffersTheLoginThenShowsTheAccountChecksPasswordsAndLogsOut()
    {
        Logger.ResetSession();
        var tab = new MyAccountTab();
        // The tab must not show the account panel alone while no session is stored.
        Assert.True(Field<Panel>(tab, "_loginPanel").Visible || !Field<Panel>(tab, "_accountPanel").Visible);
        // The login goes to the refusing server, so no session may be stored afterwards.
        Closing<LoginForm>(() => typeof(MyAccountTab).GetMethod("DoLogin", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tab, null));
        Assert.Null(Logger.LoadSession());

        // A stored session counts only once the native licence library accepts it; that
        // library is not here, so the tab keeps offering the login. Behind the gate the
        // account fields are filled from the session.
        var session = new AuthSessionData { Token = "t", Username = "alice", ServerUrl = _server.Url, ExpiresAtUtc = DateTime.UtcNow.AddDays(1) };
        Logger.StoreSession(session);
        tab = new MyAccountTab();
        Assert.False(Field<Panel>(tab, "_accountPanel").Visible && !Field<Panel>(tab, "_loginPanel").Visible);
        // The second argument is passed as false.
        typeof(MyAccountTab).GetMethod("FillFromCache", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tab, new object[] { session, false });
        Assert.Equal("alice", Field<Label>(tab, "_lblUsername").Text);

        Label status = Field<Label>(tab, "_pwdStatus");
        Button change = Field<Button>(tab, "_btnChangePwd");
        // The protected OnClick is raised by reflection because Button.PerformClick does nothing
        // while the button cannot be selected, and this tab is never shown.
        void Try(string old, string a, string b)
        {
            Field<TextBox>(tab, "_oldPwd").Text = old;
            Field<TextBox>(tab, "_newPwd").Text = a;
            Field<TextBox>(tab, "_newPwd2").Text = b;
            Answer("No", () => typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(change, new object[] { EventArgs.Empty }));
        }
        // The checks come in order: an empty current password is reported first, then mismatched
        // new passwords (abc123 against abc124), then a new password equal to the current one.
        Try("", "abc123", "abc123");
        Assert.Equal(WB_Messages.CurrentPasswordRequired, status.Text);
        Try("old1", "abc123", "abc124");
        Assert.Equal(WB_Messages.PasswordsDoNotMatch, status.Text);
        Try("abc123", "abc123", "abc123");
        Assert.Equal(WB_Messages.NewPasswordSameAsCurrent, status.Text);
        // A new password passes those checks, then the session check refuses it (the session
        // ended, as far as the missing library can tell), and nothing goes to the server.
        int asked = _server.Requests;
        Try("old1", "abc123", "abc123");
        // An unchanged request count shows that no call reached the server.
        Assert.Equal(asked, _server.Requests);

        typeof(MyAccountTab).GetMethod("DoLogout", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tab, null);
        Pump(500);
        // Logging out must leave no stored session behind, and the tab must not fall back to the
        // account panel alone.
        Assert.Null(Logger.LoadSession());
        Assert.False(Field<Panel>(tab, "_accountPanel").Visible && !Field<Panel>(tab, "_loginPanel").Visible);
    }

    [Fact]
    public void ClearingTheCacheDeletesTheTickedFilesAndResetsTheAliases()
    {
        // The dialog's private static CacheDir is read so that the files are written exactly where
        // the dialog deletes them.
        string cache = (string)typeof(ClearCacheDialog).GetField("CacheDir", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        Directory.CreateDirectory(cache);
        string toolbar = Path.Combine(cache, Token(680558165u)), menu = Path.Combine(cache, Token(2722177845u));
        File.WriteAllText(toolbar, "layout");
        File.WriteAllText(menu, "layout");
        // An alias for LoopGen gives the reset something visible to remove.
        AliasManager.SaveAlias("cc", new Anemone.LoopGen().ComponentGuid, "LoopGen");
        var dialog = new ClearCacheDialog();
        // Every checkbox is ticked, so every clearing option runs.
        foreach (CheckBox box in All(dialog).OfType<CheckBox>()) box.Checked = true;
        string said = dialog.Execute();
        Assert.False(File.Exists(toolbar));
        Assert.False(File.Exists(menu));
        Assert.Null(AliasManager.ResolveAliasGuid("cc"));
        Assert.NotEqual("", said);
    }

    /// <summary>
    /// Builds the JSON by plain concatenation without escaping, so values must not contain quotes.
    /// Size is written as a bare number and the package path is fixed at /pkg/WildBoar.gha.
    /// </summary>
    private void Manifest(string version, long size, string sha, string signature) =>
        File.WriteAllText(Path.Combine(_files, "updates", "manifest.json"), "{" + string.Join(",",
            "\"" + Token(1290369761u) + "\":\"" + version + "\"",
            "\"" + Token(193502545u) + "\":\"/pkg/WildBoar.gha\"",
            "\"" + Token(2538537525u) + "\":\"notes\"",
            "\"" + Token(1834461967u) + "\":" + size,
            "\"" + Token(1171919572u) + "\":\"" + sha + "\"",
            "\"" + Token(3676126290u) + "\":\"" + signature + "\"") + "}");

    [Fact]
    public void TheUpdateCheckReadsTheManifestAndTheDownloadRefusesAPackageThatFailsItsChecks()
    {
        UpdateState.Load();
        // A version equal to the running 1.0.0 reads as up to date, so the placeholder size, hash
        // and signature are never checked here.
        Manifest("1.0.0", 1, "00", "AA==");
        Assert.Equal(UpdateClient.CheckStatus.UpToDate, UpdateClient.CheckManifest().Result.Status);

        byte[] package = { 1, 2, 3, 4, 5 };
        string newer = "9.0." + Environment.TickCount % 100000; // newer than the running 1.0.0, and not ignored before
        Directory.CreateDirectory(Path.Combine(_files, "pkg"));
        File.WriteAllBytes(Path.Combine(_files, "pkg", "WildBoar.gha"), package);
        // The hash is computed from the very bytes the server will send, and the size is 5, so
        // only the 256-byte signature can fail.
        Manifest(newer, package.Length, UpdateCrypto.Sha256Hex(package), Convert.ToBase64String(new byte[256]));
        Assert.Equal(UpdateClient.CheckStatus.Available, UpdateClient.CheckManifest().Result.Status);
        Assert.True(UpdateState.ShouldBadgeToolbar);

        // The size and hash pass, the signature does not: nothing is staged.
        long got = 0;
        // The progress callback keeps its first argument, the bytes received so far, which must
        // end at 5.
        UpdateClient.DownloadResult result = UpdateClient.DownloadAndStage((g, t, r) => got = g).Result;
        Assert.Equal(UpdateClient.DownloadStatus.InvalidSignature, result.Status);
        Assert.Equal(package.Length, got);
        Assert.False(File.Exists(UpdateClient.StagingPath));

        // The declared size is now 6 against 5 bytes served. Re-running the check makes the
        // download use this manifest, and the result is reported as HashMismatch.
        Manifest(newer, package.Length + 1, UpdateCrypto.Sha256Hex(package), "AA==");
        UpdateClient.CheckManifest().Wait();
        Assert.Equal(UpdateClient.DownloadStatus.HashMismatch, UpdateClient.DownloadAndStage().Result.Status);

        // Ignoring the offered version and reloading the state must clear the toolbar badge, which
        // shows that the ignore was kept.
        UpdateState.IgnoreCurrent();
        UpdateState.Load();
        Assert.False(UpdateState.ShouldBadgeToolbar);
    }

    [Fact]
    public void WithTheDisableFlagOnlyTheEntryButtonIsInstalled()
    {
        // The finally block turns the flag back off, so later tests see the plug-in enabled.
        WildBoarDisableFlag.Disable();
        try
        {
            Assert.True(WildBoarDisableFlag.IsDisabled);
            var editor = new GH_DocumentEditor();
            int before = editor.CanvasToolbar.Items.Count;
            // The reset lets Install run again even if an earlier test already installed the
            // toolbar.
            ToolbarManager.ResetForGhRestart();
            ToolbarManager.Install();
            Pump(600);
            Assert.Equal(2, editor.CanvasToolbar.Items.Count - before); // the entry button and its separator
            // The separator at index 1 shows that Install puts its two items at the start of the
            // toolbar.
            Assert.IsType<ToolStripSeparator>(editor.CanvasToolbar.Items[1]);
            // Clicking the entry button, the only one installed, must open the login form.
            Assert.True(Closing<LoginForm>(() => editor.CanvasToolbar.Items[0].PerformClick())); // it asks for login
        }
        finally { WildBoarDisableFlag.Enable(); }
        Assert.False(WildBoarDisableFlag.IsDisabled);
    }
}
