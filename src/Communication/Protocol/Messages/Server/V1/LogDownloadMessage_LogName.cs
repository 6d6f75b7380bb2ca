/*
 * Takes the log name verbatim from field 0 and throws ProtocolException with the array length when
 * the array is empty; the string constructor skips that check.
 */
using ConnectedDevice.NET.Exceptions;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    public class LogDownloadMessage_LogName : LogDownloadMessage_Data
    {
	    public LogDownloadMessage_LogName(string[] p) : base()
	    {
		    if (p.Length < 1)
			    throw new ProtocolException("Received invalid data item (length = " + p.Length.ToString() + ")");

		    Name = p[0];
	    }
	    public LogDownloadMessage_LogName(string name) : base()
	    {
		    Name = name;
	    }

        public string Name { get; }
    }
}
