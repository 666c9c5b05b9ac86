// Stand-in for PowerShell 7 (pwsh.exe), the host program that cannot run app\FolderLift.ps1 here.
// It prints the arguments it was started with and its working directory, and exits 0 when the
// script named after -File exists, else 1.
using System;
using System.IO;

internal static class Program
{
    static int Main(string[] args)
    {
        Console.WriteLine("pwsh stand-in: " + string.Join(" ", args));
        Console.WriteLine("working directory: " + Environment.CurrentDirectory);
        int i = Array.IndexOf(args, "-File");
        return i >= 0 && i + 1 < args.Length && File.Exists(args[i + 1]) ? 0 : 1;
    }
}
