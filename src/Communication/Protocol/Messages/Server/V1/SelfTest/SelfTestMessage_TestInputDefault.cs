/*
 * Self-test result item named "TEST-IN default"; it passes p unchanged to SelfTestMessage_Item and
 * adds no state.
 */
namespace TalmeLia.Communication.Protocol.Messages.Server.V1.SelfTest
{
    public class SelfTestMessage_TestInputDefault : SelfTestMessage_Item
    {

        public SelfTestMessage_TestInputDefault(string[] p) : base(p)
        {
        }

        public override string PerformedTestName { get => "TEST-IN default"; }

    }
}
