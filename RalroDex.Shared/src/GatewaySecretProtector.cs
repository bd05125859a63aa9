using System;
using System.Security.Cryptography;
using System.Text;

namespace RalroDex.Shared;

/// <summary>
/// Seals small secrets for the files under the data root as <c>v1.</c> + base64. On Windows the
/// bytes are protected with DPAPI for the current user; elsewhere there is no DPAPI and they are
/// only base64-encoded.
/// </summary>
public static class GatewaySecretProtector
{
    private const string Prefix = "v1.";

    public static string Protect(string plain)
    {
        var bytes = Encoding.UTF8.GetBytes(plain);
        if (OperatingSystem.IsWindows())
            bytes = ProtectedData.Protect(bytes, null, DataProtectionScope.CurrentUser);
        return Prefix + Convert.ToBase64String(bytes);
    }

    /// <summary>The plain text, or null for a missing, foreign or damaged value.</summary>
    public static string? Unprotect(string? sealedValue)
    {
        if (sealedValue is null || !sealedValue.StartsWith(Prefix, StringComparison.Ordinal))
            return null;
        try
        {
            var bytes = Convert.FromBase64String(sealedValue.Substring(Prefix.Length).Trim());
            if (OperatingSystem.IsWindows())
                bytes = ProtectedData.Unprotect(bytes, null, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(bytes);
        }
        catch (Exception ex) when (ex is FormatException or CryptographicException)
        {
            return null;
        }
    }
}
