/*
 * Changes the device PIN. Version 1 devices get a start message and later ask for the new PIN,
 * while later versions receive the PIN in the first message. The command completes when the device
 * reports that the PIN has changed.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Communication.Protocol.Messages.Client.V1;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using TalmeLia.Models;

namespace TalmeLia.Communication.Protocol.Processor.V1;

public class SetPinCommandProcessor : CommandProcessor<CommandResultData>
{
    private string NewPin;

    /// <summary>
    /// The infinite timeout constant is passed to the base class here instead of a finite one.
    /// </summary>
    public SetPinCommandProcessor(string pin) : base(COMMAND_TIMEOUT_INFINITE)
    {
        NewPin = pin;
    }

    protected override void Process()
    {
        ConnectedDevice.NET.Communication.Protocol.ClientMessage message;

        if(AppState.ConnectedDevice.GetApiVersion() == 1)
        {
            message = new ChangePinMessage_Start();
        }
        else
        {
            message = new Messages.Client.V2.ChangePinMessage(NewPin);
        }
        ClientApi.Send(message);
    }

    protected override void OnMessageReceived(SparkDevice s, ServerMessage m)
    {
        if (m is PinLockMessage_NewPinRequest)
        {
            ClientApi.Send(new ChangePinMessage_SetNewPin(NewPin));
        }
        else if (m is PinLockMessage_PinChanged)
        {
            SendResultAndComplete();
        }
    }
}
