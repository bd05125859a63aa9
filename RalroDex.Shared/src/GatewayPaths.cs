using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Microsoft.Win32;

namespace RalroDex.Shared;

public static class GatewayPaths
{
    /// <summary>When set (after expanding env vars), overrides all other data-root sources.</summary>
    public const string DataRootEnvironmentVariable = "RALRODEX_DATA";
    public const string DataRootMarkerFileName = "data-root.txt";
    public const string RegistrySubKey = @"Software\RalroDex";
    public const string RegistryValueName = "DataRoot";

    /// <summary>Where <see cref="RootDirectory"/> was taken from (diagnostics / admin UI / logs).</summary>
    public const string SourceEnvironment = "environment";
    public const string SourceMarker = "marker";
    public const string SourceRegistryCurrentUser = "registry-hkcu";
    public const string SourceRegistryLocalMachine = "registry-hklm";
    public const string SourceDefault = "default-programdata";
    public const string SourceTestOverride = "test-override";

    /// <summary>
    /// Guards the cache and the test override so concurrent first reads resolve only once.
    /// </summary>
    private static readonly object Gate = new();
    private static string? _cachedRoot;
    private static string? _cachedSource;
    private static string? _testOverrideRoot;

    /// <summary>Gateway data directory (database, config, logs). Resolution: <c>RALRODEX_DATA</c> → marker file beside the host binaries → Windows registry (HKCU then HKLM, same value name) → <c>%ProgramData%\RalroDex</c>.</summary>
    public static string RootDirectory
    {
        get
        {
            EnsureResolved();
            return _cachedRoot!;
        }
    }

    /// <summary>How <see cref="RootDirectory"/> was selected (one of the <c>Source*</c> constants).</summary>
    public static string RootDirectorySource
    {
        get
        {
            EnsureResolved();
            return _cachedSource!;
        }
    }

    public static string DatabasePath => Path.Combine(RootDirectory, "gateway.db");

    public static string ConfigPath => Path.Combine(RootDirectory, "config.json");

    /// <summary>Written by Windows installer from SSH prompt (values <c>0</c> / <c>1</c>).</summary>
    public static string InstallerSpawnTfsPreferencePath => Path.Combine(RootDirectory, "spawn-tfs.install");

    /// <summary>UTF-8 URL line from installer DALVETEC API prompt; Gateway copies to config at startup.</summary>
    public static string InstallerDalvetecApiBasePreferencePath => Path.Combine(RootDirectory, "dalvetec-api-base.install");

    public const string DalvetecApiBaseSidecarFileName = "dalvetec-api-base.url";

    public static string SecretsPath => Path.Combine(RootDirectory, "secrets.dat");

    /// <summary>Opaque sealed blob: hashed device API key (delete to force next runtime record sync to register again).</summary>
    public static string DeviceApiKeyEnvelopePath => Path.Combine(RootDirectory, "device-api-key.dat");

    /// <summary>Admin console operator (email, user id, linked company id, session token). Windows: <see cref="RalroDex.Shared.GatewaySecretProtector"/> (<c>v1.</c>). macOS/Linux: <c>config.json</c> <c>protectedAccessTokenB64</c>. Stored in the Gateway data root.</summary>
    public static string UserSessionPath => Path.Combine(RootDirectory, "user-session.dat");

    /// <summary>Opaque sealed blob: last email used on the Admin console login form (restored after the login page recreates its controls). Same format as the user session envelope.</summary>
    public static string RememberedLoginEmailPath => Path.Combine(RootDirectory, "remembered-login-email.txt");

    public static string LogsDirectory => Path.Combine(RootDirectory, "logs");

