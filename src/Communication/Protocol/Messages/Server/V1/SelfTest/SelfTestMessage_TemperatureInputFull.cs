/*
 * Self-test item named "Temperature Input Full-Scale" storing p[2] as Value after base(p); p needs
 * three fields.
 */
namespace TalmeLia.Communication.Protocol.Messages.Server.V1.SelfTest
{
    public class SelfTestMessage_TemperatureInputFull : SelfTestMessage_Item
    {

        public SelfTestMessage_TemperatureInputFull(string[] p) : base(p)
        {
            this.Value = p[2];
        }

        public override string PerformedTestName { get => "Temperature Input Full-Scale"; }

    }
}
