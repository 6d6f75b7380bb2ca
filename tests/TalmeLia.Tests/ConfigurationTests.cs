/*
 * Connects to the demo unit over the simulated link and checks the Configuration screen from two
 * sides. Values set through the engine configuration and multipurpose pin processors land in the
 * device state and come back after a new connection. The view's ignition combo decides which pulse
 * fields and working modes it offers. Each test disconnects in its finally block, so the next one
 * starts with no connected device.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using TalmeLia.Communication.Protocol.Processor.V1;
using TalmeLia.Models;
using TalmeLia.Views;
using static TalmeLia.Models.EngineIgnition;

namespace TalmeLia.Tests;

/// <summary>
/// The Configuration screen on the demo unit: its processors as the screen joins them, and the
/// fields a chosen ignition shows.
/// </summary>
public class ConfigurationTests
{
    private static Task<SparkDevice> ConnectDemo() => Link.Connect(Defines.InterfaceType.SIMULATED, new ElreToDemoDevice());

    [AvaloniaFact]
    public async Task TheSavedConfigurationIsInTheStateAndSurvivesAReconnect()
    {
        var device = await ConnectDemo();
        try
        {
            Assert.Null((await Link.Run(new SetEngineConfigurationCommandProcessor(STATOR_PICKUP_MULTIPULSE, 4, 24, 2, 3, 4, 50, 3, 10, 2000))).Error);
            Assert.Null((await Link.Run(new SetMultiPurposePinFunctionTypeCommandProcessor(SparkDevice.MultiPurposePinFunctionType.MULTIPRP_FUNC_SWITCHOFF))).Error);
            // The expected tuple follows the processor's arguments in order: 4 comes back as
            // WorkingMode.FOUR_STROKES, then 24 pulses, 2 missing, 3 TDC, 4 spark advance,
            // threshold 50, 3 startup revolutions, delay 10 and coil value 2000, with the pin
            // function last. Values builds its tuple in the same order.
            var expected = (STATOR_PICKUP_MULTIPULSE, WorkingMode.FOUR_STROKES, 24u, 2u, 3u, 4u, 50u, 3u, 10u, 2000u, SparkDevice.MultiPurposePinFunctionType.MULTIPRP_FUNC_SWITCHOFF);
            Assert.Equal(expected, Values(device));
            // The unit's configuration is its own: the defaults stay as they were.
            Assert.Equal((1u, 2u, 1500u), (ElreToConfiguration.Default.Pulses, ElreToConfiguration.Default.StartupRevolutions, ElreToConfiguration.Default.IgnitionCoildWd));

            await Link.Disconnect();
            // ConnectDemo makes a fresh ElreToDemoDevice, so matching values here mean the
            // configuration outlives one demo instance. That is also why the finally block has to
            // write the unit's values back.
            device = await ConnectDemo();
            Assert.Equal(expected, Values(device));
            Assert.True(device.State.HasValidConfiguration());
        }
        finally
        {
            // Back to the demo unit's own configuration for the other tests.
            await Link.Run(new SetEngineConfigurationCommandProcessor(STATOR_PVL_1007DIGITAL_CW, 2, 1, 0, 0, 0, 0, 2, 0, 1500));
            await Link.Run(new SetMultiPurposePinFunctionTypeCommandProcessor(SparkDevice.MultiPurposePinFunctionType.MULTIPRP_FUNC_QUICKSHIFT_D));
            await Link.Disconnect();
        }
    }

    private static object Values(SparkDevice device)
    {
        // Assert.IsType fails the test, rather than giving null, when the current configuration is
        // not an ElreToConfiguration.
        var c = Assert.IsType<ElreToConfiguration>(device.State.CurrentConfiguration);
        return (c.Ignition, c.WorkingMode, c.Pulses, c.MissingPulses, c.TdcPulses, c.SparkAdvancePulses, c.PickupThreshold,
            c.StartupRevolutions, c.IgnitionDelay, c.IgnitionCoildWd, device.State.CurrentMultiPurposePinFunctionType);
    }

    [AvaloniaFact]
    public async Task TheChosenIgnitionSetsThePulseFieldsAndTheModes()
    {
        await ConnectDemo();
        try
        {
            var view = new ConfigurationView();
            var window = new Window { Content = view };
            window.Show();
            view.OnEntered();
            // The controls are looked up only after the view sits in a shown window and has been
            // entered.
            var ignitions = view.FindControl<ComboBox>("ComboIgnitions");
            var modes = view.FindControl<ComboBox>("ComboModes");
            var pulses = view.FindControl<StackPanel>("LayoutPulses");
            Assert.Equal(100, view.FindControl<NumericUpDown>("FieldPickupThreshold").Maximum);

            ignitions.SelectedItem = ignitions.Items.Single(i => i.ToString() == STATOR_PICKUP_MULTIPULSE.Name);
            Assert.True(pulses.IsVisible);
            // Choosing 4-stroke first makes the fallback checked below a real change of selection,
            // not the mode that was already selected.
            modes.SelectedIndex = 1;
            Assert.Equal(["2-stroke", "4-stroke"], modes.Items.Select(i => i.ToString()));

            // A single-pulse, two-stroke-only ignition hides the pulses and falls back to its one mode.
            ignitions.SelectedItem = ignitions.Items.Single(i => i.ToString() == STATOR_PVL_1443ANALOG_CW.Name);
            Assert.False(pulses.IsVisible);
            Assert.Equal("2-stroke", Assert.Single(modes.Items).ToString());
            // Both the list and the selection are checked, so a combo left pointing at the old
            // 4-stroke item would fail here.
            Assert.Equal("2-stroke", modes.SelectedItem.ToString());
            window.Close();
        }
        finally { await Link.Disconnect(); }
    }
}
