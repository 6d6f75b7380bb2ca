/*
 * Runs a device self-test inside a dialog and can upload the outcome as a support report. When the
 * dialog opens, it starts a SelfTestCommandProcessor. Each per-test event from the processor
 * appends rows to an observable list bound to the list control. The completion event stores the
 * result data, stamps the report time and unlocks the buttons. Both handlers marshal onto the UI
 * thread through the Dispatcher, so list and control changes happen there whatever thread raises
 * the events. Sending asks for a contact once, builds a SystemLogReport from the stored results,
 * serializes it to JSON, Base64-encodes it and posts it inside a JSON envelope, showing the
 * outcome in message dialogs.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Styling;
using Avalonia.Threading;
using DialogHostAvalonia;
using LiveChartsCore.SkiaSharpView.Painting;
using Material.Icons;
using TalmeLia.Communication.Protocol.Messages.Server.V1.SelfTest;
using TalmeLia.Communication.Protocol.Processor.V1;
using TalmeLia.l18n;
using TalmeLia.Models;
using TalmeLia.Models.SystemLogReport;
using TalmeLia.ViewModels;
using SparkLibrary.NET.Dialogs.Presets;
using SparkLibrary.NET;
using SparkLibrary.NET.Dialogs;
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace TalmeLia.Views.Dialogs.SelfTest
{
    public partial class SelfTestDialog : DialogControl
    {

        /// <summary>
        /// Row model for the results list; TestResultIcon gives a check or an alert icon, and the
        /// two flags simply mirror Passed for the bound template.
        /// </summary>
        private class ListTestItem
        {
            public string Name { get; internal set; }
            public bool Passed { get; internal set; }
            public object Value { get; internal set; } = string.Empty;

            /// <summary>
            /// A test counts as passed only when the message's Error flag is false; its value is
            /// shown as-is.
            /// </summary>
            public ListTestItem(SelfTestMessage_Item sourceItem)
            {
                Name = sourceItem.PerformedTestName;
                Value = sourceItem.Value;
                Passed = !sourceItem.Error;
            }

            /// <summary>
            /// Used for diagnostic counters, which carry no pass/fail state, so these rows always
            /// show as passed.
            /// </summary>
            public ListTestItem(string name, object value)
            {
                Name = name;
                Value = value;
                Passed = true;
            }

            public MaterialIconKind TestResultIcon
            {
                get
                {
                    return Passed ? MaterialIconKind.CheckCircle : MaterialIconKind.AlertCircle;
                }
            }

            public bool TestResultIconGood { get { return Passed; } }
            public bool TestResultIconAlert { get { return !Passed; } }
        }

        /// <summary>
        /// Set as ItemsSource in OnOpened and appended to only from the UI-thread dispatch in
        /// Cmd_TestMessageReceived.
        /// </summary>
        private ObservableCollection<ListTestItem> TestItems;
        /// <summary>
        /// Taken when the run completes rather than when the report is sent, so the report carries
        /// the time of the test.
        /// </summary>
        private DateTime ReportDate;
        /// <summary>
        /// Null until a run completes without error; ButtonSendResults_Click dereferences it,
        /// relying on the send button staying disabled until then.
        /// </summary>
        private TalmeLia.Communication.Protocol.Processor.V1.SelfTestCommandProcessor.SelfTestCommandProcessorResultData TestResults;

        public SelfTestDialog() : this(null) { }

        /// <summary>
        /// Kept after the first prompt, so a retry after a failed upload does not ask for the
        /// contact again.
        /// </summary>
        private string ReferenceContact = string.Empty;

        public SelfTestDialog(DialogHostControl? parent) : base(parent)
        {
            InitializeComponent();

            TestItems = new ObservableCollection<ListTestItem>();
        }

        public override void OnOpened()
        {
            base.OnOpened();

            // Locks the dialog while the test runs: click-away closing and both buttons stay off
            // until Cmd_TestCompleted re-enables them on success.
            ParentHostControl.Host.CloseOnClickAway = false;
            ButtonSendResults.IsEnabled = false;
            ButtonClose.IsEnabled = false;

            ListTestItems.ItemsSource = TestItems;

            // Clearing before the design-mode rows means the designer shows exactly two sample
            // rows, one passing and one failing.
            TestItems.Clear();

            if (Avalonia.Controls.Design.IsDesignMode)
            {
                TestItems.Add(new ListTestItem(new SelfTestMessage_VinRead(23.4f, false)));
                TestItems.Add(new ListTestItem(new SelfTestMessage_VinRead(2388.4045f, true)));
            }

            LayoutWait.IsVisible = true;

            // The processor is a local, reachable only through its event subscriptions; both
            // handlers are attached before Start so early events are not lost.
            SelfTestCommandProcessor processor = new SelfTestCommandProcessor();
            processor.TestMessageReceived += Cmd_TestMessageReceived;
            processor.CommandCompleted += Cmd_TestCompleted;
            processor.Start();
        }

        private void Cmd_TestMessageReceived(object? sender, SelfTestCommandProcessor.TestMessageReceivedEventArgs e)
        {
            // A diagnostics message expands into three counter rows and a self-test item becomes
            // one row; any other message adds nothing but still scrolls.
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                if (e.Item is TalmeLia.Communication.Protocol.Messages.Server.V1.DiagnosticsMessage diagMessage)
                {
                    TestItems.Add(new ListTestItem("Flash restores", diagMessage.FlashRestores));
                    TestItems.Add(new ListTestItem("Flash fails", diagMessage.FlashFails));
                    TestItems.Add(new ListTestItem("Last switchoff RPM", diagMessage.LastSwitchoffRpm));
                }
                else if (e.Item is SelfTestMessage_Item item)
				{
                    TestItems.Add(new ListTestItem(item));
                }

                // Keeps the newest row in view as results stream in.
                LayoutScroll.ScrollToEnd();
            });
        }

        private void Cmd_TestCompleted(object? sender, TalmeLia.Communication.Protocol.Processor.CommandProcessor<SelfTestCommandProcessor.SelfTestCommandProcessorResultData>.CommandCompletedEventArgs e)
        {
            // On failure the buttons are never re-enabled, so no report can be built from missing
            // results.
            if (e.Error != null)
            {
                // Close is awaited behind the message dialog, so the self-test dialog closes only
                // after the error message is dismissed.
                Dispatcher.UIThread.Post(async () =>
                {
                    await OpenDialog(new MessageDialog(this, l18n.Resources.ErrorGettingInfoFromDevicePleaseContact, MessageDialog.DialogIcon.Error));
                    Close();
                });

                return;
            }

            Dispatcher.UIThread.Post(() =>
            {
                ReportDate = DateTime.Now;

                TestResults = e.Result;

                ParentHostControl.Host.CloseOnClickAway = true;
                ButtonSendResults.IsEnabled = true;
                ButtonClose.IsEnabled = true;

                LayoutWait.IsVisible = false;
            });
        }

        private async void ButtonSendResults_Click(object? sender, RoutedEventArgs e)
        {
            // If the contact dialog returns non-string data, the as-cast leaves ReferenceContact
            // null and nothing is sent; the next click prompts again.
            if (string.IsNullOrEmpty(ReferenceContact))
            {
                DialogResult result = await OpenDialog(new SelfTestContactDialog(this));
                ReferenceContact = result.Data as string;
            }

            if (!string.IsNullOrEmpty(ReferenceContact))
            {
                Logging.LogDebug("Sending Self Test results...");

                // Stays disabled during the upload to prevent double submission; only the failure
                // paths turn it back on, since the success paths close the dialog.
                ButtonSendResults.IsEnabled = false;

                SystemLogReport rep = new SystemLogReport(ReportDate, null, null, ReferenceContact);
                rep.SetDeviceInfo(AppState.ConnectedDevice);
                // The report is built from TestResults, not from the displayed rows, so the
                // diagnostic counters come straight from the processor result.
                rep.SetDiagnosticsData(TestResults.Diagnostics.FlashFails, TestResults.Diagnostics.FlashRestores, TestResults.Diagnostics.LastSwitchoffRpm);

                List<string> testNames = new List<string>();
                List<string> testResults = new List<string>();
                List<string?> testDescs = new List<string?>();

                // Builds three parallel arrays in which index i describes one test; for example,
                // an item with Error true and value 23.4 yields "FAIL" and the value's
                // culture-dependent string.
                foreach (SelfTestMessage_Item item in TestResults.Messages)
				{
                    testNames.Add(item.PerformedTestName);
                    testResults.Add(item.Error ? "FAIL" : "PASS");
                    testDescs.Add(item.Value?.ToString());
                }

                rep.SetBistData(testNames.ToArray(), testResults.ToArray(), testDescs.ToArray());
                rep.SetLog(TestResults.SystemLog);

                Logging.LogDebug($"Report created");

                // Uses camel-case property names and indented output, and omits null-valued
                // properties.
                string jsonStr = JsonSerializer.Serialize(rep, new JsonSerializerOptions()
                {
                    PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                    WriteIndented = true,
                    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
                });

                // Base64 over the UTF-8 bytes lets the whole JSON report travel as one string
                // field of the outer body; it grows about 4/3, so 3000 bytes become 4000
                // characters.
                string base64Str = Convert.ToBase64String(Encoding.UTF8.GetBytes(jsonStr));

                // Base64 output is ASCII, so the character count logged here equals the byte
                // count.
                Logging.LogDebug("Report packed, size is " + base64Str.Length + " Bytes");

                // A 10-second timeout applies; a timeout surfaces as TaskCanceledException and so
                // reaches the general catch rather than the connection-error one.
                try
                {
                    using HttpClient httpClient = new HttpClient() { Timeout = TimeSpan.FromSeconds(10) };

                    // The envelope pairs the encoded report with the contact and
                    // SystemLogReport.STRUCT_VERSION.
                    var reqData = new
                    {
                        customer = "elreto",
                        referenceContact = ReferenceContact,
                        structVersion = SystemLogReport.STRUCT_VERSION,
                        systemLog = base64Str,
                    };

                    Logging.LogDebug("Start sending...");

                    var requestMessage = new HttpRequestMessage()
                    {
                        Method = HttpMethod.Post,
                        Content = new System.Net.Http.StringContent(System.Text.Json.JsonSerializer.Serialize(reqData), System.Text.Encoding.UTF8, "application/json"),
                        // TALMELIA_SUPPORT_UPLOAD_URL points the upload at another server, such as the stand-in.
                        RequestUri = new Uri(Environment.GetEnvironmentVariable("TALMELIA_SUPPORT_UPLOAD_URL") ?? $"https://support-reports.example/api/v1/support/upload"),
                    };

                    // Any status other than success or 429 is rethrown as HttpRequestException, so
                    // it shares the connection-error dialog below.
                    var resp = await httpClient.SendAsync(requestMessage);                

                    if (resp.IsSuccessStatusCode)
                    {
                        Logging.LogDebug("Sending completed.");

                        await OpenDialog(new MessageDialog(this, l18n.Resources.ReportHasBeenSentYouWillBeContactedAtTheProvidedAddress, MessageDialog.DialogIcon.Information));

                        Close();
                    }
                    else if (resp.StatusCode == HttpStatusCode.TooManyRequests)
                    {
                        // A 429 response closes the dialog instead of allowing a retry.
                        Logging.LogError("Error sending Self Test report: too many requests");

                        await OpenDialog(new MessageDialog(this, l18n.Resources.TheMaximumNumberOfReportsHasBeenReachedPleaseWait, MessageDialog.DialogIcon.Error));

                        Close();
                    }
                    else
                        throw new HttpRequestException("StatusCode = " + resp.StatusCode);
                }
                catch (HttpRequestException hex)
                {
                    // Both catch paths keep the dialog open and re-enable the button, so the user
                    // can retry with the kept contact.
                    await OpenDialog(new MessageDialog(this, string.Format(l18n.Resources.PleaseCheckYourInternetConnection, hex.Message), MessageDialog.DialogIcon.Error));

                    ButtonSendResults.IsEnabled = true;
                }
                catch (Exception ex)
                {
                    Logging.LogError("Error sending Self Test report: " + ex.Message);

                    await OpenDialog(new MessageDialog(this, string.Format(l18n.Resources.ErrorSendingSelfTestReportWithDetails, ex.Message), MessageDialog.DialogIcon.Error));

                    ButtonSendResults.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Reachable only after a successful run, because the button is disabled until then.
        /// </summary>
        private void ButtonClose_Click(object? sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
