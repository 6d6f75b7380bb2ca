/*
 * A self-test item with no extra parsing. It differs from the base only in the name it reports.
 */
using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1.SelfTest;

public class SelfTestMessage_MosfetInjDrivingBack(string[] p) : SelfTestMessage_Item(p)
{
    public override string PerformedTestName => "Mosfets injector back from driving";
}
