/*
 * Self-test result item named "PJ/SERVO output"; p goes unchanged to SelfTestMessage_Item, with no
 * added state.
 */
namespace TalmeLia.Communication.Protocol.Messages.Server.V1.SelfTest
{
    public class SelfTestMessage_PjServoOut : SelfTestMessage_Item
    {

        public SelfTestMessage_PjServoOut(string[] p) : base(p)
        {
        }

        public override string PerformedTestName { get => "PJ/SERVO output"; }

    }
}
