using TalmeLia.Communication.Protocol.Exceptions;
using TalmeLia.Models.Maps;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    /// <summary>
    /// Received from the device, when it asks for an ID for the map we're about to send
    /// </summary>
    public class CreateMapMessage_IdRequest : ConnectedDevice.NET.Communication.Protocol.ServerMessage
    {
        public uint Min { get; }
        public uint Max { get; }

        /// <summary>
        /// Field 0 is skipped; fields 1 and 2 hold the allowed id range. Bad text makes uint.Parse
        /// throw.
        /// </summary>
        public CreateMapMessage_IdRequest(string[] p)
        {
            Min = uint.Parse(p[1]);
            Max = uint.Parse(p[2]);
        }

        public CreateMapMessage_IdRequest(uint min, uint max)
        {
            Min = min;
            Max = max;
        }
    }

    /// <summary>
    /// Received from the device, when all the points are created correctly
    /// </summary>
    public class CreateMapMessage_Done : ConnectedDevice.NET.Communication.Protocol.ServerMessage
    {
        public CreateMapMessage_Done() { }
    }

    /// <summary>
    /// Received from the device, when something wrong happens during map creation
    /// </summary>
    public class CreateMapMessage_Aborted : ConnectedDevice.NET.Communication.Protocol.ServerMessage
    {
        /// <summary>
        /// Signed, unlike the unsigned map ids used elsewhere in the protocol.
        /// </summary>
        public int MapId { get; }

        public CreateMapMessage_Aborted(string[] p)
        {
            MapId = int.Parse(p[1]);
        }
    }

    /// <summary>
    /// The device sends the allowed fixed advance range, parsed with the app's two-decimal float
    /// format.
    /// </summary>
    public class CreateMapMessage_FixedAdvanceRequest : ConnectedDevice.NET.Communication.Protocol.ServerMessage
    {
        public float Min { get; }
        public float Max { get; }
        public CreateMapMessage_FixedAdvanceRequest(string[] p)
        {
            Min = float.Parse(p[1], App.FLOAT_FORMAT_2);
            Max = float.Parse(p[2], App.FLOAT_FORMAT_2);
        }
    }

    public class CreateMapMessage_FixedAdvance : ConnectedDevice.NET.Communication.Protocol.ServerMessage
    {
        /// <summary>
        /// Parsed as decimal rather than float, so the two-decimal value keeps its exact digits.
        /// </summary>
        public decimal FixedAdvance { get; }

        public CreateMapMessage_FixedAdvance(string[] p)
        {
            FixedAdvance = decimal.Parse(p[1], App.FLOAT_FORMAT_2);
        }
    }
}
