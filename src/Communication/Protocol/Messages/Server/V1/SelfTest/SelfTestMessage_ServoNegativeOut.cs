/*
 * Self-test result item named "DCMOT-NOUT"; it passes p unchanged to SelfTestMessage_Item and adds
 * no state.
 */
namespace TalmeLia.Communication.Protocol.Messages.Server.V1.SelfTest
{
    public class SelfTestMessage_ServoNegativeOut : SelfTestMessage_Item
    {

        public SelfTestMessage_ServoNegativeOut(string[] p) : base(p)
        {
        }

        public override string PerformedTestName { get => "DCMOT-NOUT"; }

    }
}
