/*
 * Empty counterpart to QuickShiftStateOnMessage, carrying none of its settings.
 */
namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    public class QuickShiftStateOffMessage() : ConnectedDevice.NET.Communication.Protocol.ServerMessage()
    {
    }
}
