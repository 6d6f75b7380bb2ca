/*
 * Parses a signed map id from field 0 after a length check that throws ProtocolException on an
 * empty array; the int constructor sets the id directly.
 */
using ConnectedDevice.NET.Exceptions;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    public class LogDownloadMessage_MapLoaded : LogDownloadMessage_Data
    {
	    public LogDownloadMessage_MapLoaded(string[] p) : base()
	    {
		    if (p.Length < 1)
			    throw new ProtocolException("Received invalid data item (length = " + p.Length.ToString() + ")");

		    MapId = int.Parse(p[0]);
	    }
	    public LogDownloadMessage_MapLoaded(int mapId) : base()
	    {
		    MapId = mapId;
	    }

        public int MapId { get; }
    }
}
