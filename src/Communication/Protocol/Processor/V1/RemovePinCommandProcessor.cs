/*
 * Removes the device's PIN through the change-PIN flow. Version 1 starts with
 * ChangePinMessage_Start, while later versions send a V2 ChangePinMessage with "_". When the
 * device then asks for a new PIN, the handler answers with a remove-pin message instead. A
 * wrong-PIN reply completes with WrongPinException, and a pin-removed reply completes normally. If
 * the device asks for the current PIN, the PinRequested handler given to the constructor is raised
 * with null event args.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Communication.Protocol.Exceptions;
using TalmeLia.Communication.Protocol.Messages.Client.V1;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using TalmeLia.Models;
using System;

namespace TalmeLia.Communication.Protocol.Processor.V1
{
    public class RemovePinCommandProcessor: CommandProcessor<CommandResultData>
    {
        public event EventHandler<EventArgs> PinRequested;


        /// <summary>
        /// Infinite timeout, since the flow can wait on the PinRequested handler for the current
        /// PIN.
        /// </summary>
        public RemovePinCommandProcessor(EventHandler<EventArgs> pinRequested) : base(COMMAND_TIMEOUT_INFINITE)
        {
            this.PinRequested = pinRequested;
        }

        protected override void Process()
        {
            ClientMessage cmd;

            if (AppState.ConnectedDevice.GetApiVersion() == 1)
            {
                cmd = new ChangePinMessage_Start();
            } else
            {
                cmd = new TalmeLia.Communication.Protocol.Messages.Client.V2.ChangePinMessage("_");
            }

            ClientApi.Send(cmd);
        }

        protected override void OnMessageReceived(SparkDevice dev, ConnectedDevice.NET.Communication.Protocol.ServerMessage m)
        {
            if (m is PinLockMessage_NewPinRequest)
            {
                ClientApi.Send(new ChangePinMessage_RemovePin());
            }
            else if (m is PinLockMessage_PinWrong)
            {
                SendResultAndComplete(exception: new WrongPinException());
            }
            else if (m is TalmeLia.Communication.Protocol.Messages.Server.V1.PinLockMessage_PinRemoved)
            {
                SendResultAndComplete();
            }

            
        }

        protected override void OnPinRequestMessage(PinLockMessage_PinRequest m)
        {
            PinRequested(this, null);
        }

    }
}
