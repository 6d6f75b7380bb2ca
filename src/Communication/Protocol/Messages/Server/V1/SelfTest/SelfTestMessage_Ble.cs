/*
 * A self-test item using only the base fields, with a fixed display name.
 */
using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1.SelfTest;

public class SelfTestMessage_Ble(string[] p) : SelfTestMessage_Item(p)
{
    public override string PerformedTestName => "BLE";
}
