/*
 * Self-test result item named "PJ-M back from driving"; it passes p unchanged to
 * SelfTestMessage_Item, adding no state.
 */
namespace TalmeLia.Communication.Protocol.Messages.Server.V1.SelfTest
{
    public class SelfTestMessage_MosfetsPwrJetDrivingBack : SelfTestMessage_Item
    {

        public SelfTestMessage_MosfetsPwrJetDrivingBack(string[] p) : base(p)
        {
        }

        public override string PerformedTestName { get => "PJ-M back from driving"; }

    }
}
