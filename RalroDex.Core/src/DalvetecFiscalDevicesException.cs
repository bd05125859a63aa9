/*
 * Exception whose user-facing text is stored in UserMessage and also used as the base Message,
 * with an optional TrpcCode string and inner cause.
 */
namespace RalroDex.Core;

public sealed class DalvetecFiscalDevicesException : Exception
{
    public string UserMessage { get; }

    public string? TrpcCode { get; }

    public DalvetecFiscalDevicesException(string userMessage, string? trpcCode = null, Exception? inner = null)
        : base(userMessage, inner)
    {
        UserMessage = userMessage;
        TrpcCode = trpcCode;
    }
}
