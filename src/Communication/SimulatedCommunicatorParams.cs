/*
 * Device communicator parameters that add nothing beyond what the base class sets up.
 */
using ConnectedDevice.NET;

namespace TalmeLia.Communication;

public class SimulatedCommunicatorParams : DeviceCommunicatorParams
{
    public SimulatedCommunicatorParams() : base()
    {
    }
}
