/*
 * Self-test result item named "DCMOT-POUT"; it passes p unchanged to SelfTestMessage_Item and adds
 * no state.
 */
namespace TalmeLia.Communication.Protocol.Messages.Server.V1.SelfTest
{
    public class SelfTestMessage_ServoPositiveOut : SelfTestMessage_Item
    {

        public SelfTestMessage_ServoPositiveOut(string[] p) : base(p)
        {
        }

        public override string PerformedTestName { get => "DCMOT-POUT"; }

    }
}
