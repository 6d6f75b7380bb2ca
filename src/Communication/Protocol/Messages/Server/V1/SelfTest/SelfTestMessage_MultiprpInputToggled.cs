/*
 * Self-test result item named "Multi purpose Input Toggled"; it passes p unchanged to
 * SelfTestMessage_Item, adding no state.
 */
namespace TalmeLia.Communication.Protocol.Messages.Server.V1.SelfTest
{
    public class SelfTestMessage_MultiprpInputToggled : SelfTestMessage_Item
    {

        public SelfTestMessage_MultiprpInputToggled(string[] p) : base(p)
        {
        }

        public override string PerformedTestName { get => "Multi purpose Input Toggled"; }

    }
}
