namespace RalroDex.Core;

/// <summary>Postojeći tokeni za TFS Ping.</summary>
/// <param name="Ibfm">IBFM4 iz donjeg tokena.</param>
/// <param name="FmSignature">FM6 CRC atribut iz donjeg tokena.</param>
public sealed record FiscalHardwareIdentityPartial(string Ibfm, string FmSignature);
