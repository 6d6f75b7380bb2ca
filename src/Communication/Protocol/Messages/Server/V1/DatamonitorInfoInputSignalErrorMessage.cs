/*
 * Memberless subclass of DatamonitorInfoErrorBaseMessage, identified only by its type.
 */
using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    public class DatamonitorInfoInputSignalErrorMessage() : DatamonitorInfoErrorBaseMessage()
    {
    }
}
