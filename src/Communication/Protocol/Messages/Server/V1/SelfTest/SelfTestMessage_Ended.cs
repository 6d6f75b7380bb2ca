/*
 * Ends a self-test run. Only p[1] is parsed, as an int result code, and p[0] is ignored.
 */
using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1.SelfTest;

public class SelfTestMessage_Ended : ServerMessage
{
    public SelfTestMessage_Ended(string[] p) => ResultCode = int.Parse(p[1]);
    public int ResultCode { get; internal set; }
}
