/*
 * Sends quick shift settings in one "k;" payload, with timingDelay formatted by
 * App.FLOAT_FORMAT_2.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Models;
using static TalmeLia.Models.SparkDevice;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V2
{
    public class SetQuickShiftOnMessage : ClientMessage
    {
        public SetQuickShiftOnMessage(QuickShiftSensorType type, uint piezoSense, uint delay, float timingDelay, uint restoreTime) : base()
        {
            // Wire order differs from the parameters: delay, timingDelay, restoreTime, sensor type
            // as integer, then piezoSense last.
            Data = Encoding.ASCII.GetBytes("k;" + 
                delay.ToString() + ";" +
                timingDelay.ToString(App.FLOAT_FORMAT_2) +";" +
                restoreTime.ToString() +";" +
                ((int)type).ToString() + ";" +
                piezoSense.ToString());
        }
    }
}
