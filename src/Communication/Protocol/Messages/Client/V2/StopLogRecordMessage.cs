/*
 * Sends the single letter "E"; the V3 StopLogRecordMessage with the same name sends "i" instead.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Models;
using TalmeLia.Models.Maps;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V2
{
    public class StopLogRecordMessage : ClientMessage
    {
        public StopLogRecordMessage() : base()
        {
            Data = Encoding.ASCII.GetBytes("E");
        }
    }
}
