namespace RalroDex.Core;

/// <summary>Ishod čitanja izvornog identiteta prije registracije ili heartbeata.</summary>
public abstract class FiscalHardwareIdentityOutcome
{
    /// <summary>Uspješno pročitan identitet.</summary>
    public sealed class Ok : FiscalHardwareIdentityOutcome
    {
        /// <summary>
        /// Present only on the Ok case; Incomplete and Error carry no full identity.
        /// </summary>
        public required FiscalHardwareIdentity Identity { get; init; }
    }

    /// <summary>Čitanje nije potpuno, ali Ping daje IBFM i FM signature.</summary>
    public sealed class Incomplete : FiscalHardwareIdentityOutcome
    {
        /// <summary>
        /// Holds the Ping-derived IBFM and FM signature only; the factory id is absent.
        /// </summary>
        public required FiscalHardwareIdentityPartial Partial { get; init; }
    }

    /// <summary>Čitanje ili Ping pao bez upotrebljivog parcijalnog para.</summary>
    public sealed class Error : FiscalHardwareIdentityOutcome
    {
        public required DeviceError DeviceError { get; init; }
    }
}
