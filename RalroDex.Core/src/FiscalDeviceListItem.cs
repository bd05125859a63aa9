namespace RalroDex.Core;

/// <summary>One fiscal device of the organization, as DALVETEC lists it.</summary>
public sealed record FiscalDeviceListItem(Guid Id, string Ibfm, string FmSignature, string FactoryId);
