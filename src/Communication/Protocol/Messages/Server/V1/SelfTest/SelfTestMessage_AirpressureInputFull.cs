/*
 * Like the other self-test items, the base reads p[0] and p[1]. This type then keeps p[2] unparsed
 * as Value.
 */
using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1.SelfTest;

public class SelfTestMessage_AirpressureInputFull : SelfTestMessage_Item
{
    public SelfTestMessage_AirpressureInputFull(string[] p) : base(p) {
        Value = p[2];
    }

    public override string PerformedTestName => "AIRP-IN FS";
}
