/*
 * Sends the complete sensor configuration to the device in one message and, once the device
 * confirms, mirrors the same values into the connected device's state. The values live in
 * read-only properties set by the constructor, so the message sent by Process and the state
 * written on confirmation come from the same data. Messages other than the confirmation are
 * ignored, and until it arrives the local state keeps its earlier values.
 */
using ConnectedDevice.NET.Communication.Protocol;

using TalmeLia.Communication.Protocol.Messages.Client.V1;
using TalmeLia.Communication.Protocol.Messages.Client.V2;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using TalmeLia.Models;
using TalmeLia.Models.State;


namespace TalmeLia.Communication.Protocol.Processor.V1
{
    public class SetSensorsCommandProcessor : CommandProcessor<CommandResultData>
    {
        public bool AirPressureEnabled { get; }

        public float AirConv { get; }

        public float AirScaleMin { get; }

        public float AirScaleMax { get; }

        public float AirOffset { get; }

        public bool KnockEnabled { get; }

        public uint KnockSensitivity { get; }

        public uint KnockWindow { get; }

        public bool TempEnabled { get; }

        public int TMin { get; }

        public int TMax { get; }

        public int RMin { get; }

        public int RMax { get; }

        public float Beta { get; }

        public int T0 { get; }

        public int R0 { get; }

        public int TempWarn { get; }

        public bool ThermoEnabled { get; }

        public int ThermoWarn { get; }

        public bool LambdaEnabled { get; }

        /// <summary>
        /// Only stores the arguments; nothing is sent here, since sending happens in Process.
        /// </summary>
        public SetSensorsCommandProcessor(bool airPressureEnabled, float airConv, float airScaleMin, float airScaleMax, float airOffset, bool knockEnabled, uint knockSensitivity, uint knockWindow, bool tempEnabled, int tMin, int tMax, int rMin, int rMax, float beta, int t0, int r0, int tempWarn, bool thermoEnabled, int thermoWarn, bool lambdaEnabled) : base()
        {
            AirPressureEnabled = airPressureEnabled;
            AirConv = airConv;
            AirScaleMin = airScaleMin;
            AirScaleMax = airScaleMax;
            AirOffset = airOffset;
            KnockEnabled = knockEnabled;
            KnockSensitivity = knockSensitivity;
            KnockWindow = knockWindow;
            TempEnabled = tempEnabled;
            TMin = tMin;
            TMax = tMax;
            RMin = rMin;
            RMax = rMax;
            Beta = beta;
            T0 = t0;
            R0 = r0;
            TempWarn = tempWarn;
            ThermoEnabled = thermoEnabled;
            ThermoWarn = thermoWarn;
            LambdaEnabled = lambdaEnabled;
        }

        protected override void Process()
        {
            // The argument order must match the SetSensors constructor exactly, because many
            // neighbouring parameters share a type and a swap such as TMin with RMin would still
            // compile.
            ClientApi.Send(
                new SetSensors(AirPressureEnabled, AirConv, AirScaleMin, AirScaleMax, AirOffset, KnockEnabled, KnockSensitivity, KnockWindow, TempEnabled, TMin, TMax, RMin, RMax, Beta, T0, R0, TempWarn, ThermoEnabled, ThermoWarn, LambdaEnabled)
            );
        }

        protected override void OnMessageReceived(SparkDevice dev, ServerMessage m)
        {
            DeviceState ds = dev.State;
            // State is written only after the device acknowledges, so if no confirmation arrives
            // the app keeps showing the previous configuration.
            if (m is SetSensors_Done)
            {
                ds.AirPressureSensor.Enabled = AirPressureEnabled;
                ds.AirPressureSensor.BarmVoltConversion = AirConv;
                ds.AirPressureSensor.ScaleMin = AirScaleMin;
                ds.AirPressureSensor.ScaleMax = AirScaleMax;
                ds.AirPressureSensor.Offset = AirOffset;

                // Each sensor block is copied field by field; a property added to the constructor
                // must also be copied here, or the state will lag behind what the device holds.
                ds.KnockSensor.Enabled = KnockEnabled;
                ds.KnockSensor.Sensitivity = KnockSensitivity;
                ds.KnockSensor.TimeWindow = KnockWindow;

                ds.EngineTemperatureSensor.Enabled = TempEnabled;
                ds.EngineTemperatureSensor.TMin = TMin;
                ds.EngineTemperatureSensor.TMax = TMax;
                ds.EngineTemperatureSensor.RMin = RMin;
                ds.EngineTemperatureSensor.RMax = RMax;
                ds.EngineTemperatureSensor.Beta = Beta;
                ds.EngineTemperatureSensor.T0 = T0;
                ds.EngineTemperatureSensor.R0 = R0;
                ds.EngineTemperatureSensor.WarningThreshold = TempWarn;

                ds.ThermocoupleSensor.Enabled = ThermoEnabled;
                ds.ThermocoupleSensor.WarningThreshold = ThermoWarn;

                ds.LambdaSensor.Enabled = LambdaEnabled;

                // Completes with no result data and no error once the state matches what was sent.
                SendResultAndComplete(null, null);
            }


        }
    }
}
