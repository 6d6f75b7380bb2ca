/*
 * Self-test result item named "MPURP-IN default"; it passes p unchanged to SelfTestMessage_Item
 * and adds no state.
 */
namespace TalmeLia.Communication.Protocol.Messages.Server.V1.SelfTest
{
    public class SelfTestMessage_MultiprpInputDefault : SelfTestMessage_Item
    {

        public SelfTestMessage_MultiprpInputDefault(string[] p) : base(p)
        {
        }

        public override string PerformedTestName { get => "MPURP-IN default"; }

    }
}
