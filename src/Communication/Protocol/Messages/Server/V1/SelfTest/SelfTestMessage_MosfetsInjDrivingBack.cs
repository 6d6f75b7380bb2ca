/*
 * Self-test result item named "INJ-M back from driving"; it passes p unchanged to
 * SelfTestMessage_Item, adding no state.
 */
namespace TalmeLia.Communication.Protocol.Messages.Server.V1.SelfTest
{
    public class SelfTestMessage_MosfetsInjDrivingBack : SelfTestMessage_Item
    {

        public SelfTestMessage_MosfetsInjDrivingBack(string[] p) : base(p)
        {
        }

        public override string PerformedTestName { get => "INJ-M back from driving"; }

    }
}
