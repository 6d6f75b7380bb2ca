/*
 * Self-test result item named "INJ-M driving"; it passes p unchanged to SelfTestMessage_Item and
 * adds no state.
 */
namespace TalmeLia.Communication.Protocol.Messages.Server.V1.SelfTest
{
    public class SelfTestMessage_MosfetsInjDriving : SelfTestMessage_Item
    {

        public SelfTestMessage_MosfetsInjDriving(string[] p) : base(p)
        {
        }

        public override string PerformedTestName { get => "INJ-M driving"; }

    }
}
