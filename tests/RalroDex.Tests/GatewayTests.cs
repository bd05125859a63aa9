using System.Text;

namespace RalroDex.Tests;

/// <summary>The gateway's start, registered and running against both stand-ins.</summary>
public class GatewayTests : IClassFixture<FiscalServerFixture>
{
    [Fact]
    public async Task RegisteredGatewayTakesQueuedJobsThroughToDispatch()
    {
        var root = Path.Combine(Path.GetTempPath(), "gateway" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(root);
        // The short fetch, worker and outbox intervals let all three jobs finish within WaitFor's
        // default 20 seconds.
        File.WriteAllText(Path.Combine(root, "config.json"), $$"""
            {"dalvetecApiBaseUrl":"http://127.0.0.1:8097","tfsPort":{{FiscalServerFixture.Port}},"fetchIntervalSeconds":1,"workerPollIntervalMs":100,"outboxPollIntervalMs":100}
            """);
        using var dalvetec = DotnetProcess.StandIn("DalvetecApi", "8097 --user ana@example.com:tajna");
        var gateway = DotnetProcess.Built("RalroDex.Gateway", "RalroDex.Gateway");
        try
        {
            // A rejected login must end with exit code 1 and a successful one with 0.
            using (var wrongPassword = new DotnetProcess(gateway, "register ana@example.com kriva", root))
                Assert.Equal(1, wrongPassword.WaitForExit());
            using (var register = new DotnetProcess(gateway, "register ana@example.com tajna", root))
                Assert.Equal(0, register.WaitForExit());

            using var http = new HttpClient();
            // The third job names fiscalize_receipt but carries no XML, so it is the one expected
            // to fail with INVALID_PAYLOAD.
            foreach (var payload in new[] { WorkerTests.ReceiptPayload, """{"command":"daily_report"}""", """{"command":"fiscalize_receipt"}""" })
                (await http.PostAsync("http://127.0.0.1:8097/stub/jobs", new StringContent(payload, Encoding.UTF8))).EnsureSuccessStatusCode();

            // Empty arguments run the gateway itself rather than a command.
            using var run = new DotnetProcess(gateway, "", root);

            // Waiting for the last job's failure comes first, and the other results are then
            // expected to be in the output already. On timeout, both processes' output is shown.
            Assert.True(dalvetec.WaitFor("dispatchFail {\"jobId\":\"job-3\",\"errorCode\":\"INVALID_PAYLOAD\""), dalvetec.Output + run.Output);
            Assert.Contains("dispatchComplete {\"jobId\":\"job-1\",\"fiscalReceiptNumber\":", dalvetec.Output);
            Assert.Contains("\"receiptTotal\":\"7.50\"", dalvetec.Output);
            Assert.Contains("dispatchComplete {\"jobId\":\"job-2\"", dalvetec.Output);
        }
        finally
        {
            Directory.Delete(root, true);
        }
    }
}
