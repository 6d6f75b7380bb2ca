using System;

namespace TalmeLia.Communication.Protocol.Messages.Server.V2
{
    /// <summary>
    /// Received from the device, when it requests a value range for Pickup sensors
    /// </summary>
    public class SetConfiguration_PickupSensorThresholdRequest : ConnectedDevice.NET.Communication.Protocol.ServerMessage
    {
        public int Min { get; }

        public int Max { get; }

        public SetConfiguration_PickupSensorThresholdRequest(string[] p)
        {
            // Field 0 is skipped; the minimum and maximum are signed integers.
            Min = Int32.Parse(p[1]);
            Max = Int32.Parse(p[2]);
        }

        public SetConfiguration_PickupSensorThresholdRequest(int min, int max)
        {
            Min = min;
            Max = max;
        }
    }
}
