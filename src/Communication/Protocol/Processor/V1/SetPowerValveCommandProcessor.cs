/*
 * Configures the power valve's type, rpm activation threshold, enabled flag and inverted logic.
 * API version 1 uses an exchange in which the device asks for the type, then for the threshold
 * with its allowed range, then for the enabled flag. Later versions send all four values at once.
 * The command completes on the done reply, which stores all four values in state, or on a no-map
 * error.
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

public class SetPowerValveCommandProcessor : CommandProcessor<CommandResultData>
{
    private PowerValveType Type;
    private uint ActivationThreshold;
    private bool Enabled;
    private bool InvertedLogic;

    public SetPowerValveCommandProcessor(PowerValveType type, uint rpmThreshold, bool enabled, bool inverted)
    {
        Type = type;
        ActivationThreshold = rpmThreshold;
        Enabled = enabled;
        InvertedLogic = inverted;
    }

    protected override void Process()
    {
        // The conditional picks between the two message types in a single expression; the version
        // 1 start message is built with none of the settings.
        ClientApi.Send(AppState.ConnectedDevice.GetApiVersion() == 1 ? new SetPowerValve_Start() : new SetPowerValve(Type, ActivationThreshold, Enabled, InvertedLogic));
    }

    protected override void OnMessageReceived(SparkDevice dev, ServerMessage m)
    {
        DeviceState s = dev.State;

        switch (m)
        {
            case SetPowerValve_TypeRequest:
                {
                    ClientApi.Send(new SetPowerValve_Type(Type));
                    break;
                }
            case SetPowerValve_RpmThresholdRequest req:
                {
                    // The threshold must lie within the request's Min and Max, inclusive. Outside
                    // that range the device operation is cancelled, the command fails with those
                    // limits, and the return skips the send.
                    if (ActivationThreshold < req.Min || ActivationThreshold > req.Max)
                    {
                        ClientApi.CancelCurrentOperation();
                        SendResultAndComplete(null, new ArgumentOutOfRangeLimitException(req.Min, req.Max));
                        return;
                    }
                    ClientApi.Send(new SetPowerValve_ActivationThreshold(ActivationThreshold));
                    break;
                }
            case SetPowerValve_EnabledRequest:
                {
                    ClientApi.Send(new SetPowerValve_Enabled(Enabled));
                    break;
                }
            case SetPowerValve_Done:
                {
                    s.PowerValve.Enabled = Enabled;
                    s.PowerValve.Type = Type;
                    s.PowerValve.ActivationThreshold = ActivationThreshold;
                    s.PowerValve.InvertedLogic = InvertedLogic;
                    SendResultAndComplete();
                    break;
                }
            // A no-map reply fails the command with a map error and leaves the stored power valve
            // settings unchanged.
            case SetPowerValve_ErrorNoMap:
                {
                    SendResultAndComplete(null, new MapErrorException());
                    break;
                }
        }
    }
}
