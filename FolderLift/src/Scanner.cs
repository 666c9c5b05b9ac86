using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace FolderLift {

    // What Analyze found under Path; Bytes is the sum of the files' lengths.
    public sealed class FolderStats {
        public string Path;
        public long Files, Folders, Bytes;
    }

    // The file system work behind the window; Background runs it off the UI thread.
    public static class Scanner {

        // Full paths of the immediate subfolders, sorted by name; a missing folder throws.
        public static string[] ListDirectories(string path) {
            string[] dirs = Directory.GetDirectories(path);
            Array.Sort(dirs, StringComparer.CurrentCultureIgnoreCase);
            return dirs;
        }

        public static FolderStats Analyze(string path, CancellationToken token) {
            var stats = new FolderStats { Path = path };
            var root = new DirectoryInfo(path);
            var pending = new Stack<DirectoryInfo>();
            pending.Push(root);
            while (pending.Count > 0) {
                DirectoryInfo dir = pending.Pop();
                FileSystemInfo[] entries;
                // Only the root's own failure is an error; a subfolder that cannot be read is skipped.
                try { entries = dir.GetFileSystemInfos(); }
                catch (Exception) when (dir != root) { continue; }
                foreach (FileSystemInfo e in entries) {
                    token.ThrowIfCancellationRequested();
                    if (e is FileInfo f) { stats.Files++; stats.Bytes += f.Length; continue; }
                    stats.Folders++;
                    // A link to a folder (symbolic link, junction) is counted but not entered, so
                    // that a link loop cannot run forever.
                    if ((e.Attributes & FileAttributes.ReparsePoint) == 0) pending.Push((DirectoryInfo)e);
                }
            }
            return stats;
        }
    }
}
