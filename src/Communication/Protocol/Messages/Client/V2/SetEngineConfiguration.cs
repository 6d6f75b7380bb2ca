/*
 * Sends every engine setting in one "B;" payload, in parameter order, each value as decimal text
 * separated by semicolons.
 */
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Models;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V2
{
    public class SetEngineConfiguration : ClientMessage
    {
        /// <summary>
        /// Ten fields follow "B;": the ignition's Id, then strokes, pulses, missing pulses, TDC
        /// pulses, spark advance pulses, pickup threshold, startup revolutions, ignition delay and
        /// ignitionCoildWd; no value is range-checked here.
        /// </summary>
        public SetEngineConfiguration(EngineIgnition ignition, uint strokes, uint pulses, uint missingPulses, uint tdcPulses, uint sparkAdvancePulses, uint pickupThreshold, uint startupRevolutions, uint ignitionDelay, uint ignitionCoildWd) : base()
        {
            Data = Encoding.ASCII.GetBytes("B;"+
                ignition.Id.ToString() + ";" +
                strokes.ToString() + ";" +
                pulses.ToString() + ";" +
                missingPulses.ToString() + ";" +
                tdcPulses.ToString() + ";" +
                sparkAdvancePulses.ToString() + ";" +
                pickupThreshold.ToString() + ";" +
                startupRevolutions.ToString() + ";" +
                ignitionDelay.ToString() + ";" +
                ignitionCoildWd.ToString()
                );
        }
    }
}
