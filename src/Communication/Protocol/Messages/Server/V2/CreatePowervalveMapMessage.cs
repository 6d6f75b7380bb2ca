using System;

using TalmeLia.Communication.Protocol.Exceptions;
using TalmeLia.Models.Maps;

namespace TalmeLia.Communication.Protocol.Messages.Server.V2
{
    //Received when the device requests the client to provide the range of X axis values for a specific powervalve map
    public class CreatePowervalveMapMessage_PointXRequest : ConnectedDevice.NET.Communication.Protocol.ServerMessage
    {
        public int MapId { get; }
        public int PointId { get; }
        public int AxisId { get; }
        public int Min { get; }
        public int Max { get; }

        public CreatePowervalveMapMessage_PointXRequest(string[] p)
        {
            MapId = Int32.Parse(p[2]);
            PointId = Int32.Parse(p[3]);
            AxisId = Int32.Parse(p[4]);
            Min = Int32.Parse(p[5]);
            Max = Int32.Parse(p[6]);
        }
    }

    //received when the device requests the client to provide the range of Y axis values for a specific powervalve map point
    public class CreatePowervalveMapMessage_PointYRequest : ConnectedDevice.NET.Communication.Protocol.ServerMessage
    {
        /// <summary>
        /// Y limits are integers here, unlike the decimal Y limits in the timing map.
        /// </summary>
        public MapType MapType { get; }
        public int MapId { get; }
        public int PointId { get; }
        public int AxisId { get; }
        public int Min { get; }
        public int Max { get; }

        public CreatePowervalveMapMessage_PointYRequest(string[] p)
        {
            MapType = (MapType)Enum.Parse(MapType.GetType(), p[1]);
            MapId = Int32.Parse(p[2]);
            PointId = Int32.Parse(p[3]);
            AxisId = Int32.Parse(p[4]);
            Min = Int32.Parse(p[5]);
            Max = Int32.Parse(p[6]);
        }
    }
}
