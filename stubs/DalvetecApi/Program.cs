// Stand-in for the DALVETEC backend (its sign-in service and the fiscal job queue that commands the
// gateways): tRPC-style routes over HTTP on 127.0.0.1, with the bookkeeping kept in process. Usage:
//   DalvetecApi [port] [--user EMAIL:PASSWORD]... [--token-ttl SECONDS] [--jobs FILE]
// Defaults: port 8096, user admin@example.com:admin, access tokens that do not expire. FILE holds a
// JSON array of job payloads (a string is taken as it is, anything else as its JSON text). Jobs are
// also queued with POST /stub/jobs, the request body being the payload. Every call is printed with
// its body.
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

var port = 8096;
var users = new Dictionary<string, string>();
var tokenTtl = TimeSpan.MaxValue;
string? jobsFile = null;
for (var i = 0; i < args.Length; i++)
{
    switch (args[i])
    {
        case "--user":
            var user = args[++i].Split(':', 2);
            users[user[0]] = user.Length > 1 ? user[1] : "";
            break;
        case "--token-ttl": tokenTtl = TimeSpan.FromSeconds(double.Parse(args[++i], CultureInfo.InvariantCulture)); break;
        case "--jobs": jobsFile = args[++i]; break;
        default: port = int.Parse(args[i], CultureInfo.InvariantCulture); break;
    }
}
if (users.Count == 0)
    users["admin@example.com"] = "admin";

var backend = new Backend(users, tokenTtl);
if (jobsFile is not null)
    foreach (var job in JsonNode.Parse(File.ReadAllText(jobsFile))!.AsArray())
        backend.Queue(job is JsonValue v && v.TryGetValue<string>(out var text) ? text : job!.ToJsonString());

using var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Prefixes.Add($"http://localhost:{port}/");
listener.Start();
Console.WriteLine($"DALVETEC stand-in listening on http://127.0.0.1:{port}/");

while (true)
{
    var context = await listener.GetContextAsync();
    var request = context.Request;
    string body;
    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
        body = await reader.ReadToEndAsync();
    var route = request.Url!.AbsolutePath.TrimStart('/');
    var input = request.HttpMethod == "GET" ? request.QueryString["input"] ?? "" : body;
    var bearer = request.Headers["Authorization"] is { } auth && auth.StartsWith("Bearer ", StringComparison.Ordinal) ? auth[7..] : "";
    Reply reply;
    try
    {
        reply = backend.Handle(route, input, bearer, request.Headers["Idempotency-Key"]);
    }
    catch (Exception ex) when (ex is JsonException or KeyNotFoundException or FormatException or InvalidOperationException or NullReferenceException)
    {
        reply = Reply.Error(400, "BAD_REQUEST", "Invalid input: " + ex.Message);
    }

    Console.WriteLine($"{request.HttpMethod} /{route} {input} -> {reply.Status} {reply.Body}");
    var bytes = Encoding.UTF8.GetBytes(reply.Body);
    context.Response.StatusCode = reply.Status;
    context.Response.ContentType = "application/json";
    context.Response.ContentLength64 = bytes.Length;
    await context.Response.OutputStream.WriteAsync(bytes);
    context.Response.Close();
}

sealed record Reply(int Status, string Body)
{
    public static Reply Ok(object? data) =>
        new(200, new JsonObject { ["result"] = new JsonObject { ["data"] = JsonSerializer.SerializeToNode(data, Backend.Json) } }.ToJsonString());

    public static Reply Error(int status, string code, string message) =>
        new(status, new JsonObject
        {
            ["error"] = new JsonObject { ["message"] = message, ["data"] = new JsonObject { ["code"] = code, ["httpStatus"] = status } }
        }.ToJsonString());
}

/// <summary>Users and sessions, fiscal devices, API keys, and the job queue with leases.</summary>
sealed class Backend(Dictionary<string, string> users, TimeSpan tokenTtl)
{
    public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    static readonly TimeSpan LeaseTime = TimeSpan.FromMinutes(2);

