/*
 * Asks the device for its current configuration and accepts the reply in either of two server
 * message shapes. Process creates a fresh result holder and sends the request. OnMessageReceived
 * fills that result from whichever configuration message arrives, stores the same object on the
 * device state and completes. Any other message is ignored, so the command stays open until a
 * matching reply comes.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Communication;
using TalmeLia.Communication.Protocol.Messages.Client.V1;
using TalmeLia.Communication.Protocol.Messages.Server.TalmeLiaOne.V1;
using TalmeLia.Communication.Protocol.Messages.Server.TalmeLiaOne.V2;
using TalmeLia.Models;
using TalmeLia.Models.State;

namespace TalmeLia.Communication.Protocol.Processor.V1
{
    public class GetCurrentConfigurationCommandProcessor: CommandProcessor<GetCurrentConfigurationCommandProcessor.GetCurrentConfigurationCommandResultData>
    {
        public class GetCurrentConfigurationCommandResultData: CommandResultData
        {
            public BaseSparkConfiguration Config;
        }

        private GetCurrentConfigurationCommandResultData result;

        protected override void Process()
        {
            // Recreated on each run so that a restarted processor does not hand back the last
            // run's configuration.
            result = new GetCurrentConfigurationCommandResultData();
            ClientApi.Send(new GetConfigurationMessage());
        }

        protected override void OnMessageReceived(SparkDevice dev, ServerMessage m)
        {
            DeviceState state = dev.State;

            if (m is CurrentConfigurationMessage)
            {
                CurrentConfigurationMessage cfg = (CurrentConfigurationMessage)m;
                result.Config = cfg.Config;
                // The device state gets the same configuration object as the result, set before
                // completion so it is already current when the caller is notified.
                state.CurrentConfiguration = result.Config;
                SendResultAndComplete(result);
            } else if (m is TalmeLia.Communication.Protocol.Messages.Server.TalmeLiaOne.V2.CurrentConfiguration)
            {
                TalmeLia.Communication.Protocol.Messages.Server.TalmeLiaOne.V2.CurrentConfiguration cfg = (TalmeLia.Communication.Protocol.Messages.Server.TalmeLiaOne.V2.CurrentConfiguration)m;
                // The V2 reply is handled exactly like the V1 one: same result field, same state
                // update, same completion.
                result.Config = cfg.Config;
                state.CurrentConfiguration = result.Config;
                SendResultAndComplete(result);
            }

        }
    }
}
