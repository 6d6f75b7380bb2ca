/*
 * Sends the single letter "i"; the V2 StopLogRecordMessage of the same name sends "E" instead.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Models;
using TalmeLia.Models.Maps;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V3
{
    public class StopLogRecordMessage : ClientMessage
    {
        public StopLogRecordMessage() : base()
        {
            Data = Encoding.ASCII.GetBytes("i");
        }
    }
}
