/*
 * Exception whose user-facing text is stored in UserMessage and also passed on as the base
 * Message.
 */
namespace RalroDex.Core;

public sealed class DalvetecAuthException : Exception
{
    public string UserMessage { get; }

    public DalvetecAuthException(string userMessage, Exception? inner = null)
        : base(userMessage, inner)
    {
        UserMessage = userMessage;
    }
}
