/*
 * Test helpers around the program's global AppState. Connect subscribes to the connected and
 * disconnected events before it starts the connect, and the first of the two to fire becomes the
 * awaited result; Run does the same with a processor's CommandCompleted event. ShowMainWindow and
 * Until pump the Avalonia UI dispatcher so that view work runs inside headless tests. AppState and
 * its current communicator are shared by all tests, which is why test parallelization is switched
 * off for the whole assembly.
 */
using ConnectedDevice.NET;
using ConnectedDevice.NET.Models;
using TalmeLia.Communication.Protocol;
using TalmeLia.Communication.Protocol.Processor;
using TalmeLia.Models;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TalmeLia.Tests;

/// <summary>
/// Connects through the communicators that Program.Startup registered, as the connect dialog does,
/// and runs command processors as the views do.
/// </summary>
public static class Link
{
    public static async Task<SparkDevice> Connect(Defines.InterfaceType type, RemoteDevice device)
    {
        // RunContinuationsAsynchronously stops the awaiting test from resuming inline on the
        // thread that raises the AppState event.
        var connected = new TaskCompletionSource<SparkDevice>(TaskCreationOptions.RunContinuationsAsynchronously);
        EventHandler<AppState.DeviceConnectedEventArgs> onConnected = (_, e) => connected.TrySetResult(e.Device);
        // A disconnect before the connect completes fails the wait; a null error is replaced so
        // the task still faults.
        EventHandler<AppState.DeviceDisconnectedEventArgs> onDisconnected = (_, e) => connected.TrySetException(e.Error ?? new Exception("disconnected"));
        AppState.DeviceConnected += onConnected;
        AppState.DeviceDisconnected += onDisconnected;
        try
        {
            // The connect task is discarded; its outcome reaches the test only through the two
            // events above.
            _ = AppState.SetCurrentCommunicator(type).ConnectToDevice(device, new TalmeLiaMessageParser());
            // WaitAsync throws a TimeoutException after 30 seconds, and the finally block still
            // unsubscribes both handlers.
            return await connected.Task.WaitAsync(TimeSpan.FromSeconds(30));
        }
        finally
        {
            AppState.DeviceConnected -= onConnected;
            AppState.DeviceDisconnected -= onDisconnected;
        }
    }

    public static async Task Disconnect()
    {
        if (AppState.CurrentCommunicator.GetConnectionState() != ConnectionState.DISCONNECTED)
        {
            await AppState.CurrentCommunicator.DisconnectFromDevice();
        }
    }

    public static async Task<CommandProcessor<T>.CommandCompletedEventArgs> Run<T>(CommandProcessor<T> processor) where T : CommandResultData
    {
        var done = new TaskCompletionSource<CommandProcessor<T>.CommandCompletedEventArgs>(TaskCreationOptions.RunContinuationsAsynchronously);
        processor.CommandCompleted += (_, e) => done.TrySetResult(e);
        processor.Start();
        return await done.Task.WaitAsync(TimeSpan.FromSeconds(60));
    }

    /// <summary>The program's main window, shown and loaded.</summary>
    public static TalmeLia.Views.MainWindow ShowMainWindow()
    {
        var window = new TalmeLia.Views.MainWindow { DataContext = new TalmeLia.ViewModels.MainViewModel() };
        window.Show();
        Avalonia.Threading.Dispatcher.UIThread.RunJobs();
        return window;
    }

    /// <summary>Waits until the condition holds, letting the UI dispatcher run meanwhile.</summary>
    public static async Task Until(Func<bool> condition)
    {
        var end = DateTime.Now.AddSeconds(10);
        while (!condition())
        {
            // A timeout fails through Assert after 10 seconds instead of throwing a
            // TimeoutException.
            Assert.True(DateTime.Now < end, "timed out waiting");
            Avalonia.Threading.Dispatcher.UIThread.RunJobs();
            await Task.Delay(50);
        }
    }
}
