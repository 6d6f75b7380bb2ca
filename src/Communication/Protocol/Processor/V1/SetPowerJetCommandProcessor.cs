/*
 * Configures the power jet. On API version 1 the device runs a step-by-step exchange, asking in
 * turn for activation mode, start and stop thresholds, TPS minimum and maximum, frequency and the
 * enabled flag, and each request is answered with the matching field. Later versions send every
 * field in one message. The two thresholds and the two TPS limits are checked against the minimum
 * and maximum carried in the device's request before they are sent. The command completes on the
 * done reply, which copies all fields into state, on a no-map error, or when a range check fails.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Communication.Protocol.Exceptions;
using TalmeLia.Communication.Protocol.Messages.Client.V1;
using TalmeLia.Communication.Protocol.Messages.Client.V2;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using TalmeLia.Models;
using TalmeLia.Models.State;
using static TalmeLia.Models.SparkDevice;

namespace TalmeLia.Communication.Protocol.Processor.V1;

public class SetPowerJetCommandProcessor : CommandProcessor<CommandResultData>
{
    private PowerJetActivationMode Mode;
    private uint ActivationThresholdStart;
    private uint ActivationThresholdStop;
    private uint TpsMin;
    private uint TpsMax;
    private uint Frequency;
    private bool Enabled;

    /// <summary>
    /// The rpm threshold arguments become the activation thresholds. Their range is checked only
    /// when the device asks for them, not here.
    /// </summary>
    public SetPowerJetCommandProcessor(PowerJetActivationMode mode, uint rpmThresholdStart, uint rpmThresholdStop, uint tpsMin, uint tpsMax, uint freq, bool enabled)
    {
        Mode = mode;
        ActivationThresholdStart = rpmThresholdStart;
        ActivationThresholdStop = rpmThresholdStop;
        TpsMin = tpsMin;
        TpsMax = tpsMax;
        Frequency = freq;
        Enabled = enabled;
    }

    protected override void Process()
    {
        ClientMessage message;
        if (AppState.ConnectedDevice.GetApiVersion() == 1)
        {
            message = new SetPowerJet_Start();
        }
        else
        {
            message = new SetPowerJet(Mode, ActivationThresholdStart, ActivationThresholdStop, TpsMin, TpsMax, Frequency, Enabled);
        }
        ClientApi.Send(message);
    }

    protected override void OnMessageReceived(SparkDevice dev, ServerMessage m)
    {
        DeviceState s = dev.State;

        if (m is SetPowerJet_ActivationModeRequest)
        {
            ClientApi.Send(new SetPowerJet_ActivationMode(Mode));
        }
        else if (m is SetPowerJet_RpmThresholdStartRequest startRequest)
        {
            // Limits are inclusive: with Min 1000 and Max 9000, both 1000 and 9000 pass, while 500
            // cancels the device's current operation and ends the command with an exception
            // holding 1000 and 9000.
            if (ActivationThresholdStart < startRequest.Min || ActivationThresholdStart > startRequest.Max)
            {
                // The device's operation is cancelled before the command completes with the error,
                // and the return stops the out-of-range value from being sent.
                ClientApi.CancelCurrentOperation();
                SendResultAndComplete(null, new ArgumentOutOfRangeLimitException(startRequest.Min, startRequest.Max));
                return;
            }
            ClientApi.Send(new SetPowerJet_ActivationThresholdStart(ActivationThresholdStart));
        }
        else if (m is SetPowerJet_RpmThresholdStopRequest stopRequest)
        {
            if (ActivationThresholdStop < stopRequest.Min || ActivationThresholdStop > stopRequest.Max)
            {
                ClientApi.CancelCurrentOperation();
                SendResultAndComplete(null, new ArgumentOutOfRangeLimitException(stopRequest.Min, stopRequest.Max));
                return;
            }
            ClientApi.Send(new SetPowerJet_ActivationThresholdStop(ActivationThresholdStop));
        }
        else if (m is SetPowerJet_TpsMinRequest tpsMinRequest)
        {
            if (TpsMin < tpsMinRequest.Min || TpsMin > tpsMinRequest.Max)
            {
                ClientApi.CancelCurrentOperation();
                SendResultAndComplete(null, new ArgumentOutOfRangeLimitException(tpsMinRequest.Min, tpsMinRequest.Max));
                return;
            }
            ClientApi.Send(new SetPowerJet_TpsMin(TpsMin));
        }
        else if (m is SetPowerJet_TpsMaxRequest tpsMaxRequest)
        {
            if (TpsMax < tpsMaxRequest.Min || TpsMax > tpsMaxRequest.Max)
            {
                ClientApi.CancelCurrentOperation();
                SendResultAndComplete(null, new ArgumentOutOfRangeLimitException(tpsMaxRequest.Min, tpsMaxRequest.Max));
                return;
            }
            ClientApi.Send(new SetPowerJet_TpsMax(TpsMax));
        }
        else if (m is SetPowerJet_FrequencyRequest)
        {
            ClientApi.Send(new SetPowerJet_Frequency(Frequency));
        }
        else if (m is SetPowerJet_EnabledRequest)
        {
            ClientApi.Send(new SetPowerJet_Enabled(Enabled));
        }
        else if (m is SetPowerJet_Done)
        {
            s.PowerJet.ActivationMode = Mode;
            // Index 0 holds the start threshold and index 1 the stop threshold; the TPS pair uses
            // the same order for minimum and maximum.
            s.PowerJet.ActivationThreshold[0] = ActivationThresholdStart;
            s.PowerJet.ActivationThreshold[1] = ActivationThresholdStop;
            s.PowerJet.ActivationTps[0] = TpsMin;
            s.PowerJet.ActivationTps[1] = TpsMax;
            s.PowerJet.ActivationFrequency = Frequency;
            s.PowerJet.Enabled = Enabled;
            SendResultAndComplete();
        }
        else if (m is SetPowerJet_ErrorNoMap)
        {
            // A no-map reply ends the command with a map error and leaves the stored power jet
            // settings unchanged.
            SendResultAndComplete(null, new MapErrorException());
        }
    }
}
