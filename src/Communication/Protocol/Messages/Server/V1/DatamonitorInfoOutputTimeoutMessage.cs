/*
 * Another memberless DatamonitorInfoErrorBaseMessage subclass; its type alone is the message.
 */
using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    public class DatamonitorInfoOutputTimeoutMessage() : DatamonitorInfoErrorBaseMessage()
    {
    }
}
