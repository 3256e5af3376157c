/*
 * Applies an update zip to an installed app. It waits for the given parent process to exit,
 * unpacks the zip into a uniquely named temp folder, copies each file over the app folder at the
 * same relative path, then restarts the app and deletes the temp folder and zip. Exit codes are 0
 * for success, 1 for a failed update, 2 for fewer than four arguments and 3 for a non-numeric
 * process id.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading;

internal class Program
{
    private static int Main(string[] args)
    {
        if (args.Length < 4)
        {
            return 2;
        }
        if (!int.TryParse(args[0], out var parentPid)) return 3;
        var zipPath = Path.GetFullPath(args[1]);
        var appDir = Path.GetFullPath(args[2]);
        var exeName = args[3];

        var log = Path.Combine(appDir, "launcher-update.log");
        var stage = Path.Combine(Path.GetTempPath(), "BelteRiaStage_" + Guid.NewGuid().ToString("N"));

        try
        {
            File.AppendAllText(log, $"[{DateTime.Now:O}] Update start\n");
            var parentExited = true;
            try
            {
                // If the process is already gone, GetProcessById throws, the empty catch swallows
                // it and parentExited stays true, so the update goes ahead.
                using var p = Process.GetProcessById(parentPid);
                parentExited = p.WaitForExit(60000);
            }
            catch { }
            // Files still in use by the launcher must not be overwritten.
            if (!parentExited) throw new TimeoutException("Launcher did not exit within 60 s.");

            Thread.Sleep(700);

            Directory.CreateDirectory(stage);

            ZipFile.ExtractToDirectory(zipPath, stage, true);

            // Recreates the staged folder tree, including empty folders that the file loop below
            // would not create.
            foreach (var dir in Directory.GetDirectories(stage, "*", SearchOption.AllDirectories))
            {
                var rel = Path.GetRelativePath(stage, dir);
                Directory.CreateDirectory(Path.Combine(appDir, rel));
            }

            foreach (var file in Directory.GetFiles(stage, "*", SearchOption.AllDirectories))
            {
                var rel = Path.GetRelativePath(stage, file);
                var dest = Path.Combine(appDir, rel);
                Directory.CreateDirectory(Path.GetDirectoryName(dest)!);
                // Existing files are overwritten; app files that are not in the zip are left in
                // place.
                File.Copy(file, dest, true);
            }

            var exePath = Path.Combine(appDir, exeName);
            var psi = new ProcessStartInfo { FileName = exePath, WorkingDirectory = appDir, UseShellExecute = true };
            Process.Start(psi);

            Directory.Delete(stage, true);

            File.Delete(zipPath);

            File.AppendAllText(log, $"[{DateTime.Now:O}] Update success\n");
            return 0;
        }
        catch (Exception ex)
        {
            try
            {
                File.AppendAllText(log, $"[{DateTime.Now:O}] Update failed: {ex}\n");
            }
            catch { }
            // Cleanup is best effort, and the zip is kept when the update fails.
            try { Directory.Delete(stage, true); } catch { }
            return 1;
        }
    }
}
