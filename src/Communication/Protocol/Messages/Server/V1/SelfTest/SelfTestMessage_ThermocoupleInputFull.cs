/*
 * Self-test item named "TC-IN FS" that stores p[2] as Value after base(p); p needs three fields.
 */
namespace TalmeLia.Communication.Protocol.Messages.Server.V1.SelfTest
{
    public class SelfTestMessage_ThermocoupleInputFull : SelfTestMessage_Item
    {

        public SelfTestMessage_ThermocoupleInputFull(string[] p) : base(p)
        {
            this.Value = p[2];
        }

        public override string PerformedTestName { get => "TC-IN FS"; }

    }
}
