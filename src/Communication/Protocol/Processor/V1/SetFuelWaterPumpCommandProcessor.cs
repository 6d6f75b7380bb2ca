/*
 * Sends one request that switches the fuel or water pump and, once the device answers with its
 * done message, copies the request into the connected device's state. Process sends every value in
 * a single message. OnMessageReceived ignores any other server message and completes the command
 * only on the done reply. Local state changes only after that confirmation, so a request that gets
 * no done reply leaves the stored pump settings as they were.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Communication.Protocol.Exceptions;
using TalmeLia.Communication.Protocol.Messages.Client.V1;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using TalmeLia.Models;
using TalmeLia.Models.State;
using System;
using static TalmeLia.Models.SparkDevice;

namespace TalmeLia.Communication.Protocol.Processor.V1;

public class SetFuelWaterPumpCommandProcessor : CommandProcessor<CommandResultData>
{
    /// <summary>
    /// The pump this command targets; only the fuel and water values change state on completion,
    /// and any other value just completes the command.
    /// </summary>
    public PumpType Type { get; }
    public bool Enabled { get; }
    public WaterPumpActivationMode WpMode { get; }
    public int WpPwmTempMin { get; }
    public int WpPwmTempMax { get; }
    public uint WpPwmDutyMin { get; }
    public uint WpPwmDutyMax { get; }

    public SetFuelWaterPumpCommandProcessor(PumpType type, bool enabled, WaterPumpActivationMode wpMode, int wpPwmTempMin, int wpPwmTempMax, uint wpPwmDutyMin, uint wpPwmDutyMax)
    {
        Type = type;
        Enabled = enabled;
        WpMode = wpMode;
        WpPwmTempMin = wpPwmTempMin;
        WpPwmTempMax = wpPwmTempMax;
        WpPwmDutyMin = wpPwmDutyMin;
        WpPwmDutyMax = wpPwmDutyMax;
    }

    protected override void Process()
    {
        ClientApi.Send(new SetFuelWaterPumpMessage(Type, Enabled, WpMode, WpPwmTempMin, WpPwmTempMax, WpPwmDutyMin, WpPwmDutyMax));
    }

    protected override void OnMessageReceived(SparkDevice dev, ServerMessage m)
    {
        DeviceState s = dev.State;

        if (m is SetFuelWaterPump_Done)
        {
            // Enabling one pump switches the other off in local state, but disabling a pump leaves
            // the other as it was: fuel on sets water off, while fuel off keeps water as stored.
            if (Type == PumpType.PUMP_TYPE_FUEL)
            {
                s.FuelPump.Enabled = Enabled;
                if (s.FuelPump.Enabled)
                {
                    s.WaterPump.Enabled = false;
                }
            }
            else if (Type == PumpType.PUMP_TYPE_WATER)
            {
                s.WaterPump.Enabled = Enabled;
                if (s.WaterPump.Enabled)
                {
                    s.FuelPump.Enabled = false;
                }

                // The water pump mode and PWM range are stored only for a water pump command; a
                // fuel pump command leaves these values untouched.
                s.WaterPump.ActivationMode = WpMode;
                s.WaterPump.PwmTemperatureMin = WpPwmTempMin;
                s.WaterPump.PwmTemperatureMax = WpPwmTempMax;
                s.WaterPump.PwmDutyMin = WpPwmDutyMin;
                s.WaterPump.PwmDutyMax = WpPwmDutyMax;
            }
            SendResultAndComplete();
        }
    }
}
