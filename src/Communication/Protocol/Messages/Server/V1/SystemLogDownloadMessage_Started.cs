/*
 * An empty server message whose arrival alone marks the start.
 */
using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1;

public class SystemLogDownloadMessage_Started : ServerMessage
{
}
