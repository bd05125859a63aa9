/*
 * Maps a fiscal job envelope to a device command request.
 */
using RalroDex.Core;

namespace RalroDex.Infrastructure.Payload;

public interface IFiscalJobCommandMapper
{
    FiscalDeviceCommandRequest Map(FiscalJobEnvelope envelope);
}
