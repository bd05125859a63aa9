namespace RalroDex.Core;

/// <summary>
/// Identity of the fiscalization device (FD module) bound to this host.
/// </summary>
public sealed record FiscalHardwareIdentity(string Ibfm, string FmSignature, string FactoryId);
