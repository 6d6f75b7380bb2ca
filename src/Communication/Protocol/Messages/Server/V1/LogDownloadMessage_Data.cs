/*
 * Empty base message from which the EngineInfo, LogName and MapLoaded items derive.
 */
namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    public class LogDownloadMessage_Data() : ConnectedDevice.NET.Communication.Protocol.ServerMessage()
    {
    }
}