    readonly Dictionary<string, (string Email, DateTimeOffset Expires)> _accessTokens = new();
    readonly Dictionary<string, string> _refreshTokens = new();
    readonly List<Device> _devices = [];
    readonly Dictionary<string, ApiKey> _keys = new();
    readonly List<Job> _jobs = [];
    readonly Dictionary<string, Reply> _idempotent = new();

    sealed record Device(Guid Id, string Ibfm, string FmSignature, string FactoryId);

    sealed class ApiKey(Guid id, Guid deviceId)
    {
        public Guid Id { get; } = id;
        public Guid DeviceId { get; } = deviceId;
        public bool Revoked { get; set; }
    }

    sealed class Job(string id, string payload)
    {
        public string Id { get; } = id;
        public string Payload { get; } = payload;
        public string State { get; set; } = "Queued";
        public Guid? LeasedBy { get; set; }
        public DateTimeOffset LeaseUntil { get; set; }
    }

    public string Queue(string payload)
    {
        var job = new Job($"job-{_jobs.Count + 1}", payload);
        _jobs.Add(job);
        Console.WriteLine($"queued {job.Id}: {payload}");
        return job.Id;
    }

    public Reply Handle(string route, string input, string bearer, string? idempotencyKey)
    {
        var json = string.IsNullOrWhiteSpace(input) || route == "stub/jobs" ? new JsonObject() : JsonNode.Parse(input)!.AsObject();
        switch (route)
        {
            case "":
                return Reply.Ok("DALVETEC stand-in");
            case "stub/jobs":
                return Reply.Ok(new { remoteJobId = Queue(input) });
            case "trpc/auth.login":
                return users.TryGetValue(Str(json, "email"), out var password) && password == Str(json, "password")
                    ? Reply.Ok(NewSession(Str(json, "email")))
                    : Reply.Error(401, "UNAUTHORIZED", "Invalid email or password");
            case "trpc/auth.refresh":
                return _refreshTokens.Remove(Str(json, "refreshToken"), out var email)
                    ? Reply.Ok(NewSession(email))
                    : Reply.Error(401, "UNAUTHORIZED", "You must be logged in to access this resource");
            case "trpc/org.apiKeys.introspect":
                return _keys.TryGetValue(Str(json, "key"), out var introspected)
                    ? Reply.Ok(new { active = !introspected.Revoked, apiKeyId = introspected.Id, fiscalDeviceId = introspected.DeviceId })
                    : Reply.Ok(new { active = false, apiKeyId = Guid.Empty, fiscalDeviceId = (Guid?)null });
        }

        if (route is "trpc/fiscal.devices.list" or "trpc/fiscal.devices.register" or "trpc/fiscal.devices.mintApiKey" or "trpc/org.apiKeys.revoke")
        {
            if (!_accessTokens.TryGetValue(bearer, out var session) || session.Expires < DateTimeOffset.UtcNow)
                return Reply.Error(401, "UNAUTHORIZED", "You must be logged in to access this resource");
            return UserRoute(route, json);
        }

        if (!_keys.TryGetValue(bearer, out var key) || key.Revoked)
            return Reply.Error(401, "UNAUTHORIZED", "Invalid or revoked API key");
        if (idempotencyKey is not null && _idempotent.TryGetValue(idempotencyKey, out var earlier))
            return earlier;
        var reply = DeviceRoute(route, json, key);
        if (idempotencyKey is not null && reply.Status == 200)
            _idempotent[idempotencyKey] = reply;
        return reply;
    }

