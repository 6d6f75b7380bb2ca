/*
 * Requests one sensor snapshot and accepts it in either of two reply shapes. Process creates a new
 * result and sends the request; OnMessageReceived builds a fresh SensorsStatistics from the reply
 * and completes with it. Unlike the configuration and log-state commands, the readings are only
 * returned in the result and are not written to the device state.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Communication.Protocol.Messages.Client.V1;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using TalmeLia.Models;
using TalmeLia.Models.State;

namespace TalmeLia.Communication.Protocol.Processor.V1
{
    public class GetSensorsCommandProcessor: CommandProcessor<GetSensorsCommandProcessor.GetSensorsCommandResultData>
    {
        public class GetSensorsCommandResultData: CommandResultData
        {
            public SensorsStatistics Sensors { get; internal set; }
        }

        private GetSensorsCommandResultData result;

        /// <summary>
        /// Takes the base class defaults for timeout and the other options.
        /// </summary>
        public GetSensorsCommandProcessor() : base()
        {

        }

        protected override void Process()
        {
            result = new GetSensorsCommandResultData();
            ClientApi.Send(new GetSensorsMessage());
        }

        protected override void OnMessageReceived(SparkDevice dev, ConnectedDevice.NET.Communication.Protocol.ServerMessage m)
        {
            
            if (m is SensorBoxStatusMessage)
            {
                SensorBoxStatusMessage info = (SensorBoxStatusMessage)m;

                // Knocks is not set in this branch, so it keeps SensorsStatistics' own default
                // value; only the V2 reply fills it.
                SensorsStatistics sensors = new SensorsStatistics();

                sensors.BoardVin = info.BoardVin;
                sensors.Tps = info.Tps;
                sensors.DcCurrent = info.DcCurrent;
                sensors.Thermocouple = info.Thermocouple;
                sensors.AirTemperature = info.AirTemperature;
                sensors.AirPressure = info.AirPressure;

                result.Sensors = sensors;
                SendResultAndComplete(result);
                
            } else if (m is TalmeLia.Communication.Protocol.Messages.Server.V2.SensorsMessage)
            {
                TalmeLia.Communication.Protocol.Messages.Server.V2.SensorsMessage info = (TalmeLia.Communication.Protocol.Messages.Server.V2.SensorsMessage)m;

                SensorsStatistics sensors = new SensorsStatistics();

                sensors.BoardVin = info.BoardVin;
                sensors.Tps = info.Tps;
                sensors.DcCurrent = info.DcCurrent;
                sensors.Thermocouple = info.Thermocouple;
                // The knock count exists only in the V2 reply, which is the one field this branch
                // adds over the V1 branch.
                sensors.Knocks = info.Knocks;
                sensors.AirTemperature = info.AirTemperature;
                sensors.AirPressure = info.AirPressure;

                result.Sensors = sensors;
                SendResultAndComplete(result);
            }

        }
    }
}
