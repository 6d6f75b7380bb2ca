using System;

using TalmeLia.Communication.Protocol.Exceptions;
using TalmeLia.Models.Maps;

namespace TalmeLia.Communication.Protocol.Messages.Server.V2
{
    /// <summary>
    /// Received from the device, when it requests that we update the range of Y values for a specific map point
    /// </summary>
    public class CreateInjectionMapMessage_PointYRequest : ConnectedDevice.NET.Communication.Protocol.ServerMessage
    {
        /// <summary>
        /// The constructor never sets MapType, so it always holds the enum default.
        /// </summary>
        public MapType MapType { get; }

        public int MapId { get; }

        public int PointId { get; }

        public int AxisId { get; }

        public byte Min { get; }

        public byte Max { get; }

        public CreateInjectionMapMessage_PointYRequest(string[] p)
        {
            MapId = Int32.Parse(p[2]);
            PointId = Int32.Parse(p[3]);
            AxisId = Int32.Parse(p[4]);
            // Byte.Parse throws for values outside the range 0 to 255.
            Min = Byte.Parse(p[5]);
            Max = Byte.Parse(p[6]);
        }
    }

    /// <summary>
    /// Received from the device, when it requests that we update the Z range of the map
    /// </summary>
    public class CreateInjectionMapMessage_PointZRequest : ConnectedDevice.NET.Communication.Protocol.ServerMessage
    {
        /// <summary>
        /// Not set by the constructor either, so it keeps the enum default.
        /// </summary>
        public MapType MapType { get; }

        public int MapId { get; }

        public int PointId { get; }

        public int AxisId { get; }

        public byte Min { get; }

        public byte Max { get; }

        public CreateInjectionMapMessage_PointZRequest(string[] p)
        {
            MapId = Int32.Parse(p[2]);
            PointId = Int32.Parse(p[3]);
            AxisId = Int32.Parse(p[4]);
            Min = Byte.Parse(p[5]);
            Max = Byte.Parse(p[6]);
        }
    }

    //Received when the device requests the client to provide the range of X axis values for a specific Injection map
    public class CreateInjectionMapMessage_PointXRequest : ConnectedDevice.NET.Communication.Protocol.ServerMessage
    {
        public int MapId { get; }
        public int PointId { get; }
        public int AxisId { get; }
        public int Min { get; }
        public int Max { get; }

        public CreateInjectionMapMessage_PointXRequest(string[] p)
        {
            MapId = Int32.Parse(p[2]);
            PointId = Int32.Parse(p[3]);
            AxisId = Int32.Parse(p[4]);
            Min = Int32.Parse(p[5]);
            Max = Int32.Parse(p[6]);
        }
    }
}
