/*
 * Switches the rev limiter on or off and passes the limiter rpm the device reports to the engine
 * view model: the rpm from the on reply, or zero when the device reports the limiter off. Either
 * reply completes the command.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Communication.Protocol.Messages.Client.V1;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using TalmeLia.Models;
using TalmeLia.Models.State;

namespace TalmeLia.Communication.Protocol.Processor.V1;

public class SetRevLimiterCommandProcessor : CommandProcessor<CommandResultData>
{
    private bool Activate;

    public SetRevLimiterCommandProcessor(bool activate) : base(COMMAND_TIMEOUT_SHORT, false)
    {
        Activate = activate;
    }

    protected override void Process()
    {
        ClientMessage message = null;

        if (Activate)
        {
            message = new SetRevLimiterOnMessage();
        }
        else
        {
            message = new SetRevLimiterOffMessage();
        }
        ClientApi.Send(message);
    }

    protected override void OnMessageReceived(SparkDevice dev, ServerMessage m)
    {
        DeviceState s = dev.State;

        if (m is RevLimiterStateOffMessage)
        {
            // The off reply is passed to the view model as a limiter of zero rpm.
            App.ENGINE_VIEWMODEL.SetLimiter(0);
            SendResultAndComplete();
        }
        else if (m is RevLimiterStateOnMessage msg)
        {
            App.ENGINE_VIEWMODEL.SetLimiter(msg.RPM);
            SendResultAndComplete();
        }
    }
}
