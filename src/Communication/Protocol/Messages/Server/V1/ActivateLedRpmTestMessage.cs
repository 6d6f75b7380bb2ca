namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    /// <summary>
    /// Received from the device, when it asks for RPM threshold
    /// </summary>
    public class ActivateLedRpmTestMessage_ThresholdRequest : ConnectedDevice.NET.Communication.Protocol.ServerMessage
    {
        public uint Max { get; }

        public ActivateLedRpmTestMessage_ThresholdRequest(string[] p)
        {
            // The maximum is in field 1; field 0 is skipped.
            Max = uint.Parse(p[1]);
        }

        public ActivateLedRpmTestMessage_ThresholdRequest(uint max)
        {
            Max = max;
        }
    }

    /// <summary>
    /// Received from the device, when LED RPM activation test state changed
    /// </summary>
    public class ActivateLedRpmTestMessage_Done : ConnectedDevice.NET.Communication.Protocol.ServerMessage
    {
        public ActivateLedRpmTestMessage_Done() : base() { }
    }
}
