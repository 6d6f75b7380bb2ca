/*
 * Server message with no fields or parsing; only its type carries meaning.
 */
namespace TalmeLia.Communication.Protocol.Messages.Server.V1.SelfTest
{
    public class SelfTestMessage_Started : ConnectedDevice.NET.Communication.Protocol.ServerMessage
    {
        public SelfTestMessage_Started() : base()
        {

        }
        
    }
}
