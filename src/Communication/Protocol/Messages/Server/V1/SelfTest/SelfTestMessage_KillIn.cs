/*
 * A self-test item whose only addition to the base fields is a fixed display name.
 */
using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1.SelfTest;

public class SelfTestMessage_KillIn(string[] p) : SelfTestMessage_Item(p)
{
    public override string PerformedTestName => "KILL-IN default";
}
