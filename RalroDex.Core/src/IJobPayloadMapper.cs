namespace RalroDex.Core;

public interface IJobPayloadMapper
{
    /// <summary>Builds RacunZahtjev XML from the job payload.</summary>
    string BuildRacunZahtjevXml(string payloadJson);
}
