/*
 * Abstract server-message base that adds no members and gives its subclasses one common type.
 */
namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    public abstract class DatamonitorInfoErrorBaseMessage : ConnectedDevice.NET.Communication.Protocol.ServerMessage
    {
        protected DatamonitorInfoErrorBaseMessage() {
        }
    }
}
