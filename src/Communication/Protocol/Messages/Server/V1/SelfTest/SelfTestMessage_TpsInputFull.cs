namespace TalmeLia.Communication.Protocol.Messages.Server.V1.SelfTest
{
    public class SelfTestMessage_TpsInputFull : SelfTestMessage_Item
    {

        public SelfTestMessage_TpsInputFull(string[] p) : base(p)
        {
            this.Value = p[2];
        }

        /// <summary>
        /// This full-scale step reports the same display name as the default TPS step.
        /// </summary>
        public override string PerformedTestName { get => "TPS-IN default"; }

    }
}
