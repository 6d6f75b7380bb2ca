/*
 * Self-test result item named "M-feedback"; all field handling is left to SelfTestMessage_Item,
 * and it adds no state.
 */
namespace TalmeLia.Communication.Protocol.Messages.Server.V1.SelfTest
{
    public class SelfTestMessage_MosfetsFeedback : SelfTestMessage_Item
    {

        public SelfTestMessage_MosfetsFeedback(string[] p) : base(p)
        {
        }

        public override string PerformedTestName { get => "M-feedback"; }

    }
}
