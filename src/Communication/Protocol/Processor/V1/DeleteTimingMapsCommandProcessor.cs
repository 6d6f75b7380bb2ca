/*
 * Deletes all timing maps. The device's type request is answered with the timing type. On the done
 * message every cached timing map that is not null and has an Id above 0 is emptied, and the
 * command completes.
 */
using System.Linq;
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Communication.Protocol.Messages.Client.V1;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using TalmeLia.Models;
using TalmeLia.Models.Maps;
using TalmeLia.Models.State;

namespace TalmeLia.Communication.Protocol.Processor.V1
{
    public class DeleteTimingMapsCommandProcessor : DeleteMapsCommandProcessor
    {
        public DeleteTimingMapsCommandProcessor()
        {
        }

        protected override void OnMessageReceived(SparkDevice dev, ServerMessage m)
        {
            DeviceState state = dev.State;

            if (m is DeleteMapsMessage_TypeRequest)
            {
                ClientApi.Send(new DeleteMapsMessage_MapType(MapType.MAP_TIMING));
            }
            else if (m is DeleteMapsMessage_Done)
            {
                var stm = state.StoredTimingMaps;
                // Entries with Id 0 and null entries are left as they are.
                var notEmptyMaps = stm.Where(mp => mp.Value != null && mp.Value.Id > 0);
                // ToList materializes the filtered entries before ForEach.
                notEmptyMaps?.ToList().ForEach(mp => mp.Value.SetEmpty());

                SendResultAndComplete(null);
            }
        }
    }
}
