/*
 * Writes the engine ignition and stator configuration to the device and, once the device confirms,
 * into the local ElreTo configuration. The connected device's API version picks the exchange.
 * Version 1 sends only a start message, after which the device asks for values one at a time and
 * each request is answered from the stored fields. Other versions send every value in one message.
 * Both paths end on the same done reply, which copies the values into the device state and
 * completes the command.
 */
using Avalonia.Media;
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Communication.Protocol.Messages.Client.TalmeLiaOne.V1;
using TalmeLia.Communication.Protocol.Messages.Client.V1;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using TalmeLia.Models;
using TalmeLia.Models.State;
using ClientMessage = ConnectedDevice.NET.Communication.Protocol.ClientMessage;

namespace TalmeLia.Communication.Protocol.Processor.V1
{
    public class SetEngineConfigurationCommandProcessor : CommandProcessor<CommandResultData>
    {
        public SetEngineConfigurationCommandProcessor(EngineIgnition ign, uint engineStrokes, uint pulses, uint missingPluses, uint tdcPulses, uint sparkAdvancePluses, uint pickupThreshold, uint startupRev, uint ignDelay, uint ignCoildWd)
        {
            this.Ignition = ign;
            this.Strokes = engineStrokes;
            this.Pulses = pulses;
            this.MissingPulses = missingPluses;
            this.TdcPulses = tdcPulses;
            this.SparkAdvancePulses = sparkAdvancePluses;
            this.PickupThreshold = pickupThreshold;
            this.StartupRevolutions = startupRev;
            this.IgnitionDelay = ignDelay;
            this.IgnitionCoildWd = ignCoildWd;
        }

        /// <summary>
        /// Values held from construction until they are sent and, after confirmation, copied into
        /// the local configuration.
        /// </summary>
        private EngineIgnition Ignition;
        private uint Strokes;
        private uint Pulses;
        private uint MissingPulses;
        private uint TdcPulses;
        private uint SparkAdvancePulses;
        private uint PickupThreshold;
        private uint StartupRevolutions;
        private uint IgnitionDelay;
        private uint IgnitionCoildWd;

        protected override void Process()
        {
            ClientMessage msg;

            // The version is read from AppState's connected device, not from the device passed to
            // OnMessageReceived.
            if (AppState.ConnectedDevice.GetApiVersion() == 1)
                msg = new SetEngineConfiguration_Start();
            else
                msg = new Messages.Client.V2.SetEngineConfiguration(Ignition, Strokes, Pulses, MissingPulses, TdcPulses, SparkAdvancePulses, PickupThreshold, StartupRevolutions, IgnitionDelay, IgnitionCoildWd);

            ClientApi.Send(msg);
        }

        protected override void OnMessageReceived(SparkDevice dev, ServerMessage m)
        {
            DeviceState state = dev.State;

            // Each request type is answered with only its matching value, so the order of values
            // follows the order of the device's requests.
            if (m is SetStatorType_TypeRequest)
                ClientApi.Send(new SetEngineConfiguration_Type(Ignition));
            else if (m is SetStatorType_StrokesRequest)
                ClientApi.Send(new SetEngineConfiguration_Strokes(Strokes));
            else if (m is SetStatorType_PulsesRequest)
                ClientApi.Send(new SetEngineConfiguration_Pulses(Pulses));
            else if (m is SetStatorType_MissingPulsesRequest)
                ClientApi.Send(new SetEngineConfiguration_MissingPulses(MissingPulses));
            else if (m is SetStatorType_TdcPulsesRequest)
                ClientApi.Send(new SetEngineConfiguration_TdcPulses(TdcPulses));
            else if (m is SetStatorType_SparkAdvancePulsesRequest)
                ClientApi.Send(new SetEngineConfiguration_SparkAdvancePulses(SparkAdvancePulses));
            else if (m is SetStatorType_Done)
            {
                // The local configuration is updated only after the device confirms. It expects
                // the startup read to have created an ElreToConfiguration; other models get null
                // here.
                ElreToConfiguration conf = state.CurrentConfiguration as ElreToConfiguration;

                // Strokes is cast to WorkingMode by numeric value, so a Strokes of 4 becomes the
                // WorkingMode with value 4, whether or not such a member is defined.
                conf.WorkingMode = (EngineIgnition.WorkingMode)Strokes;
                conf.Ignition = Ignition;
                conf.Pulses = Pulses;
                conf.MissingPulses = MissingPulses;
                conf.TdcPulses = TdcPulses;
                conf.SparkAdvancePulses = SparkAdvancePulses;
                conf.PickupThreshold = PickupThreshold;
                conf.StartupRevolutions = StartupRevolutions;
                conf.IgnitionDelay = IgnitionDelay;
                conf.IgnitionCoildWd = IgnitionCoildWd;

                SendResultAndComplete(null);
            }
        }
    }
}
