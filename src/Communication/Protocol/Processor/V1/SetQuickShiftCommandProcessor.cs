/*
 * Turns the quick shifter on or off. Turning it off sends one message and completes on the
 * off-state reply. Turning it on sends, on API version 1, a start message after which the device
 * asks for the cut-off delay; on later versions it sends one message with sensor type, piezo
 * sensitivity, cut-off delay and timing control values. When the device reports the on state, the
 * mode, delay and timing values come from that reply, while sensor type and sensitivity come from
 * this command.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Communication.Protocol.Exceptions;
using TalmeLia.Communication.Protocol.Messages.Client.V1;
using TalmeLia.Communication.Protocol.Messages.Client.V2;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using TalmeLia.Models;
using static TalmeLia.Models.SparkDevice;

namespace TalmeLia.Communication.Protocol.Processor.V1;

public class SetQuickShiftCommandProcessor : CommandProcessor<CommandResultData>
{
    private QuickShiftSensorType SensorType;
    private bool Enabled;
    private uint CutOffDelay;
    private float TimingControlDelay;
    private uint TimingControlRestore;
    private uint PiezoSense;

    public SetQuickShiftCommandProcessor(QuickShiftSensorType type, bool enabled, uint cutOffDelay, uint piezoSense)
    {
        SensorType = type;
        Enabled = enabled;
        CutOffDelay = cutOffDelay;
        TimingControlDelay = 0;
        // The shorter constructor sets the timing control delay to zero and the restore time to
        // its defined minimum; the longer constructor chains to it and then overwrites both.
        TimingControlRestore = Defines.QUICKSHIFT_TIMINGCTRL_RESTORE_MIN;
        PiezoSense = piezoSense;
    }

    public SetQuickShiftCommandProcessor(QuickShiftSensorType type, bool enabled, uint cutOffDelay, float timingControlDelay, uint timingControlRestore, uint piezoSense) : this(type, enabled, cutOffDelay, piezoSense)
    {
        TimingControlDelay = timingControlDelay;
        TimingControlRestore = timingControlRestore;
    }

    protected override void Process()
    {
        if (Enabled)
        {
            ClientApi.Send(AppState.ConnectedDevice.GetApiVersion() == 1 ? new SetQuickShiftOnMessage_Start() : new SetQuickShiftOnMessage(SensorType, PiezoSense, CutOffDelay, TimingControlDelay, TimingControlRestore));
        }
        else
        {
            ClientApi.Send(new SetQuickShiftOffMessage());
        }
    }

    protected override void OnMessageReceived(SparkDevice dev, ServerMessage m)
    {
        if (m is QuickShiftMessage_DelayRequest req)
        {
            // The delay must lie within the request's Min and Max, inclusive. When it does not,
            // the operation is cancelled and the command fails with an exception that carries only
            // the maximum.
            if (CutOffDelay < req.Min || CutOffDelay > req.Max)
            {
                ClientApi.CancelCurrentOperation();
                SendResultAndComplete(null, new ArgumentOutOfRangeLimitException(null, req.Max));
                return;
            }
            ClientApi.Send(new SetQuickShiftOnMessage_Delay(CutOffDelay));
        }
        if (m is QuickShiftStateOffMessage)
        {
            dev.State.QuickShift.Enabled = false;
            SendResultAndComplete();
        }
        else if (m is QuickShiftStateOnMessage stateOn)
        {
            dev.State.QuickShift.SensorType = SensorType;
            dev.State.QuickShift.PiezoSensitivity = PiezoSense;
            dev.State.QuickShift.Enabled = true;
            dev.State.QuickShift.Mode = stateOn.Mode;
            dev.State.QuickShift.CutOffDelay = stateOn.CutOffDelay;
            dev.State.QuickShift.TimingCtrlDelay = stateOn.TimingCtrlDelay;
            dev.State.QuickShift.TimingCtrlRestoreTime = stateOn.TimingCtrlRestoreTime;

            SendResultAndComplete();
        }
    }
}
