/*
 * Device health result: either Ok, or Error carrying the required DeviceError.
 */
namespace RalroDex.Core;

public abstract class DeviceHealthOutcome
{
    public sealed class Ok : DeviceHealthOutcome;

    public sealed class Error : DeviceHealthOutcome
    {
        public required DeviceError DeviceError { get; init; }
    }
}