    Reply UserRoute(string route, JsonObject json)
    {
        switch (route)
        {
            case "trpc/fiscal.devices.list":
                return Reply.Ok(_devices);
            case "trpc/fiscal.devices.register":
                var device = new Device(Guid.NewGuid(), Str(json, "ibfm"), Str(json, "fmSignature"), Str(json, "factoryId"));
                if (_devices.Any(d => d.Ibfm == device.Ibfm && d.FactoryId == device.FactoryId))
                    return Reply.Error(409, "CONFLICT", "This fiscal device is already registered");
                _devices.Add(device);
                return Reply.Ok(new { deviceId = device.Id });
            case "trpc/fiscal.devices.mintApiKey":
                var deviceId = Guid.Parse(Str(json, "deviceId"));
                if (_devices.All(d => d.Id != deviceId))
                    return Reply.Error(404, "NOT_FOUND", "No such fiscal device");
                var secret = "dk_" + Convert.ToHexString(Guid.NewGuid().ToByteArray()).ToLowerInvariant();
                var key = new ApiKey(Guid.NewGuid(), deviceId);
                _keys[secret] = key;
                return Reply.Ok(new { apiKeyId = key.Id, apiKey = secret });
            default:
                var revoked = _keys.Values.FirstOrDefault(k => k.Id == Guid.Parse(Str(json, "id")));
                if (revoked is null)
                    return Reply.Error(404, "NOT_FOUND", "No such API key");
                revoked.Revoked = true;
                return Reply.Ok(new { id = revoked.Id, revoked = true });
        }
    }

    Reply DeviceRoute(string route, JsonObject json, ApiKey key)
    {
        var now = DateTimeOffset.UtcNow;
        if (route == "trpc/fiscal.devices.heartbeat")
            return Guid.Parse(Str(json, "deviceId")) == key.DeviceId ? Reply.Ok(new { ok = true }) : Reply.Error(403, "FORBIDDEN", "Key belongs to another device");
        if (route == "trpc/fiscal.devices.acquireJobs")
        {
            if (Guid.Parse(Str(json, "deviceId")) != key.DeviceId)
                return Reply.Error(403, "FORBIDDEN", "Key belongs to another device");
            var limit = json["limit"]?.GetValue<int>() ?? 10;
            var leased = _jobs.Where(j => j.State == "Queued" || (j.State == "Leased" && j.LeaseUntil < now)).Take(limit).ToList();
            foreach (var j in leased)
                (j.State, j.LeasedBy, j.LeaseUntil) = ("Leased", key.DeviceId, now + LeaseTime);
            return Reply.Ok(leased.Select(j => new { remoteJobId = j.Id, payload = j.Payload, leaseId = $"{j.Id}-{j.LeaseUntil.ToUnixTimeSeconds()}", leaseUntil = j.LeaseUntil }));
        }

        var job = _jobs.FirstOrDefault(j => j.Id == Str(json, "jobId") && j.LeasedBy == key.DeviceId);
        if (job is null)
            return Reply.Error(404, "NOT_FOUND", "No such job leased to this device");
        job.State = route switch
        {
            "trpc/fiscal.jobs.dispatchStart" => "Started",
            "trpc/fiscal.jobs.dispatchComplete" => "Completed",
            "trpc/fiscal.jobs.dispatchFail" => json["retryable"]?.GetValue<bool>() == true ? "Queued" : "Failed",
            _ => throw new InvalidOperationException("unknown route " + route)
        };
        return Reply.Ok(new { jobId = job.Id, state = job.State });
    }

    object NewSession(string email)
    {
        var access = "at_" + Guid.NewGuid().ToString("N");
        var refresh = "rt_" + Guid.NewGuid().ToString("N");
        _accessTokens[access] = (email, tokenTtl == TimeSpan.MaxValue ? DateTimeOffset.MaxValue : DateTimeOffset.UtcNow + tokenTtl);
        _refreshTokens[refresh] = email;
        return new { accessToken = access, refreshToken = refresh };
    }

    static string Str(JsonObject json, string name) => json[name]?.GetValue<string>() ?? throw new KeyNotFoundException(name);
}
