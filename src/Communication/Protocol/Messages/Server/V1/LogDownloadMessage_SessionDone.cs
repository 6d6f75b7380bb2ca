/*
 * Empty server message with no fields; only its type is meaningful.
 */
using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    public class LogDownloadMessage_SessionDone() : ServerMessage()
    {
    }
}
