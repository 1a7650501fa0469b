/*
 * Runs the built updater executable under mono against files in a fresh temporary directory to
 * check how it replaces an old program with a new one. Each test writes an old file and, where
 * needed, a shell-script new program that drops a marker file when run. It then calls the updater
 * and checks the file contents, which files exist, whether the marker appears and the printed
 * messages. The directory is deleted on dispose.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Versioning;
using System.Text;
using System.Threading;
using Xunit;

namespace Laser_Diode_Controller_Update.Tests
{
    /// <summary>
    /// Excluded from Windows, since the tests launch mono and set Unix file modes.
    /// </summary>
    [UnsupportedOSPlatform("windows")]
    public class UpdaterTests : IDisposable
    {
        /// <summary>
        /// xUnit creates one instance per test, so each test gets its own directory.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory("updater ").FullName;
        private string OldApp => Path.Combine(_dir, "old.exe");
        private string NewApp => Path.Combine(_dir, "new.exe");
        private string Marker => Path.Combine(_dir, "marker");

        public void Dispose() => Directory.Delete(_dir, true);

        // Starts the updater as Updater.DownloadAndInstallUpdate (Class.cs) does, with the old and
        // new paths; off Windows it runs under mono.
        private string RunUpdater(params string[] args)
        {
            var info = new ProcessStartInfo("mono") { RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8 };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Laser_Diode_Controller_Update.exe"));
            foreach (string arg in args)
                info.ArgumentList.Add(arg);
            // A UTF-8 locale lets the Chinese messages pass intact through the UTF-8 redirected
            // stream.
            info.Environment["LANG"] = "C.UTF-8";
            using Process process = Process.Start(info)!;
            // The output is read to the end before waiting, so a full pipe cannot block the child
            // process.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }

        // The new program: a script that leaves a marker file beside itself when it is started.
        private void WriteNewApp()
        {
            File.WriteAllText(NewApp, "#!/bin/sh\necho started > \"$(dirname \"$0\")/marker\"\n");
            File.SetUnixFileMode(NewApp, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        }

        private static bool WaitFor(string path)
        {
            // Polls at most 50 times at 100 ms each, about five seconds, since the started script
            // may finish after the updater exits.
            for (int i = 0; i < 50 && !File.Exists(path); i++)
                Thread.Sleep(100);
            return File.Exists(path);
        }

        [Fact]
        public void ReplacesReadOnlyOldProgramWithNewAndStartsIt()
        {
            File.WriteAllText(OldApp, "old version");
            // A read-only old file checks that the updater reports that state and still overwrites
            // the file.
            File.SetAttributes(OldApp, FileAttributes.ReadOnly);
            WriteNewApp();
            string script = File.ReadAllText(NewApp);

            string output = RunUpdater(OldApp, NewApp);

            Assert.Contains("文件为只读属性！", output);
            Assert.Equal(script, File.ReadAllText(OldApp));
            Assert.False(File.Exists(NewApp));
            Assert.True(WaitFor(Marker), output);
        }

        [Fact]
        public void AnyArgumentCountOtherThanTwoTouchesNothing()
        {
            File.WriteAllText(OldApp, "old version");
            WriteNewApp();

            // Both one and three arguments must leave both files untouched and start nothing.
            RunUpdater(OldApp);
            RunUpdater(OldApp, NewApp, NewApp);

            Assert.Equal("old version", File.ReadAllText(OldApp));
            Assert.True(File.Exists(NewApp));
            Assert.False(File.Exists(Marker));
        }

        [Fact]
        public void MissingNewProgramLeavesOldDeletedAndReportsIt()
        {
            File.WriteAllText(OldApp, "old version");

            // No new program is written here, so the updater finds it missing after deleting the
            // old file.
            string output = RunUpdater(OldApp, NewApp);

            Assert.False(File.Exists(OldApp));
            Assert.Contains($"{NewApp} 不存在！", output);
            Assert.Contains($"{OldApp} 不存在！", output);
        }
    }
}
