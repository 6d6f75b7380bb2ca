/*
 * An empty server message; its type alone marks the stop.
 */
using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

public class SystemLogDownloadMessage_Stopped : ServerMessage
{
}
