using System;
using System.Diagnostics;
using System.IO;
using Xunit;

/// <summary>The plug-in as the host example loads it from its file.</summary>
public class HostExampleTests
{
    private static Process Start(string arguments)
    {
        string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HostExample.exe");
        bool mono = Type.GetType("Mono.Runtime") != null;
        var info = new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + arguments)
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        return Process.Start(info);
    }

    [Fact]
    public void PluginLoadsAndTheEditorWindowOpens()
    {
        using (Process host = Start(""))
        {
            string line;
            bool open = false;
            while (!open && (line = host.StandardOutput.ReadLine()) != null)
                open = line == "editor open";
            if (!host.HasExited) host.Kill();
            string errors = host.StandardError.ReadToEnd();
            Assert.True(open, errors);
            // The text writer's parameters are bound by hidden member names, so here it alone is
            // left out, and named.
            Assert.Contains("WildBoar.TextWriter not loaded: RuntimeBinderException", errors);
        }
    }

    [Fact]
    public void SolvingAComponentWithoutALicenceReportsTheApiKeyError()
    {
        using (Process host = Start("solve DivideListComponent source=a;b;c;d length=2"))
        {
            string output = host.StandardOutput.ReadToEnd();
            host.WaitForExit();
            Assert.Equal(1, host.ExitCode);
            Assert.Contains("Error: ", output);
            Assert.Contains("API Key required", output);
            Assert.StartsWith("long:" + Environment.NewLine + "short:" + Environment.NewLine, output);
        }
    }
}
