/*
 * Runs the updater executable under mono in a fresh temporary folder that holds a copy of it and
 * an app.txt reading "old", then checks what the folder holds afterwards. Each test sets up an
 * "update" subfolder, or leaves it out, before calling RunUpdater. The assertions show the
 * expected behaviour: files in the subfolder overwrite or join the folder's files, the subfolder
 * is removed only when every copy succeeds, and nothing changes when there is no subfolder.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Galberel.Tests
{
    public class UpdateTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "upd" + Guid.NewGuid().ToString("N"));

        public UpdateTests()
        {
            Directory.CreateDirectory(_dir);
            string exe = "Galberel.Fiscal.Update.exe";
            // The updater is copied from the folder of the assembly that defines FiscalServer, so
            // the test build's output folder must contain it.
            File.Copy(Path.Combine(Path.GetDirectoryName(typeof(FiscalServer).Assembly.Location), exe), Path.Combine(_dir, exe));
            File.WriteAllText(Path.Combine(_dir, "app.txt"), "old");
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        void RunUpdater()
        {
            var info = new ProcessStartInfo("mono", "Galberel.Fiscal.Update.exe")
            {
                WorkingDirectory = _dir,
                UseShellExecute = false,
                RedirectStandardInput = true
            };
            // The MONO_IOMAP setting is placed only in the child's environment, so the test
            // process itself is unaffected.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(info))
            {
                // Closing standard input means any read the updater makes ends at once rather than
                // waiting. The process then gets 30 seconds to exit before the test fails.
                process.StandardInput.Close();
                Assert.True(process.WaitForExit(30000));
            }
        }

        [Fact]
        public void ReplacesFilesFromUpdateFolderAndRemovesIt()
        {
            string update = Path.Combine(_dir, "update");
            Directory.CreateDirectory(update);
            File.WriteAllText(Path.Combine(update, "app.txt"), "new");
            File.WriteAllText(Path.Combine(update, "added.txt"), "added");

            RunUpdater();

            Assert.Equal("new", File.ReadAllText(Path.Combine(_dir, "app.txt")));
            Assert.Equal("added", File.ReadAllText(Path.Combine(_dir, "added.txt")));
            Assert.False(Directory.Exists(update));
        }

        [Fact]
        public void KeepsUpdateFolderWhenAFileCannotBeCopied()
        {
            string update = Path.Combine(_dir, "update");
            Directory.CreateDirectory(update);
            File.WriteAllText(Path.Combine(update, "app.txt"), "new");
            File.Delete(Path.Combine(_dir, "app.txt"));
            // Replaces app.txt with a symbolic link whose target does not exist, so writing the
            // new app.txt over it is expected to fail.
            Process.Start("ln", "-s missing/app.txt " + Path.Combine(_dir, "app.txt")).WaitForExit();

            RunUpdater();

            // A failed copy must leave the update folder and its file in place, so a later run can
            // try again.
            Assert.Equal("new", File.ReadAllText(Path.Combine(update, "app.txt")));
        }

        [Fact]
        public void DoesNothingWithoutUpdateFolder()
        {
            RunUpdater();

            Assert.Equal("old", File.ReadAllText(Path.Combine(_dir, "app.txt")));
            // Two files means only app.txt and the copied updater remain, so nothing was added.
            Assert.Equal(2, Directory.GetFiles(_dir).Length);
        }
    }
}
