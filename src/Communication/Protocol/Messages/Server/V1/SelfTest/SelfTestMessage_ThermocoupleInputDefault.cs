/*
 * Self-test item named "TC-IN default" that also stores p[2] as Value after base(p), so p needs
 * three fields.
 */
namespace TalmeLia.Communication.Protocol.Messages.Server.V1.SelfTest
{
    public class SelfTestMessage_ThermocoupleInputDefault : SelfTestMessage_Item
    {

        public SelfTestMessage_ThermocoupleInputDefault(string[] p) : base(p)
        {
            this.Value = p[2];
        }

        public override string PerformedTestName { get => "TC-IN default"; }

    }
}
