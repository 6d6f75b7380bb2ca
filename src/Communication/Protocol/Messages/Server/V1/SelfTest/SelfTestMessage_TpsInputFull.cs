/*
 * Self-test item named "TPS-IN FS" that stores p[2] as Value after base(p); p needs three fields.
 */
namespace TalmeLia.Communication.Protocol.Messages.Server.V1.SelfTest
{
    public class SelfTestMessage_TpsInputFull : SelfTestMessage_Item
    {

        public SelfTestMessage_TpsInputFull(string[] p) : base(p)
        {
            this.Value = p[2];
        }

        public override string PerformedTestName { get => "TPS-IN FS"; }

    }
}
