/*
 * Sets the function of the multi-purpose pin. On API version 1 the device asks for the type after
 * the start message; later versions send the type directly. The chosen type is copied into the
 * device state only when the done message arrives, and that message also completes the command.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Communication.Protocol.Messages.Client.V1;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using TalmeLia.Models;

namespace TalmeLia.Communication.Protocol.Processor.V1;

public class SetMultiPurposePinFunctionTypeCommandProcessor : CommandProcessor<CommandResultData>
{
    private SparkDevice.MultiPurposePinFunctionType Type;

    public SetMultiPurposePinFunctionTypeCommandProcessor(SparkDevice.MultiPurposePinFunctionType type)
    {
        Type = type;
    }

    protected override void Process()
    {
        ConnectedDevice.NET.Communication.Protocol.ClientMessage message;

        if(AppState.ConnectedDevice.GetApiVersion() == 1)
        {
            message = new SetMultiPurposePinFunctionType_Start();
        }
        else
        {
            message = new Messages.Client.V2.SetMultiPurposePinFunctionType(Type);
        }
        ClientApi.Send(message);
    }

    protected override void OnMessageReceived(SparkDevice dev, ConnectedDevice.NET.Communication.Protocol.ServerMessage m)
    {
        var state = dev.State;

        if (m is SetMultiPurposePinFunctionType_TypeRequest)
        {
            // Answers the device's request in the version 1 exchange with the type given to the
            // constructor.
            ClientApi.Send(new SetMultiPurposePinFunctionType_Type(Type));
        }
        else if(m is SetMultiPurposePinFunctionType_Done)
        {
            state.CurrentMultiPurposePinFunctionType = Type;
            SendResultAndComplete(null, null);
        }
    }
}
