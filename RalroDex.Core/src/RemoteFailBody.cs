/*
 * Failure body with a required error code and message and a Retryable flag.
 */
namespace RalroDex.Core;

public sealed class RemoteFailBody
{
    public required string ErrorCode { get; init; }
    public required string Message { get; init; }
    public bool Retryable { get; init; }
}
