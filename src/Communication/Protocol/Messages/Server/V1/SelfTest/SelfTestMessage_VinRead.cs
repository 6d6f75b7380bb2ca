/*
 * Self-test item named "Vin Read": parsed fields set Value from p[2] after base(p), while the
 * second constructor forwards a value and error flag to the base.
 */
namespace TalmeLia.Communication.Protocol.Messages.Server.V1.SelfTest
{
    public class SelfTestMessage_VinRead : SelfTestMessage_Item
    {

        public SelfTestMessage_VinRead(string[] p) : base(p)
        {
            this.Value = p[2];
        }

        public SelfTestMessage_VinRead(float value, bool error) : base(value, error)
        {

        }

        public override string PerformedTestName { get => "Vin Read"; }

    }
}
