/*
 * Stores and resolves the enrolled hardware identity (IBFM, FM signature, factory id) kept in
 * GatewaySettings. The persist and clear methods each fetch the current settings, overwrite the
 * three Enrolled fields and pass that same object to the caller's save callback. TryResolve
 * combines a live identity reading with the stored fields and returns an identity, or null when
 * the two do not fit together.
 */
namespace RalroDex.Core;

public static class GatewayHeartbeatIdentity
{
    public static void PersistEnrolled(IGatewaySettingsProvider settings, FiscalHardwareIdentity identity, Action<GatewaySettings> saveSettings)
    {
        var s = settings.GetCurrent();
        s.EnrolledIbfm = identity.Ibfm;
        s.EnrolledFmSignature = identity.FmSignature;
        s.EnrolledFactoryId = identity.FactoryId;
        saveSettings(s);
    }

    public static void PersistEnrolled(IGatewaySettingsProvider settings, FiscalDeviceListItem row, Action<GatewaySettings> saveSettings)
    {
        PersistEnrolled(
            settings,
            new FiscalHardwareIdentity(row.Ibfm, row.FmSignature, row.FactoryId),
            saveSettings);
    }

    public static void ClearEnrolled(IGatewaySettingsProvider settings, Action<GatewaySettings> saveSettings)
    {
        var s = settings.GetCurrent();
        s.EnrolledIbfm = "";
        s.EnrolledFmSignature = "";
        s.EnrolledFactoryId = "";
        saveSettings(s);
    }

    /// <summary>
    /// Prefer enrolled factory id with live Ping tokens; Incomplete bez usporedbe sa spremljenim
    /// <c>IBFM</c>/<c>FM6 Signature</c> zna uhvatiti stari izlaz (ista factory, krivi signature) pa se to preskače.
    /// </summary>
    public static FiscalHardwareIdentity? TryResolve(FiscalHardwareIdentityOutcome live, GatewaySettings settings)
    {
        // A complete live reading is returned as it is, without comparing it with the stored
        // fields.
        if (live is FiscalHardwareIdentityOutcome.Ok { Identity: var id })
        {
            return id;
        }

        if (live is not FiscalHardwareIdentityOutcome.Incomplete { Partial: var p })
        {
            return null;
        }

        // A partial reading has no factory id, so the stored one must supply it; with none stored
        // the result is null.
        var factoryId = settings.EnrolledFactoryId?.Trim() ?? "";
        if (string.IsNullOrWhiteSpace(factoryId))
        {
            return null;
        }

        var ibfm = settings.EnrolledIbfm?.Trim() ?? "";
        var fmSignature = settings.EnrolledFmSignature?.Trim() ?? "";
        // A stored token that is not blank must match the live one exactly, while a blank stored
        // token is not checked. For example, stored IBFM "A" against live "B" gives null, and a
        // blank stored signature accepts any live signature.
        if (!string.IsNullOrWhiteSpace(ibfm) && !string.Equals(p.Ibfm, ibfm, StringComparison.Ordinal))
        {
            return null;
        }

        if (!string.IsNullOrWhiteSpace(fmSignature) && !string.Equals(p.FmSignature, fmSignature, StringComparison.Ordinal))
        {
            return null;
        }

        return new FiscalHardwareIdentity(p.Ibfm, p.FmSignature, factoryId);
    }
}
