using System;

using TalmeLia.Communication.Protocol.Exceptions;
using TalmeLia.Models.Maps;

namespace TalmeLia.Communication.Protocol.Messages.Server.V2
{
    //received when the device requests the client to provide the range of X axis values for a specific timing map point
    public class CreateTimingMapMessage_PointXRequest : ConnectedDevice.NET.Communication.Protocol.ServerMessage
    {
        public int MapId { get; }
        public int PointId { get; }
        public int AxisId { get; }
        public int Min { get; }
        public int Max { get; }

        public CreateTimingMapMessage_PointXRequest(string[] p)
        {
            // Field 1 is not read here, although the Y request parses it as the map type.
            MapId = Int32.Parse(p[2]);
            PointId = Int32.Parse(p[3]);
            AxisId = Int32.Parse(p[4]);
            Min = Int32.Parse(p[5]);
            Max = Int32.Parse(p[6]);
        }
    }

    //received when the device requests the client to provide the range of Y axis values for a specific timing map point
    public class CreateTimingMapMessage_PointYRequest : ConnectedDevice.NET.Communication.Protocol.ServerMessage
    {
        public MapType MapType { get; }
        public int MapId { get; }
        public int PointId { get; }
        public int AxisId { get; }
        public decimal Min { get; }
        public decimal Max { get; }
        
        public CreateTimingMapMessage_PointYRequest(string[] p)
        {
            // Enum.Parse throws when field 1 is not a known MapType name or number.
            MapType = (MapType)Enum.Parse(MapType.GetType(), p[1]);
            MapId = Int32.Parse(p[2]);
            PointId = Int32.Parse(p[3]);
            AxisId = Int32.Parse(p[4]);
            // Y limits are decimals with two decimal places, while X limits are integers.
            Min = decimal.Parse(p[5], App.FLOAT_FORMAT_2);
            Max = decimal.Parse(p[6], App.FLOAT_FORMAT_2);
        }
    }
}
