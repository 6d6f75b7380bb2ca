using Avalonia.Headless.XUnit;
using TalmeLia.Communication.Protocol.Processor.V1;
using TalmeLia.Models;

namespace TalmeLia.Tests;

/// <summary>
/// The static timing job of the Timing maps screen, through its processor on the demo unit.
/// </summary>
public class TimingMapsTests
{
    private static Task<SparkDevice> ConnectDemo() => Link.Connect(Defines.InterfaceType.SIMULATED, new ElreToDemoDevice());

    [AvaloniaFact]
    public async Task StaticTimingIsSetAndTheUnitKeepsItAcrossAReconnect()
    {
        await ConnectDemo();
        try
        {
            Assert.Null((await Link.Run(new ChangeFixedAdvanceCommandProcessor(22.5m))).Error);
            Assert.Equal(22.5m, AppState.ConnectedDevice.State.StaticTimingAngle);
            await Link.Disconnect();
            Assert.Equal(22.5m, (await ConnectDemo()).State.StaticTimingAngle);
        }
        finally
        {
            // The unit outlives the test: the demo's 20° goes back for the other tests.
            await Link.Run(new ChangeFixedAdvanceCommandProcessor(20m));
            await Link.Disconnect();
        }
    }
}
