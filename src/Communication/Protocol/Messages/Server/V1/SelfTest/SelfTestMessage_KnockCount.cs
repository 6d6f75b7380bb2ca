/*
 * A self-test item that keeps p[2] as a raw string Value after the base parses p[0] and p[1].
 */
using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1.SelfTest;

public class SelfTestMessage_KnockCount : SelfTestMessage_Item
{
    public SelfTestMessage_KnockCount(string[] p) : base(p) {
        Value = p[2];
    }

    public override string PerformedTestName => "KNOCK count update";
}
