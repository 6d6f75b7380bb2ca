/*
 * Runs the self-test on the demo unit through the real dialogs and checks what a local report
 * server receives, with one server process started per test. StartServer picks a free loopback
 * port, starts the server with a report folder and a report limit, and points the program at it
 * through an environment variable. RunSelfTestAndSend then drives the device view, the self-test
 * dialog, the contact dialog and the closing message dialog in that order. The tests compare the
 * rows shown with the stored JSON, or check that nothing is stored once the limit is reached.
 * Dispose clears the variable and ends the server.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using SparkLibrary.NET.Dialogs.Presets;
using TalmeLia.Models;
using TalmeLia.Views;
using TalmeLia.Views.Dialogs.SelfTest;

namespace TalmeLia.Tests;

/// <summary>
/// The self-test on the demo unit and its report sent by SelfTestDialog to the report server
/// stand-in (stubs/WebServer), which the program reaches through TALMELIA_SUPPORT_UPLOAD_URL.
/// </summary>
public class SelfTestReportTests : IDisposable
{
    /// <summary>
    /// A fresh temporary folder for each test instance, so each test counts only the report files
    /// its own server wrote there.
    /// </summary>
    private readonly string reports = Directory.CreateTempSubdirectory("talmelia-reports").FullName;
    /// <summary>
    /// Null until StartServer runs, which is why Dispose uses null-conditional calls.
    /// </summary>
    private Process server;

    /// <summary>
    /// The limit goes straight to the server's --limit option: 1 lets the first report be stored, 0
    /// makes the server refuse it.
    /// </summary>
    private void StartServer(int limit)
    {
        // Binding port 0 makes the OS choose a free port, which is read back and released so the
        // server can bind it.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        // Standard error is redirected so the next line can read the server's first message.
        server = Process.Start(new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "WebServer.dll")}\" --port {port} --reports \"{reports}\" --limit {limit}") { RedirectStandardError = true });
        // ReadLine blocks until the server prints its banner, so the upload URL is only set once
        // the server has started.
        Assert.StartsWith("Web server stand-in on", server.StandardError.ReadLine());
        // This is a process-wide setting, so Dispose resets it to null for the tests that follow.
        Environment.SetEnvironmentVariable("TALMELIA_SUPPORT_UPLOAD_URL", $"http://127.0.0.1:{port}/api/v1/support/upload");
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("TALMELIA_SUPPORT_UPLOAD_URL", null);
        // Kill(true) ends the whole process tree, and WaitForExit makes sure it is gone before the
        // next test starts another server.
        server?.Kill(true);
        server?.WaitForExit();
    }

    /// <summary>
    /// Raising ClickEvent runs the button's handlers directly, with no pointer input on the
    /// headless platform.
    /// </summary>
    private static void Click(Button button) => button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    /// <summary>
    /// Runs the self-test from the device view, sends the results with the given contact and
    /// returns the rows shown and the message the dialog answers with.
    /// </summary>
    private static async Task<(string[] rows, string message)> RunSelfTestAndSend(string contact)
    {
        var window = Link.ShowMainWindow();
        await Link.Connect(Defines.InterfaceType.SIMULATED, new ElreToDemoDevice());
        try
        {
            var deviceView = Assert.IsType<ConnectedDeviceView>(AppState.MainView.GetCurrentView());
            Click(deviceView.FindControl<Button>("ButtonSelfTest"));
            // Runs the queued UI jobs so the dialog opened by the click is in the visual tree
            // before Single looks for exactly one.
            Dispatcher.UIThread.RunJobs();
            var dialog = window.GetVisualDescendants().OfType<SelfTestDialog>().Single();
            var send = dialog.FindControl<Button>("ButtonSendResults");
            // The rows are only read once the send button becomes enabled.
            await Link.Until(() => send.IsEnabled);
            string[] rows = dialog.GetVisualDescendants().OfType<TextBlock>().Where(t => t.Classes.Contains("TestItemName")).Select(t => t.Text).ToArray();

            Click(send);
            await Link.Until(() => window.GetVisualDescendants().OfType<SelfTestContactDialog>().Any());
            var contactDialog = window.GetVisualDescendants().OfType<SelfTestContactDialog>().Single();
            contactDialog.FindControl<TextBox>("FieldContact").Text = contact;
            Click(contactDialog.FindControl<Button>("ButtonSend"));

            await Link.Until(() => window.GetVisualDescendants().OfType<MessageDialog>().Any());
            // Takes the first text longer than one character in the message dialog.
            string message = window.GetVisualDescendants().OfType<MessageDialog>().Single()
                .GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text).First(t => t.Length > 1);
            return (rows, message);
        }
        finally
        {
            // Disconnecting and closing the window even when a step fails lets the next test start
            // from a disconnected main window.
            await Link.Disconnect();
            window.Close();
        }
    }

    [AvaloniaFact]
    public async Task SentReportIsStoredWithTheSelfTestRowsShown()
    {
        StartServer(limit: 1);
        var (rows, message) = await RunSelfTestAndSend("rider@example.com");

        Assert.Equal(l18n.Resources.ReportHasBeenSentYouWillBeContactedAtTheProvidedAddress, message);
        // Assert.Single requires exactly one file in the folder, the report sent by this test.
        using var stored = JsonDocument.Parse(File.ReadAllText(Assert.Single(Directory.GetFiles(reports))));
        Assert.Equal("rider@example.com", stored.RootElement.GetProperty("referenceContact").GetString());
        Assert.Equal(Environment.OSVersion.Platform.ToString(), stored.RootElement.GetProperty("systemLog").GetProperty("platform").GetString());
        var tests = stored.RootElement.GetProperty("systemLog").GetProperty("bist").GetProperty("tests")
            .EnumerateArray().Select(t => t.GetProperty("stepName").GetString()).ToArray();
        Assert.NotEmpty(tests);
        // Except drops the three rows that are not sent and also removes duplicates, and
        // Assert.Equal compares in order. For example, shown rows [A, Flash fails, B] must match
        // stored steps [A, B].
        Assert.Equal(rows.Except(["Flash restores", "Flash fails", "Last switchoff RPM"]), tests);
    }

    [AvaloniaFact]
    public async Task PastTheServersLimitTheMaximumIsReportedAndNothingIsStored()
    {
        StartServer(limit: 0);
        var (_, message) = await RunSelfTestAndSend("rider@example.com");

        Assert.Equal(l18n.Resources.TheMaximumNumberOfReportsHasBeenReachedPleaseWait, message);
        // The refused upload must leave the report folder empty.
        Assert.Empty(Directory.GetFiles(reports));
    }
}
