namespace RalroDex.Core;

/// <summary>
/// Stable client-side idempotency keys for DALVETEC lifecycle calls: per attempt, not per job only.
/// </summary>
public static class DalvetecIdempotencyKey
{
    public static string ForAttempt(string jobId, int attempts, string scope, string? suffix = null)
    {
        // Including the attempt count makes each retry a new key. For example, ("j1", 2,
        // "complete", "x") gives "j1-a2-complete-x".
        var baseKey = $"{jobId}-a{attempts}-{scope}";
        if (!string.IsNullOrWhiteSpace(suffix))
        {
            baseKey = baseKey + "-" + suffix;
        }

        return Sanitize(baseKey);
    }

    /// <summary>Replaces colons with dashes.</summary>
    public static string Sanitize(string key) => key.Replace(":", "-", StringComparison.Ordinal);
}
