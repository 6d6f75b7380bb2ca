/*
 * Sends all power jet settings in one "j;" payload, semicolon-separated, with the mode as its
 * integer value.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Models;
using static TalmeLia.Models.SparkDevice;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V2
{
    public class SetPowerJet : ClientMessage
    {
        public SetPowerJet(PowerJetActivationMode mode, uint activationThresholdStart, uint activationThresholdStop,  uint tpsMin, uint tpsMax, uint frequency, bool enabled) : base()
        {
            // Order is mode, start threshold, stop threshold, TPS min, TPS max, frequency, then
            // enabled as "1" or "0" last.
            Data = Encoding.ASCII.GetBytes("j;" + 
                ((int)mode).ToString() +";" +
                activationThresholdStart.ToString() + ";" +
                activationThresholdStop.ToString() + ";" +
                tpsMin.ToString() + ";" +
                tpsMax.ToString() + ";" +
                frequency.ToString() + ";" +
                (enabled ? "1" : "0")
                );
        }
    }
}
