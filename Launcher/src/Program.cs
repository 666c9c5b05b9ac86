/*
 * Starts the FolderLift PowerShell script from the app subfolder next to the launcher, after
 * checking that the script exists and that FindPwsh can locate a suitable pwsh.exe. The script
 * runs in a separate process with no console window, and the launcher does not wait for it. Exit
 * codes are 2 for a missing script, 1 for no suitable PowerShell, 3 for a failed start and 0
 * otherwise.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

// Kleiner Launcher fuer FolderLift.
// Er sucht nur das auf dem Rechner installierte PowerShell 7 und startet
// neben sich die mitgelieferten Script-Dateien.
internal static class Program
{
    const string Title = "FolderLift";

    [STAThread]
    static int Main()
    {
        string baseDir = AppDomain.CurrentDomain.BaseDirectory;
        string script  = Path.Combine(Path.Combine(baseDir, "app"), "FolderLift.ps1");

        if (!File.Exists(script))
        {
            MessageBox.Show(
                "Die Programmdateien fehlen (app\\FolderLift.ps1).\n\n" +
                "Bitte den kompletten FolderLift-Ordner kopieren, nicht nur die .exe.",
                Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            return 2;
        }

        string pwsh = FindPwsh();
        if (pwsh == null)
        {
            MessageBox.Show(
                "FolderLift benötigt PowerShell 7.4 oder neuer.\n\n" +
                "Installation (einmalig):\n    winget install Microsoft.PowerShell\n\n" +
                "oder https://aka.ms/powershell",
                Title, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return 1;
        }

        // The script path is quoted so that a folder with spaces still reaches -File as one
        // argument.
        ProcessStartInfo psi = new ProcessStartInfo(pwsh,
            "-NoProfile -NoLogo -STA -ExecutionPolicy Bypass -File \"" + script + "\"");
        // CreateNoWindow only takes effect when the shell is not used, so both settings are needed
        // to hide the console.
        psi.UseShellExecute    = false;
        psi.CreateNoWindow     = true;
        // Relative paths inside the script resolve against the launcher folder, not the caller's
        // current directory.
        psi.WorkingDirectory   = baseDir;

        try { Process.Start(psi); }
        catch (Exception ex)
        {
            MessageBox.Show("PowerShell 7 konnte nicht gestartet werden:\n\n" + ex.Message,
                            Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            return 3;
        }

        return 0; // Launcher beendet sich sofort.
    }

    // Typische Installationsorte, sonst: alle auf dem PATH vorkommenden pwsh.exe
    static string FindPwsh()
    {
        List<string> candidates = new List<string>();
        string pf = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
        candidates.Add(Path.Combine(pf, "PowerShell\\7\\pwsh.exe"));
        candidates.Add(Path.Combine(pf, "PowerShell\\7-preview\\pwsh.exe"));

        string path = Environment.GetEnvironmentVariable("PATH") ?? "";
        // Empty segments, such as those from ";;" or a trailing ";", are skipped.
        foreach (string dir in path.Split(';'))
            if (dir.Trim().Length > 0)
                candidates.Add(Path.Combine(dir.Trim(), "pwsh.exe"));

        candidates.Add(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                    "Microsoft\\WindowsApps\\pwsh.exe"));

        foreach (string cand in candidates)
        {
            try
            {
                if (!File.Exists(cand)) continue;
                // WindowsApps-Stub (App Execution Alias) ist ok - wird ueber den alias gestartet.
                if (cand.IndexOf("WindowsApps", StringComparison.OrdinalIgnoreCase) >= 0) return cand;
                FileVersionInfo v = FileVersionInfo.GetVersionInfo(cand);
                int major = v.FileMajorPart, minor = v.FileMinorPart;
                // For example, 7.3 is rejected, while 7.4 and 8.0 are accepted.
                if (major > 7 || (major == 7 && minor >= 4)) return cand;
            }
            catch { }
        }
        // Main treats null as "not installed" and shows the install hint.
        return null;
    }
}
