/*
 * Gives the last log record a name, using a step-by-step exchange on API version 1 and a single
 * message carrying the name on later versions. On version 1 the device asks for the name, and this
 * class checks the name's length before answering. The command ends when the device reports it is
 * done.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Communication.Protocol.Exceptions;
using TalmeLia.Communication.Protocol.Messages.Client.V1;
using TalmeLia.Communication.Protocol.Messages.Client.V2;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using TalmeLia.Models;

namespace TalmeLia.Communication.Protocol.Processor.V1;

public class SetLastLogRecordNameCommandProcessor : CommandProcessor<CommandResultData>
{
    private readonly string name;

    public SetLastLogRecordNameCommandProcessor(string name)
    {
        this.name = name;
    }

    protected override void Process()
    {
        ClientMessage message;

        // Only version 1 starts the exchange without the name; the name then goes out when the
        // device requests it.
        if(AppState.ConnectedDevice.GetApiVersion() == 1)
        {
            message = new SetLastLogRecordNameMessage_Start();
        }
        else
        {
            message = new SetLastLogRecordNameMessage(name);
        }
        ClientApi.Send(message);
    }

    protected override void OnMessageReceived(SparkDevice dev, ServerMessage m)
    {
        if (m is SetLastLogRecordName_NameRequest)
        {
            // Names of 1 to 16 characters are accepted; anything else cancels the device's request
            // and ends the command with the limits before the name is sent.
            if (name.Length < 1 || name.Length > 16)
            {
                ClientApi.CancelCurrentOperation();
                SendResultAndComplete(null, new ArgumentOutOfRangeLimitException(1, 16));
                return;
            }

            ClientApi.Send(new SetLastLogRecordNameMessage_Name(name));
        }
        else if(m is SetLastLogRecordName_Done)
        {
            // No result data is returned, so completion only signals success.
            SendResultAndComplete(null, null);
        }
    }
}
