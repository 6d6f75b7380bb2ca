/*
 * Carries no fields, so receiving this message type is the entire signal.
 */
using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

public class RebootForOtaUpdate_Done : ServerMessage
{
}
