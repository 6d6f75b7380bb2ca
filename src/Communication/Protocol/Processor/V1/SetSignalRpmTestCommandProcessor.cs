/*
 * Switches the signal RPM test on or off. Process picks the opening message from the requested
 * state and the device API version. Under version 1, turning the test on takes a second step in
 * which the device asks for the threshold, while later versions send the threshold at once. The
 * command completes when the device reports the test off or on, and that report, not the request,
 * sets the stored state.
 */
using TalmeLia.Communication.Protocol.Exceptions;
using TalmeLia.Communication.Protocol.Messages.Client.V1;
using TalmeLia.Communication.Protocol.Messages.Client.V2;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using TalmeLia.Models;
using TalmeLia.Models.State;
using ConnectedDevice.NET.Communication.Protocol;


namespace TalmeLia.Communication.Protocol.Processor.V1
{
    public class SetSignalRpmTestCommandProcessor : CommandProcessor<CommandResultData>
    {
        private Models.State.SignalRpmTestState state;

        private int rpmThreshold;

        public SetSignalRpmTestCommandProcessor(Models.State.SignalRpmTestState state, int rpmThreshold = 0) : base()
        {
            this.state = state;
            this.rpmThreshold = rpmThreshold;
        }

        protected override void Process()
        {
            ClientMessage? m = null;
            // With the default threshold of 0, turning the test on under API version 2 or later
            // sends 0 as the threshold.
            if (state == Models.State.SignalRpmTestState.OFF)
            {
                m = new SetSignalRpmTestOffMessage();
            }
            else if (state == Models.State.SignalRpmTestState.ON)
            {
                if (AppState.ConnectedDevice.GetApiVersion() == 1)
                {
                    m = new SetSignalRpmTestOnMessage_Start();
                }
                else
                {
                    m = new SetSignalRpmTestOnMessage(rpmThreshold);
                }
            }

            ClientApi.Send(m);

        }

        protected override void OnMessageReceived(SparkDevice dev, ServerMessage m)
        {
            DeviceState ds = dev.State;
            if (m is SignalRpmTestMessage_ThresholdRequest request)
            {

                // Rejects negatives and anything above the device maximum; e.g. 9000 with a
                // maximum of 8000 cancels and completes with an error whose lower bound is null.
                if (rpmThreshold < 0 || rpmThreshold > request.Max)
                {
                    ClientApi.CancelCurrentOperation();
                    SendResultAndComplete(null, new ArgumentOutOfRangeLimitException(null, request.Max));
                }
                else
                {
                    ClientApi.Send(new SetSignalRpmTestOnMessage_Threshold(rpmThreshold));
                }
            }
            else if (m is SignalRpmTestStateOffMessage)
            {
                ds.SignalRpmTestState = Models.State.SignalRpmTestState.OFF;
                SendResultAndComplete(null, null);
            }
            else if (m is SignalRpmTestStateOnMessage stateOn)
            {

                ds.SignalRpmTestState = Models.State.SignalRpmTestState.ON;
                // Records the RPM the device reports rather than the requested threshold.
                ds.SignalRpmTestThreshold = stateOn.RPM;
                SendResultAndComplete(null, null);
            }

        }
    }
}
