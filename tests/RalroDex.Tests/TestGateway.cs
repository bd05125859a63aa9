using System.Diagnostics;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using RalroDex.Core;
using RalroDex.Core.Remote;
using RalroDex.Device.TorneDor;
using RalroDex.Infrastructure;
using RalroDex.Infrastructure.Config;
using RalroDex.Infrastructure.Secrets;
using RalroDex.Shared;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalroDex.Tests;

/// <summary>
/// The gateway's services as AddRalroDexInfrastructure and AddTorneDorDevice compose them, on a
/// temporary data root with a bound device, the remote queue replaced by <see cref="FakeRemoteQueue"/>.
/// </summary>
public sealed class TestGateway : IDisposable
{
    /// <summary>
    /// The same id appears in DevicesClientTests' fake registry reply, so the two must stay equal.
    /// </summary>
    public static readonly Guid DeviceGuid = Guid.Parse("6f1c2d3e-4b5a-4c6d-8e7f-901234567890");

    public TestGateway(int tfsPort, Action<IServiceCollection>? configure = null)
    {
        Root = Path.Combine(Path.GetTempPath(), "ralrodex" + Guid.NewGuid().ToString("N"));
        // The root must be set before the settings provider is created, and the cache cleared, or
        // settings from an earlier test's root would be reused.
        GatewayPaths.SetRootDirectoryForTests(Root);
        FileGatewaySettingsProvider.ResetCache();
        var settings = new FileGatewaySettingsProvider();
        var s = settings.GetCurrent();
        s.DeviceId = DeviceGuid.ToString();
        s.DalvetecApiBaseUrl = "http://127.0.0.1:9";
        s.TfsPort = tfsPort;
        settings.Save(s);
        // Saving the key envelope for the same device id makes the gateway count as bound.
        new DpapiSecretStore().SaveEnvelope(new DeviceApiKeyEnvelope(DeviceGuid, Guid.NewGuid(), "device-key"));

        var services = new ServiceCollection().AddLogging().AddRalroDexInfrastructure().AddTorneDorDevice();
        // Registered after the infrastructure services, so resolving IRemoteQueueClient gives this
        // instance. Remote is already set because property initializers run before the constructor
        // body.
        services.AddSingleton<IRemoteQueueClient>(Remote);
        // The test's own registrations come last, so they override the defaults.
        configure?.Invoke(services);
        Services = services.BuildServiceProvider();
    }

    public string Root { get; }
    public ServiceProvider Services { get; }
    public FakeRemoteQueue Remote { get; } = new();
    /// <summary>
    /// Read fresh on every access, so changes saved through the provider are seen.
    /// </summary>
    public GatewaySettings Settings => Get<IGatewaySettingsProvider>().GetCurrent();
    public string DeviceId => DeviceGuid.ToString();

    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    public void Dispose()
    {
        Services.Dispose();
        // Pooled SQLite connections are cleared so their files are released before the folder is
        // deleted.
        SqliteConnection.ClearAllPools();
        GatewayPaths.SetRootDirectoryForTests(null);
        FileGatewaySettingsProvider.ResetCache();
        Directory.Delete(Root, true);
    }
}

/// <summary>The remote queue as the tests set it: the jobs it offers, whether it accepts reports, and every call.</summary>
public sealed class FakeRemoteQueue : IRemoteQueueClient
{
    public List<RemoteJobDto> Offer { get; } = [];
    public bool Accept { get; set; } = true;
    public bool RejectKey { get; set; }
    public List<(string Kind, string RemoteJobId, string Key, object? Body)> Calls { get; } = [];

