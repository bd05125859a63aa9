/*
 * Turns vendor error text, HTTP failures and timeouts into DeviceError values that carry a
 * category, a code, a message and a retry flag. FromVendor trims both parts and builds the message
 * from them. It then picks a short token with no spaces as the code. A code that starts with a
 * listed prefix is terminal and not retryable, and every other vendor code is transient and
 * retryable.
 */
using RalroDex.Core;

namespace RalroDex.Device.TorneDor;

/// <summary>
/// Maps vendor error strings to <see cref="DeviceError"/> categories for retry policy and client UX.
/// </summary>
public static class DeviceErrorMapper
{
    /// <summary>
    /// IsTerminal matches these with a case-insensitive StartsWith, so a longer code such as
    /// ERROR_FISCAL_PASSWORD_WRONG also counts as terminal.
    /// </summary>
    private static readonly HashSet<string> TerminalPrefixes = new(StringComparer.OrdinalIgnoreCase)
    {
        "ERROR_FISCAL_INVALID",
        "ERROR_FISCAL_PASSWORD",
        "ERROR_FISCAL_INSUFFICIENT_MONEY",
    };

    /// <summary>Builds stable <see cref="DeviceError.Code"/> and a human-readable <see cref="DeviceError.Message"/>.</summary>
    /// <param name="codeOrMessage">First segment of the vendor error (e.g. ERROR_FISCAL_INVALID).</param>
    /// <param name="detail">Optional detail.</param>
    public static DeviceError FromVendor(string? codeOrMessage, string? detail = null)
    {
        var first = codeOrMessage?.Trim();
        var second = detail?.Trim();

        string message;
        // A dotted first part paired with the detail Greska keeps only the first part, so
        // ("Fiscal.Closed", "Greska") gives the message "Fiscal.Closed".
        if (!string.IsNullOrWhiteSpace(first) && first.Contains('.', StringComparison.Ordinal) &&
            string.Equals(second, "Greska", StringComparison.OrdinalIgnoreCase))
        {
            message = first;
        }
        else if (string.IsNullOrWhiteSpace(second))
        {
            message = first ?? "Unknown device error";
        }
        else if (string.Equals(first, second, StringComparison.OrdinalIgnoreCase))
        {
            message = second;
        }
        else if (string.IsNullOrWhiteSpace(first))
        {
            message = second;
        }
        else
        {
            message = $"{first}: {second}";
        }

        // The detail is chosen as the code when it is not blank, is at most 32 characters and has
        // no space. So ("ERROR_FISCAL_INVALID", "Greska") yields the code Greska, which is not
        // terminal. Failing that the first part is tried, then VENDOR_ERROR.
        var code = !string.IsNullOrWhiteSpace(second) && second.Length <= 32 && !second.Contains(' ', StringComparison.Ordinal)
            ? second
            : !string.IsNullOrWhiteSpace(first) && first.Length <= 32 && !first.Contains(' ', StringComparison.Ordinal)
                ? first
                : "VENDOR_ERROR";

        var terminal = IsTerminal(code);
        return new DeviceError
        {
            Category = terminal ? "Terminal" : "Transient",
            Code = code,
            Message = message,
            Retryable = !terminal
        };
    }

    public static DeviceError FromHttp(string message, bool retryable = true)
    {
        return new DeviceError
        {
            Category = "Network",
            Code = "HTTP_ERROR",
            Message = message,
            Retryable = retryable
        };
    }

    public static DeviceError Timeout()
    {
        return new DeviceError
        {
            Category = "Transient",
            Code = "TIMEOUT",
            Message = "Device request timed out.",
            Retryable = true
        };
    }

    private static bool IsTerminal(string code)
    {
        foreach (var prefix in TerminalPrefixes)
        {
            if (code.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }
}
