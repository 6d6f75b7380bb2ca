/*
 * Self-test result item named "IGN-M driving"; it passes p unchanged to SelfTestMessage_Item and
 * adds no state.
 */
namespace TalmeLia.Communication.Protocol.Messages.Server.V1.SelfTest
{
    public class SelfTestMessage_MosfetsIgnDriving : SelfTestMessage_Item
    {

        public SelfTestMessage_MosfetsIgnDriving(string[] p) : base(p)
        {
        }

        public override string PerformedTestName { get => "IGN-M driving"; }

    }
}