    /// <summary>
    /// Returns a copy of Offer every time and ignores the device id and limit, so the same jobs are
    /// offered again on each fetch.
    /// </summary>
    public Task<IReadOnlyList<RemoteJobDto>> AcquireJobsAsync(string deviceId, int limit, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<RemoteJobDto>>(Offer.ToList());

    public Task<bool> PostStartAsync(string remoteJobId, string idempotencyKey, CancellationToken cancellationToken = default)
        => Record("start", remoteJobId, idempotencyKey, null);

    public Task<bool> PostCompleteAsync(string remoteJobId, string idempotencyKey, RemoteCompleteBody body, CancellationToken cancellationToken = default)
        => Record("complete", remoteJobId, idempotencyKey, body);

    public Task<bool> PostFailAsync(string remoteJobId, string idempotencyKey, RemoteFailBody body, CancellationToken cancellationToken = default)
        => Record("fail", remoteJobId, idempotencyKey, body);

    public Task<bool> PingAsync(CancellationToken cancellationToken = default) => Task.FromResult(true);

    /// <summary>
    /// With RejectKey set, every report throws before it is recorded. Otherwise the call is logged
    /// and Accept is returned as the server's answer.
    /// </summary>
    private Task<bool> Record(string kind, string remoteJobId, string key, object? body)
    {
        if (RejectKey)
            throw new RalroDex.Infrastructure.Auth.DeviceApiKeyUnauthorizedException("rejected");
        Calls.Add((kind, remoteJobId, key, body));
        return Task.FromResult(Accept);
    }
}

/// <summary>The fiscal-server stand-in (stubs/GalberelFiscalServer) on its own port.</summary>
public sealed class FiscalServerFixture : IDisposable
{
    public const int Port = 8095;
    private readonly DotnetProcess _process = DotnetProcess.StandIn("GalberelFiscalServer", Port.ToString());

    public void Dispose() => _process.Dispose();
}

/// <summary>A program of this repository run with dotnet, its output collected.</summary>
public sealed class DotnetProcess : IDisposable
{
    private readonly Process _process;
    private readonly System.Text.StringBuilder _output = new();

    public DotnetProcess(string dll, string arguments, string? dataRoot = null)
    {
        // The data root is passed only through the child's environment, so each gateway run sees
        // its own folder.
        var info = new ProcessStartInfo("dotnet", $"\"{dll}\" {arguments}") { RedirectStandardOutput = true };
        if (dataRoot is not null)
            info.Environment[GatewayPaths.DataRootEnvironmentVariable] = dataRoot;
        _process = Process.Start(info)!;
        // A background thread copies output lines under the lock. This keeps the redirected output
        // from filling up, and it does not hold the test process open.
        new Thread(() =>
        {
            while (_process.StandardOutput.ReadLine() is { } line)
                lock (_output) _output.AppendLine(line);
        }) { IsBackground = true }.Start();
    }

    public string Output
    {
        get { lock (_output) return _output.ToString(); }
    }

    /// <summary>A stand-in of stubs/, once it listens.</summary>
    public static DotnetProcess StandIn(string name, string arguments)
    {
        var process = new DotnetProcess(Built($"stubs/{name}", name), arguments);
        Assert.True(process.WaitFor("listening"), process.Output);
        return process;
    }

    /// <summary>
    /// The path runs five folders up from the test's output folder and then into the named
    /// project's Debug output for net10.0, so the projects must be built first.
    /// </summary>
    public static string Built(string folder, string assembly) =>
        Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, $"../../../../../{folder}/bin/Debug/net10.0/{assembly}.dll"));

    public bool WaitFor(string text, int seconds = 20)
    {
        // Polls the collected output every 100 ms until the text appears or the time runs out.
        for (var until = DateTime.UtcNow.AddSeconds(seconds); DateTime.UtcNow < until; Thread.Sleep(100))
            if (Output.Contains(text, StringComparison.Ordinal))
                return true;
        return false;
    }

    public int WaitForExit()
    {
        Assert.True(_process.WaitForExit(60_000));
        return _process.ExitCode;
    }

    public void Dispose()
    {
        // The process is killed only if still running, then waited for so its exit is complete
        // before disposal.
        if (!_process.HasExited)
            _process.Kill();
        _process.WaitForExit();
        _process.Dispose();
    }
}

/// <summary>An HTTP handler answering each request with what the test's function gives.</summary>
public sealed class FakeHttpHandler(Func<HttpRequestMessage, HttpResponseMessage> answer) : HttpMessageHandler
{
    /// <summary>
    /// Every request is kept in arrival order, so tests can count calls or inspect them afterwards.
    /// </summary>
    public List<HttpRequestMessage> Requests { get; } = [];

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        Requests.Add(request);
        return Task.FromResult(answer(request));
    }
}
