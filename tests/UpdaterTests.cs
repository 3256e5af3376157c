/*
 * Runs the built BelteRiaUpdater.dll through dotnet, as a separate process, with the launcher's
 * four arguments: launcher pid, package zip, app folder and launcher file name. RunUpdater joins
 * stdout and stderr so that failed assertions can show them. ExitedPid gives the pid of a process
 * that has already ended, so the updater finds no launcher to wait for. One test checks a full
 * update on Unix, where a shell script stands in as the launcher. The other pins the exit codes
 * for bad arguments, a missing package and a launcher that is still running.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Runtime.Versioning;
using Xunit;

namespace BelteRia.Tests;

/// <summary>
/// Runs the built updater as a process, with the four arguments that the launcher passes.
/// </summary>
public class UpdaterTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("BelteRiaUpdaterTest_").FullName;

    public void Dispose() => Directory.Delete(_root, true);

    private static (int ExitCode, string Output) RunUpdater(params string[] args)
    {
        var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "BelteRiaUpdater.dll"));
        foreach (var arg in args)
            psi.ArgumentList.Add(arg);
        using var process = Process.Start(psi)!;
        var output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
        // Up to 120 seconds for the updater to finish, so a hung updater fails the test rather
        // than blocking it.
        Assert.True(process.WaitForExit(120000));
        return (process.ExitCode, output);
    }

    private static string ExitedPid()
    {
        // The Unix true command exits at once, so the returned Id is no longer a live process.
        using var process = Process.Start("true")!;
        process.WaitForExit();
        return process.Id.ToString();
    }

    [Fact]
    [UnsupportedOSPlatform("windows")]
    public void UpdateReplacesFilesAndStartsTheLauncherInItsFolder()
    {
        var appDir = Directory.CreateDirectory(Path.Combine(_root, "app")).FullName;
        File.WriteAllText(Path.Combine(appDir, "BelteRia.dll"), "old");
        var exe = Path.Combine(appDir, "BelteRia.sh");
        // The script writes its working directory to started.txt, relative to that directory, so
        // the file shows where the updater started it.
        File.WriteAllText(exe, "#!/bin/sh\npwd > started.txt\n");
        // The execute bit lets the script be started directly as the launcher.
        File.SetUnixFileMode(exe, File.GetUnixFileMode(exe) | UnixFileMode.UserExecute);
        var zip = Path.Combine(_root, "BelteRia.zip");
        using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
        {
            using (var writer = new StreamWriter(archive.CreateEntry("BelteRia.dll").Open()))
                writer.Write("new");
            // The nested entry checks that subfolders in the package are recreated under appDir.
            using (var writer = new StreamWriter(archive.CreateEntry("updater/BelteRiaUpdater.dll").Open()))
                writer.Write("updater");
        }

        var (exitCode, output) = RunUpdater(ExitedPid(), zip, appDir, "BelteRia.sh");

        Assert.True(exitCode == 0, output);
        Assert.Equal("new", File.ReadAllText(Path.Combine(appDir, "BelteRia.dll")));
        Assert.Equal("updater", File.ReadAllText(Path.Combine(appDir, "updater", "BelteRiaUpdater.dll")));
        Assert.False(File.Exists(zip));
        Assert.Contains("Update success", File.ReadAllText(Path.Combine(appDir, "launcher-update.log")));
        var started = Path.Combine(appDir, "started.txt");
        // The launcher starts after the updater exits, so the loop polls for its output for up to
        // 50 × 100 ms = 5 seconds.
        for (var i = 0; i < 50 && !File.Exists(started); i++)
            Thread.Sleep(100);
        Assert.Equal(appDir, File.ReadAllText(started).Trim());
    }

    [Fact]
    public void BadArgumentsAndMissingPackageFail()
    {
        // With only three arguments and no launcher name, the exit code is 2.
        Assert.Equal(2, RunUpdater("1", "package.zip", _root).ExitCode);
        // A pid that is not a number gives exit code 3.
        Assert.Equal(3, RunUpdater("not-a-pid", "package.zip", _root, "BelteRia.exe").ExitCode);

        // A package that does not exist gives exit code 1, and the failure is logged in the app
        // folder, here _root.
        Assert.Equal(1, RunUpdater(ExitedPid(), Path.Combine(_root, "missing.zip"), _root, "BelteRia.exe").ExitCode);
        Assert.Contains("Update failed", File.ReadAllText(Path.Combine(_root, "launcher-update.log")));

        // The launcher (here, this test's own process) is still running after the wait: nothing is replaced.
        var zip = Path.Combine(_root, "BelteRia.zip");
        using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            archive.CreateEntry("BelteRia.dll");
        // The zip holds one BelteRia.dll entry, so its absence in _root shows nothing was
        // extracted, and the zip is kept.
        Assert.Equal(1, RunUpdater(Environment.ProcessId.ToString(), zip, _root, "BelteRia.exe").ExitCode);
        Assert.False(File.Exists(Path.Combine(_root, "BelteRia.dll")));
        Assert.True(File.Exists(zip));
    }
}