    /// <summary>Suggested machine data directory before any admin/registry/marker remapping.</summary>
    public static string DefaultProgramDataRoot =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "RalroDex");

    /// <summary>
    /// Creating the logs folder also creates the root; the first call is kept so the root exists
    /// even if the logs path changes.
    /// </summary>
    public static void EnsureRootExists()
    {
        Directory.CreateDirectory(RootDirectory);
        Directory.CreateDirectory(LogsDirectory);
    }

    /// <summary>Unit/integration tests only: force root (bypasses env/marker/registry). Pass <see langword="null"/> to clear.</summary>
    public static void SetRootDirectoryForTests(string? absolutePath)
    {
        lock (Gate)
        {
            // A blank path clears the override. Both caches are reset so the next read picks up
            // the change.
            _testOverrideRoot = string.IsNullOrWhiteSpace(absolutePath) ? null : Path.GetFullPath(absolutePath.Trim());
            _cachedRoot = null;
            _cachedSource = null;
        }
    }

    /// <summary>Unit tests only: clear cached discovery so the next read re-runs env / marker / registry / default logic.</summary>
    public static void ResetCacheForTests()
    {
        lock (Gate)
        {
            _cachedRoot = null;
            _cachedSource = null;
        }
    }

    /// <summary>Pure resolution for tests; runtime uses <see cref="RootDirectory"/>.</summary>
    public readonly record struct DataRootResolution(string Path, string Source);

    public static DataRootResolution Resolve(
        string? environmentValue,
        string? markerContent,
        string? registryCurrentUserValue,
        string? registryLocalMachineValue,
        string defaultRoot,
        string? baseDirectoryForRelativeMarker = null)
    {
        // Every source, including the registry values, goes through the same normalization and the
        // same relative base, so "data" in HKLM becomes the "data" folder under the base
        // directory.
        if (TryNormalize(environmentValue, baseDirectoryForRelativeMarker, out var envPath))
            return new DataRootResolution(envPath, SourceEnvironment);

        if (TryNormalize(markerContent, baseDirectoryForRelativeMarker, out var markerPath))
            return new DataRootResolution(markerPath, SourceMarker);

        if (TryNormalize(registryCurrentUserValue, baseDirectoryForRelativeMarker, out var hkcuPath))
            return new DataRootResolution(hkcuPath, SourceRegistryCurrentUser);

        if (TryNormalize(registryLocalMachineValue, baseDirectoryForRelativeMarker, out var hklmPath))
            return new DataRootResolution(hklmPath, SourceRegistryLocalMachine);

        // A blank default falls back to the ProgramData folder; otherwise it is made absolute but
        // not expanded for env vars.
        return new DataRootResolution(
            string.IsNullOrWhiteSpace(defaultRoot) ? DefaultProgramDataRoot : Path.GetFullPath(defaultRoot.Trim()),
            SourceDefault);
    }

    /// <summary>Path to <see cref="DataRootMarkerFileName"/> next to the host executable (same folder as MSI binaries). If this file has a valid path, it wins over registry values—use for operator redirect after an admin-only layout you cannot delete.</summary>
    public static string MarkerFilePath(string? baseDirectory = null) =>
        Path.Combine(baseDirectory ?? AppContext.BaseDirectory, DataRootMarkerFileName);

    public static string? TryReadMarkerContent(string markerFilePath)
    {
        if (!File.Exists(markerFilePath))
            return null;
        // Only the first line that is not blank and not a # comment counts; later lines are
        // ignored. Surrounding quotes are removed.
        foreach (var raw in File.ReadLines(markerFilePath))
        {
            var line = raw.Trim().Trim('"');
            if (string.IsNullOrWhiteSpace(line))
                continue;
            if (line.StartsWith('#'))
                continue;
            return line;
        }

        return null;
    }

    /// <summary>Per-user override: cleanest for admin CLI without touching the install marker (can be removed with the same tool).</summary>
    public static string? TryReadRegistryDataRootCurrentUser()
    {
        // Registry sources are skipped off Windows, leaving env var, marker and default.
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            return null;
        return ReadRegistryDataRootWindows(RegistryHive.CurrentUser);
    }

    /// <summary>Machine-wide override (MSI may leave <c>DataRoot</c> under HKLM). Admin can create/update; user processes can only read.</summary>
    public static string? TryReadRegistryDataRootLocalMachine()
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            return null;
        return ReadRegistryDataRootWindows(RegistryHive.LocalMachine);
    }

    [SupportedOSPlatform("windows")]
    private static string? ReadRegistryDataRootWindows(RegistryHive hive)
    {
        try
        {
            // Reads the 64-bit registry view explicitly, so a 32-bit process sees the same key as
            // a 64-bit one.
            using var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64);
            using var gateway = baseKey.OpenSubKey(RegistrySubKey);
            var raw = gateway?.GetValue(RegistryValueName) as string;
            return string.IsNullOrWhiteSpace(raw) ? null : raw.Trim();
        }
        catch
        {
            return null;
        }
    }

    private static void EnsureResolved()
    {
        lock (Gate)
        {
            // Resolution runs once per process; later changes to the env var, marker or registry
            // are not seen until the cache is cleared.
            if (_cachedRoot is not null)
                return;

            // A test override bypasses every real source and is reported with its own source tag.
            if (_testOverrideRoot is not null)
            {
                _cachedRoot = _testOverrideRoot;
                _cachedSource = SourceTestOverride;
                return;
            }

            // The marker's directory doubles as the base for relative paths from all sources.
            var bin = AppContext.BaseDirectory;
            var envValue = Environment.GetEnvironmentVariable(DataRootEnvironmentVariable);
            var markerContent = TryReadMarkerContent(MarkerFilePath(bin));
            var regUser = TryReadRegistryDataRootCurrentUser();
            var regMachine = TryReadRegistryDataRootLocalMachine();

            var resolution = Resolve(
                envValue,
                markerContent,
                regUser,
                regMachine,
                DefaultProgramDataRoot,
                bin);

            _cachedRoot = resolution.Path;
            _cachedSource = resolution.Source;
        }
    }

    /// <summary>
    /// Accepts only non-blank input. Quotes and spaces are stripped before env vars are expanded,
    /// so a value that expands to blank is also rejected and the next source is tried.
    /// </summary>
    private static bool TryNormalize(string? raw, string? baseDirectoryForRelative, out string path)
    {
        path = "";
        if (string.IsNullOrWhiteSpace(raw))
            return false;
        var expanded = Environment.ExpandEnvironmentVariables(raw.Trim().Trim('"'));
        if (string.IsNullOrWhiteSpace(expanded))
            return false;
        // Relative paths are anchored to the given base directory; if none is given, GetFullPath
        // below resolves them against the process working directory instead.
        if (!Path.IsPathRooted(expanded) && !string.IsNullOrWhiteSpace(baseDirectoryForRelative))
            expanded = Path.Combine(baseDirectoryForRelative, expanded);
        path = Path.GetFullPath(expanded);
        return true;
    }
}
