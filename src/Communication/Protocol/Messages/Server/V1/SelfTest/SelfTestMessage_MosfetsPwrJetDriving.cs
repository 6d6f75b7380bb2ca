/*
 * Self-test result item named "PJ-M driving"; it passes p unchanged to SelfTestMessage_Item and
 * adds no state.
 */
namespace TalmeLia.Communication.Protocol.Messages.Server.V1.SelfTest
{
    public class SelfTestMessage_MosfetsPwrJetDriving : SelfTestMessage_Item
    {

        public SelfTestMessage_MosfetsPwrJetDriving(string[] p) : base(p)
        {
        }

        public override string PerformedTestName { get => "PJ-M driving"; }

    }
}
