using System;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Reflection;

namespace Galberel.Fiscal.Update
{
    class Program
    {
        /// <summary>
        /// Trailing backslash lets file names be appended by plain concatenation; every path below
        /// is built this way.
        /// </summary>
        static string _workingDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\";
        static string _updateDir = _workingDir + "update\\";

        static void Main(string[] args)
        {
            string parentExe = "";
            if (args.Length > 0)
                parentExe = args[0];

            ReplaceOldFilesWithUpdate(parentExe);
        }

        static void ReplaceOldFilesWithUpdate(string parentExe)
        {
            //check for /update directory
            if (Directory.Exists(_updateDir))
            {
                WaitParentProcessToExit(parentExe);

                //replace root files with /update files
                string[] updateFiles = Directory.GetFiles(_updateDir);
                bool allCopied = true;
                foreach (string updateFile in updateFiles)
                {
                    string updateFileName = Path.GetFileName(updateFile);
                    try
                    {
                        // Copies only top-level files; subfolders of the update folder are not
                        // copied.
                        File.Copy(updateFile, _workingDir + updateFileName, true);
                    }
                    catch (Exception ex)
                    {//something went wrong while trying to overwrite the file. the process is still running, check out other instances and kill them.
                        Console.WriteLine(ex.Message);
                        allCopied = false;
                        // Pauses on each failed file so the message stays visible; the loop then
                        // carries on with the next file, and /update is kept for the next run.
                        Console.ReadKey();
                    }
                }

                 if (!allCopied)
                     return;

                 //delete /update directory
                 Directory.Delete(_updateDir, true);

                 //restart the parent process
                 if (!string.IsNullOrEmpty(parentExe))
                     Process.Start(parentExe);
            }
        }

        static void WaitParentProcessToExit(string parentExe)
        {
            // Matches by name only, so any process with that name, not just the caller, keeps the
            // wait going.
            if (ParentProcessRunning(parentExe))
            {
                Console.WriteLine("Waiting for " + parentExe + " to exit...");

                while (ParentProcessRunning(parentExe))
                {//wait till its terminated
                        Thread.Sleep(500);
                }
            }
        }

        static bool ParentProcessRunning(string parentExe)
        {
            // Process names carry no extension, so "App.exe" must be reduced to "App" to match; an
            // empty argument gives an empty name.
            string parentProcessName = Path.GetFileNameWithoutExtension(_workingDir + parentExe);
            Process[] runningProcesses = Process.GetProcessesByName(parentProcessName);
            return (runningProcesses.Length > 0);
        }
    }
}
