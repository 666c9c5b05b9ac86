using System.Diagnostics;
using System.IO;
using Xunit;

public class LauncherTests
{
    // The repository's root, found from the test's output folder.
    static readonly string Root = Path.GetFullPath(Path.Combine(System.AppContext.BaseDirectory, "../../../.."));

    [Fact]
    public void StartsTheFirstPowerShellOfVersion74OrNewerWithTheScript()
    {
        string launcher = Path.Combine(Root, "Launcher/bin/Debug/net48");
        string old = Directory.CreateTempSubdirectory().FullName;
        // A PE file whose version is below 7.4 comes first on PATH and must be passed over.
        File.Copy(typeof(Assert).Assembly.Location, Path.Combine(old, "pwsh.exe"));

        var psi = new ProcessStartInfo("/usr/bin/mono", Path.Combine(launcher, "FolderLift.exe"))
            { RedirectStandardOutput = true, WorkingDirectory = old };
        psi.Environment["PATH"] = old + ";" + Path.Combine(Root, "stubs/pwsh/bin/Debug/net48");
        using var p = Process.Start(psi);
        // Read to the end: the stand-in writes to the same output and may outlive the launcher.
        string output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();

        Assert.Equal(0, p.ExitCode);
        Assert.Contains("-File " + Path.Combine(launcher, "app/FolderLift.ps1"), output);
        Assert.Contains("working directory: " + launcher, output);
    }
}
