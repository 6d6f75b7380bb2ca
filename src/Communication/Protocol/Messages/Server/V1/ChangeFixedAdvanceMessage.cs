using TalmeLia.Models;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    /// <summary>
    /// Received from the device, when a request for fixed advance value change it's accepted
    /// </summary>
    public class ChangeFixedAdvanceMessage_Done : ConnectedDevice.NET.Communication.Protocol.ServerMessage
    {
        public ChangeFixedAdvanceMessage_Done() : base() { }
    }

    /// <summary>
    /// Received from the device, when a request for fixed advance value change is pending
    /// </summary>
    public class ChangeFixedAdvanceMessage_Request : ConnectedDevice.NET.Communication.Protocol.ServerMessage
    {
        /// <summary>
        /// Decimal keeps the two-decimal range limits exact when a value is compared against them.
        /// </summary>
        public decimal Min { get; }

        public decimal Max { get; }

        public ChangeFixedAdvanceMessage_Request(string[] p)
        {
            Min = decimal.Parse(p[1], App.FLOAT_FORMAT_2);
            Max = decimal.Parse(p[2], App.FLOAT_FORMAT_2);
        }

        public ChangeFixedAdvanceMessage_Request(decimal min, decimal max)
        {
            Min = min;
            Max = max;
        }
    }
}
