using System.Text.Json;
using System.Text.Json.Nodes;
using RalroDex.Core;
using RalroDex.Shared;

namespace RalroDex.Infrastructure.Config;

/// <summary>
/// Settings in <c>config.json</c> under the data root (camelCase), with the defaults of
/// <see cref="GatewaySettings"/> and DalvetecApiBaseUrl defaulting to the build's endpoint. All
/// instances share one current settings object; <see cref="Save"/> serves as the save delegate.
/// Other values in the file (such as the session on platforms without DPAPI) are kept.
/// </summary>
public sealed class FileGatewaySettingsProvider : IGatewaySettingsProvider
{
    private static readonly JsonSerializerOptions JsonOpts = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        PropertyNameCaseInsensitive = true,
        WriteIndented = true
    };

    private static readonly object Gate = new();
    private static GatewaySettings? _current;

    public GatewaySettings GetCurrent()
    {
        lock (Gate)
        {
            if (_current is null)
            {
                var node = ReadFile();
                _current = node.Deserialize<GatewaySettings>(JsonOpts) ?? new GatewaySettings();
                if (string.IsNullOrWhiteSpace(_current.DalvetecApiBaseUrl))
                    _current.DalvetecApiBaseUrl = BuildConfiguredEndpoints.DalvetecApiBaseUrl;
            }

            return _current;
        }
    }

    public void Save(GatewaySettings settings)
    {
        lock (Gate)
        {
            var node = ReadFile();
            foreach (var (name, value) in JsonSerializer.SerializeToNode(settings, JsonOpts)!.AsObject())
                node[name] = value?.DeepClone();
            WriteFile(node);
            _current = settings;
        }
    }

    /// <summary>Unit tests and a changed data root: read config.json again on next use.</summary>
    public static void ResetCache()
    {
        lock (Gate)
            _current = null;
    }

    public static string? ReadValue(string name)
    {
        lock (Gate)
            return ReadFile()[name]?.GetValue<string>();
    }

    public static void WriteValue(string name, string? value)
    {
        lock (Gate)
        {
            var node = ReadFile();
            if (value is null)
                node.Remove(name);
            else
                node[name] = value;
            WriteFile(node);
        }
    }

    private static JsonObject ReadFile() =>
        File.Exists(GatewayPaths.ConfigPath) && JsonNode.Parse(File.ReadAllText(GatewayPaths.ConfigPath)) is JsonObject o ? o : new JsonObject();

    private static void WriteFile(JsonObject node)
    {
        GatewayPaths.EnsureRootExists();
        File.WriteAllText(GatewayPaths.ConfigPath, node.ToJsonString(JsonOpts));
    }
}
