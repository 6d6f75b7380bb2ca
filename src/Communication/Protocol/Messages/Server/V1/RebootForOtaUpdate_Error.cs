/*
 * Wraps a single error code: p[0] is parsed as an int and cast to OtaRebootErrorType, and
 * unparsable text throws.
 */
using ConnectedDevice.NET.Communication.Protocol;
using static TalmeLia.Models.SparkDevice;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

public class RebootForOtaUpdate_Error(string[] p) : ServerMessage
{
    public OtaRebootErrorType Error { get; } = (OtaRebootErrorType)int.Parse(p[0]);
}
