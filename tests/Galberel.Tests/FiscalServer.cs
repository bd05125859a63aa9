using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Galberel.Tests
{
    /// <summary>Runs the fiscal-server stand-in (stubs/GalberelFiscalServer) on a port for the tests.</summary>
    public class FiscalServer : IDisposable
    {
        public const int DefaultPort = 8085;
        readonly Process _process;
        readonly System.Text.StringBuilder _output = new System.Text.StringBuilder();

        public FiscalServer(int port, string arguments)
        {
            string dll = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(FiscalServer).Assembly.Location),
                "../../../../../stubs/GalberelFiscalServer/bin/Debug/net10.0/GalberelFiscalServer.dll"));
            var info = new ProcessStartInfo("dotnet", "\"" + dll + "\" " + port + " " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            _process = Process.Start(info);
            string first = _process.StandardOutput.ReadLine();
            Assert.Contains("listening", first);
            new System.Threading.Thread(ReadOutput) { IsBackground = true }.Start();
        }

        /// <summary>
        /// What the stand-in has printed: one line per request, and the texts it prints. The stand-in prints
        /// before it answers, but the lines reach this process through a pipe and a reader thread, so this
        /// waits until nothing more has come for a moment.
        /// </summary>
        public string Output
        {
            get
            {
                for (string seen = null; ; System.Threading.Thread.Sleep(100))
                {
                    string now;
                    lock (_output) now = _output.ToString();
                    if (now == seen)
                        return now;
                    seen = now;
                }
            }
        }

        void ReadOutput()
        {
            string line;
            while ((line = _process.StandardOutput.ReadLine()) != null)
                lock (_output) _output.AppendLine(line);
        }

        public void Dispose()
        {
            _process.Kill();
            _process.WaitForExit();
            _process.Dispose();
        }
    }

    /// <summary>The stand-in on port 8085, where the programs look for it, shared by the tests of one collection.</summary>
    public sealed class DefaultFiscalServer : FiscalServer
    {
        public DefaultFiscalServer() : base(DefaultPort, "")
        {
        }
    }

    [CollectionDefinition("fiscal server")]
    public class FiscalServerCollection : ICollectionFixture<DefaultFiscalServer>
    {
    }
}
