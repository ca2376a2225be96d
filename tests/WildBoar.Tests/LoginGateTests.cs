using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AlneVia;
using Grasshopper;
using WildBoar;
using Xunit;
using static Canvas;
using static Solver;

/// <summary>The login gate against the stand-in sign-in server, which refuses everyone.</summary>
public class LoginGateTests : IDisposable
{
    private readonly RefusingSignInServer _server = new RefusingSignInServer();

    public LoginGateTests() { Instances.Settings.SetValue("WildBoar:AuthServer", _server.Url); }

    public void Dispose()
    {
        Instances.Settings.DeleteValue("WildBoar:AuthServer");
        _server.Dispose();
    }

    /// <summary>Runs the gate, answering its form with the user name and password; gives what the form said.</summary>
    private static (bool passed, string said) TryGate(string user, string password)
    {
        string said = null;
        bool clicked = false;
        var timer = new Timer { Interval = 100 };
        timer.Tick += (s, e) =>
        {
            LoginForm form = Application.OpenForms.OfType<LoginForm>().FirstOrDefault();
            if (form == null) return;
            var boxes = All(form).OfType<TextBox>().ToList();
            Button login = All(form).OfType<Button>().First(b => b.DialogResult == DialogResult.None);
            Label error = All(form).OfType<Label>().Last();
            if (!clicked)
            {
                boxes[0].Text = user;
                boxes[1].Text = password;
                login.PerformClick();
                clicked = true;
            }
            else if (error.Text.Length > 0 && login.Enabled)
            {
                timer.Stop();
                said = error.Text;
                form.Close();
            }
        };
        timer.Start();
        bool passed = AuthUi.tog(null);
        timer.Stop();
        return (passed, said);
    }

    [Fact]
    public void RefusedCredentialsAreShownAndTheGateStaysShut()
    {
        var (passed, said) = TryGate("someone", "secret");
        Assert.False(passed);
        Assert.Equal(1, _server.Requests);
        Assert.False(string.IsNullOrEmpty(said));

        // The components behind the licence check still refuse.
        var c = new DivideListComponent();
        var doc = new Grasshopper.Kernel.GH_Document();
        doc.AddObject(c, false);
        c.Params.Input[0].GetType().GetMethod("SetPersistentData").Invoke(c.Params.Input[0], new object[] { new object[] { "a", "b" } });
        doc.NewSolution(false);
        Assert.Contains("API Key required", c.RuntimeMessages(Grasshopper.Kernel.GH_RuntimeMessageLevel.Error).Single());
    }

    [Fact]
    public void AnEmptyUserNameIsCaughtInTheForm()
    {
        var (passed, said) = TryGate("", "secret");
        Assert.False(passed);
        Assert.Equal(0, _server.Requests);
        Assert.False(string.IsNullOrEmpty(said));
    }

    [Fact]
    public void TheClientReadsTheServersRefusals()
    {
        AuthResult login = AuthClient2.LoginAsync("someone", "secret", "machine", _server.Url).Result;
        Assert.Equal(AuthStatus.InvalidCredentials, login.Status);
        Assert.StartsWith("sign-in refused", login.ErrorMessage);
        Assert.Equal(AuthStatus.NetworkError, AuthClient2.mus("a.b.c", _server.Url, "machine").Result.Status);
        Assert.Equal(2, _server.Requests);
    }

    [Fact]
    public void TheIntegrityCheckRecordsItsStateWithoutALibrary()
    {
        BuildIntegrity.Verify();
        Assert.Equal(BuildIntegrity.State.Unknown, BuildIntegrity.CurrentState);
        Assert.False(BuildIntegrity.IsVerified);
    }
}
