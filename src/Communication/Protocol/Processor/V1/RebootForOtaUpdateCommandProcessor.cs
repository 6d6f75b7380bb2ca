/*
 * Reboots the device for an over-the-air update by sending a start message and, half a second
 * later, a confirmation code. A done reply does not complete the command at once: completion is
 * delayed five seconds and happens only if no error reply has cleared rebootOk in the meantime. An
 * error reply completes immediately with an OtaUpgradeException that carries the device's error.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Communication.Protocol.Exceptions;
using TalmeLia.Communication.Protocol.Messages.Client.V1;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using TalmeLia.Models;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace TalmeLia.Communication.Protocol.Processor.V1
{
    public class RebootForOtaUpdateCommandProcessor: CommandProcessor<CommandResultData>
    {
        private bool rebootOk;

        public RebootForOtaUpdateCommandProcessor() : base(COMMAND_TIMEOUT_SHORT, false)
        {

        }

        protected override void Process()
        {
            this.rebootOk = false;
            ClientApi.Send(new RebootForOtaUpdate_Start());
            // Blocks the calling thread for 500 ms between the two messages.
            Thread.Sleep(500);
            ClientApi.Send(new RebootForOtaUpdate_ConfirmationCode());
        }

        protected override void OnMessageReceived(SparkDevice s, ConnectedDevice.NET.Communication.Protocol.ServerMessage m)
        {
            if (m is RebootForOtaUpdate_Done)
            {
                this.rebootOk = true;
                // The delayed check lets a later error reply, which resets rebootOk, win over this
                // pending completion.
                _ = Task.Delay(TimeSpan.FromSeconds(5)).ContinueWith(o =>
                {
                    if (this.rebootOk)
                    {
                        SendResultAndComplete();
                    }
                });
            } else  if (m is RebootForOtaUpdate_Error msg)
            {
                this.rebootOk = false;

                SendResultAndComplete(exception: new OtaUpgradeException(msg.Error));
            }
        }


    }
}
