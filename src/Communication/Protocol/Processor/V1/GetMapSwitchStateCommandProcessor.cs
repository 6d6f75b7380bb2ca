/*
 * Reads the map-switch settings from the device and writes them into dev.State.MapSwitch. There is
 * no result payload: once a MapSwitchStateMessage arrives, the three fields are copied and the
 * command completes with no data; other messages are ignored.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Communication.Protocol.Messages.Client.V1;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using TalmeLia.Models;
using System.Diagnostics;

#pragma warning disable CS8625

namespace TalmeLia.Communication.Protocol.Processor.V1
{
    public class GetMapSwitchStateCommandProcessor: CommandProcessor<CommandResultData>
    {
        protected override void Process()
        {
            ClientApi.Send(new GetCurrentMapSwitchStateMessage());
        }

        protected override void OnMessageReceived(SparkDevice dev, ConnectedDevice.NET.Communication.Protocol.ServerMessage m)
        {
            if (m is MapSwitchStateMessage state)
            {
  
                dev.State.MapSwitch.Enabled = state.Enabled;
                dev.State.MapSwitch.FirstMapId = state.FirstMapId;
                dev.State.MapSwitch.SecondMapId = state.SecondMapId;

                // Completed without a result object; callers read the settings from the device
                // state.
                SendResultAndComplete();
            }

            
        }

    }
}
