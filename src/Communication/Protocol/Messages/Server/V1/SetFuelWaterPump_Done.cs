/*
 * An empty server message; its arrival alone marks completion of the step.
 */
using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

public class SetFuelWaterPump_Done : ServerMessage
{
}
