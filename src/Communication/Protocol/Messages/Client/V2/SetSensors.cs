/*
 * Sends all sensor settings in one "K;" payload of twenty semicolon-separated fields, with flags
 * as "1"/"0" and floats formatted by App.FLOAT_FORMAT_2.
 */
using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V2
{
    public class SetSensors : ClientMessage
    {

        public SetSensors(bool airPressureEnabled, float airConv, float airScaleMin, float airScaleMax, float airOffset, bool knockEnabled, uint knockSensitivity, uint knockWindow, bool tempEnabled, int tMin, int tMax, int rMin, int rMax, float beta, int t0, int r0, int tempWarn, bool thermoEnabled, int thermoWarn, bool lambdaEnabled) : base()
        {
            // Wire order differs from the parameters: after the air fields, knock flag and knock
            // sensitivity come tMin, tMax, rMin, rMax, t0, r0 and tempWarn, then the thermocouple
            // flag and warning, the lambda flag, and only then beta and knockWindow as the last
            // two fields. Reordering this chain moves values to other wire positions.
            this.Data = Encoding.ASCII.GetBytes("K;" + (airPressureEnabled ? "1" : "0") + ";" +
                  airConv.ToString(App.FLOAT_FORMAT_2) + ";" +
                  airScaleMin.ToString(App.FLOAT_FORMAT_2) + ";" +
                  airScaleMax.ToString(App.FLOAT_FORMAT_2) + ";" +
                  airOffset.ToString(App.FLOAT_FORMAT_2) + ";" +
                  (knockEnabled ? "1" : "0") + ";" +
                  knockSensitivity.ToString() + ";" +
                  (tempEnabled ? "1" : "0") + ";" +
                  tMin.ToString() + ";" +
                  tMax.ToString() + ";" +
                  rMin.ToString() + ";" +
                  rMax.ToString() + ";" +
                  t0.ToString() + ";" +
                  r0.ToString() + ";" +
                  tempWarn.ToString() + ";" +
                  (thermoEnabled ? "1" : "0") + ";" +
                  thermoWarn.ToString() + ";" +
                  (lambdaEnabled ? "1" : "0") + ";" +
                  beta.ToString(App.FLOAT_FORMAT_2)+ ";" +
                  knockWindow.ToString());
        }


    }
}
