/*
 * Hosts the app's shell: a dialog host, a navigation drawer, a title bar and a content area that
 * shows one BaseView at a time, with the views kept on NavigationStack and the last entry being
 * the current one. Connection, disconnection and PIN events from AppState are marshalled onto the
 * UI thread, where they toggle the online and offline menus, capability-dependent menu items and
 * the configuration and timing warnings. App and firmware update checks run on the thread pool and
 * post their results back to the UI thread. The app check's outcome is cached in Settings and the
 * firmware check's outcome on the device's KnownDevice record, so the banners can be shown before
 * a fresh check completes. Event handlers added in the constructor are removed in OnUnloaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using CommunityToolkit.Mvvm.Input;
using Material.Styles.Controls;
using Material.Styles.Models;
using TalmeLia.Communication.Protocol;
using TalmeLia.Communication.Protocol.Exceptions;
using TalmeLia.l18n;
using TalmeLia.Views.Dialogs;
using TalmeLia.Views.Dialogs.DeviceConnect;
using TalmeLia.Views.Dialogs.LockPin;
using TalmeLia.Views.Maps.Timing;
using TalmeLia.Models;
using System.Threading.Tasks;
using Avalonia.Threading;
using TalmeLia.Views.Actuators;
using TalmeLia.Views.Maps.Powervalve;
using TalmeLia.Views.Maps.Powerjet;
using TalmeLia.Views.Sensors;
using TalmeLia.Views.Datalogger;
using TalmeLia.Communication.Protocol.Processor;
using TalmeLia.Views.Timing;
using Humanizer;
using Avalonia.Data;
using TalmeLia.Data.Entities;
using SparkLibrary.NET.Dialogs;
using SparkLibrary.NET.Dialogs.Presets;
using Avalonia.Markup.Xaml;
using TalmeLia.Properties;
using TalmeLia;
using System.Net.Http;
using SparkLibrary.NET;

namespace TalmeLia.Views {
	public partial class MainView : DialogHostControl, INavigableView {
		/*Private Fields*/

		private VersionChecker.NewVersionResult AppVersionCheckResult;
		private VersionChecker.NewVersionResult FirmwareVersionCheckResult;
		/// <summary>
		/// Counts taps on the version label. The fifth tap enables demo mode and resets the count,
		/// and OnLoaded also resets it.
		/// </summary>
		private int AppVersionTaps = 0;

		/// <summary>
		/// Navigate removes any earlier entry of the same type before adding a view, so each view
		/// type appears at most once, and GetCurrentView returns the last entry.
		/// </summary>
		private readonly List<BaseView> NavigationStack = [];

		public MainView() {
			InitializeComponent();

			// Removed again in OnUnloaded.
			AppState.DeviceConnected += AppState_DeviceConnected;
			AppState.DeviceDisconnected += AppState_DeviceDisconnected;
			AppState.PinRequested += AppState_PinRequested;
			KeyDown += MainView_KeyDown;
		}

		/*Public Methods*/

		/// <summary>
		/// Event handler called when a connection is established
		/// </summary>
		private void AppState_DeviceConnected(object sender, EventArgs e) {
			// Post queues the work on the UI thread, so the controls can be touched whichever
			// thread raised the event.
			Dispatcher.UIThread.Post(() => {
				HideLoadingDialog();
				SetConnectedState(true);
				SetWarningsVisibility();
			});
		}

		/// <summary>
		/// Event handler called when a connection is closed
		/// </summary>
		private void AppState_DeviceDisconnected(object? sender, AppState.DeviceDisconnectedEventArgs e) {
			Dispatcher.UIThread.Post(() => {
				// Only a disconnect without an error forgets the last known device; a disconnect
				// caused by an error leaves the stored device in place.
				if (e.Error == null) {
					App.LOCAL_DB.InvalidateLastKnownDevice();
				}
				HideLoadingDialog();
				SetConnectedState(false);
				SetWarningsVisibility();
			});
		}

		private void AppState_PinRequested(object sender, AppState.PinRequestEventArgs e) {
			// Runs as fire-and-forget on the UI thread, because the PIN dialog is awaited while
			// AppState's event call returns immediately.
			Dispatcher.UIThread.InvokeAsync(async () => {
				// Repeated PIN requests are ignored while the PIN dialog is open, and so is the
				// request the Remove Pin dialog answers with its own PIN. Any other open dialog is
				// closed first.
				if (GetCurrentDialog() is PinRequestDialog or SetPinDialog) return;

				CloseCurrentDialog();
				var res = await OpenDialog(new PinRequestDialog(this), new DialogParams() { CloseOnClickAway = false });

				// On Cancel, the device is disconnected only when it reports no locked functions
				// (mask 0). The pending client operation is cancelled in both cases.
				if (res.Type == DialogResult.ResultType.Cancel) {
					if (AppState.ConnectedDevice.LockedFunctionsMask == 0) {
						AppState.CurrentCommunicator.DisconnectFromDevice();
					}
					ClientApi.CancelCurrentOperation();
				}
			});
		}

		/// <summary>
		/// Registers this view as AppState.MainView and checks platform requirements. If the user
		/// is missing from the required Linux group, an error is shown and the process exits with
		/// code 0 once the dialog closes.
		/// </summary>
		protected async override void OnLoaded(RoutedEventArgs e) {
			base.OnLoaded(e);

			AppState.MainView = this;

			try {
				App.PLATFORM_SPECIFICS.CheckStartupRequirements();
			}
			catch (UserNotInLinuxGroupException) {
				await OpenDialog(new MessageDialog(this, l18n.Resources.UserIsNotInRequiredGroup, MessageDialog.DialogIcon.Error));
				Environment.Exit(0);
				return;
			}

			if (OperatingSystem.IsAndroid()) {
				// On Android the system bars are painted black and content is drawn edge to edge.
				var insetsManager = TopLevel.GetTopLevel(this).InsetsManager;
				insetsManager.SystemBarColor = Colors.Black;
				insetsManager.DisplayEdgeToEdgePreference = true;
			}

			// AppState is not consulted in the designer previewer. Without a connected device, the
			// first view shown is ConnectedDeviceView.
			if (!Design.IsDesignMode) {
				SetConnectedState(AppState.ConnectedDevice != null);
				if (AppState.ConnectedDevice == null) {
					Navigate(new ConnectedDeviceView());
				}
			}

			AppVersionTaps = 0;
			TextVersion.Text = "v" + App.PLATFORM_SPECIFICS.GetAppVersionString();

			// The banner is first shown from the last persisted result, so it appears even when no
			// new check runs this session.
			LayoutNewAppVersion.IsVisible = Settings.Default.LastAppUpdateResult_IsNewVersion;

			// A new check runs only once the minimum interval has passed since the last saved
			// check. For instance, with a one-day interval, a check saved 25 hours ago is repeated
			// and one saved 3 hours ago is not.
			if (DateTime.Now - Settings.Default.LastAppUpdateCheck > App.APP_UPDCHECK_MIN_INTERVAL) {
				CheckNewAppUpdate();
			}
		}

		protected override void OnUnloaded(RoutedEventArgs e) {
			AppState.DeviceConnected -= AppState_DeviceConnected;
			AppState.DeviceDisconnected -= AppState_DeviceDisconnected;
			AppState.PinRequested -= AppState_PinRequested;
			// Clears the registration only if it still points to this instance, so a MainView that
			// registered later keeps its place.
			if (AppState.MainView == this) {
				AppState.MainView = null;
			}
			base.OnUnloaded(e);
		}

		private void CheckNewAppUpdate() {
			// The check runs on the thread pool and its result is applied on the UI thread.
			_ = Task.Run(async () => {
				/*Check for new App version*/
				VersionChecker.NewVersionResult result = await VersionChecker.CheckApplicationVersionAsync();
				Dispatcher.UIThread.Post(() => {
					// On a network failure nothing is saved, so LastAppUpdateCheck keeps its old
					// value and the next load tries again. Any other error is logged, and its
					// result and timestamp are still stored.
					if (result.Error is HttpRequestException) return; //Error is logged already
					if (result.Error != null) Analytics.LogError(result.Error);

					AppVersionCheckResult = result;

					LayoutNewAppVersion.IsVisible = AppVersionCheckResult.IsNewVersion;
					Settings.Default.LastAppUpdateCheck = DateTime.Now;
					Settings.Default.LastAppUpdateResult_IsNewVersion = AppVersionCheckResult.IsNewVersion;
					Settings.Default.Save();
				});
			});
		}

		/// <summary>
		/// Needs a connected device, because dev.Serial is read without a null check. Devices with
		/// no KnownDevice record get no check and no banner change.
		/// </summary>
		public void CheckNewFirmwareUpdate() {
			SparkDevice dev = AppState.ConnectedDevice;
			KnownDevice knownDevice = App.LOCAL_DB.GetKnownDevice(dev.Serial);

			if (knownDevice != null) {
				uint firmwareBuild = dev.FirmwareBuild;
				// A firmware build that differs from the one last checked invalidates the cached
				// result. For example, if the last check was for build 100 and the unit now
				// reports 101, the flag is cleared and LastFirmwareCheckAt is set to MinValue, so
				// the interval test below passes and a check runs at once.
				if (knownDevice.LastFirmwareCheckBuild != firmwareBuild) {
					knownDevice.LastFirmwareCheckResult_IsNewVersion = false;
					knownDevice.LastFirmwareCheckAt = DateTime.MinValue;
					App.LOCAL_DB.UpdateKnownDevice(knownDevice);
				}

				LayoutNewUnitFirmware.IsVisible = knownDevice.LastFirmwareCheckResult_IsNewVersion;

				if (DateTime.Now - knownDevice.LastFirmwareCheckAt > App.FW_UPDCHECK_MIN_INTERVAL) {
					_ = Task.Run(async () => {
						VersionChecker.NewVersionResult result = await VersionChecker.CheckFirmwareVersionAsync(dev);
						Dispatcher.UIThread.Post(() => {
							if (result.Error is HttpRequestException) return; //Error is logged already
							if (result.Error != null) Analytics.LogError(result.Error);

							// The record is read again on the UI thread rather than reusing the
							// one fetched earlier. The serial and build used are those of the
							// device captured when the check started.
							KnownDevice knownDevice = App.LOCAL_DB.GetKnownDevice(dev.Serial);
							if (knownDevice != null) {
								knownDevice.LastFirmwareCheckAt = DateTime.Now;
								knownDevice.LastFirmwareCheckBuild = dev.FirmwareBuild;
								knownDevice.LastFirmwareCheckResult_IsNewVersion = result.IsNewVersion;
								App.LOCAL_DB.UpdateKnownDevice(knownDevice);
							}

							LayoutNewUnitFirmware.IsVisible = result.IsNewVersion;
						});
					});
				}
			}
		}

		private void SetConnectedState(bool connected) {
			//Top
			LayoutNotConnected.IsVisible = GetCurrentView() is not ConnectedDeviceView && !connected;

			//Menu
			LayoutOfflineMode.IsVisible = !connected;
			ListOfflineMode.IsVisible = !connected && App.SupportsOfflineEditors();
			MenuItemDataloggerOffline.IsVisible = Utils.IsRunningOnDesktop();

			// The new-firmware banner belongs to the connected unit, so it goes with it.
			if (!connected) LayoutNewUnitFirmware.IsVisible = false;
			LayoutOnlineMode.IsVisible = connected;
			ListOnlineMode.IsVisible = connected;

			if (connected && AppState.ConnectedDevice != null) {
				SparkDevice dev = AppState.ConnectedDevice;
				TextConnectedDeviceModel.Text = dev.ModelName;
				MenuItemWaterPump.IsVisible = dev.SupportsWaterPump();
				MenuItemQuickShift.IsVisible = dev.SupportsQuickShift();
				MenuItemMapSwitchLaunchCtrl.IsVisible = dev.SupportsMapSwitch() || dev.SupportsLaunchControl();
				// When only launch control is supported, the label keeps whatever text it already
				// had.
				if (dev.SupportsMapSwitch() && dev.SupportsLaunchControl()) MenuItemMapSwitchLaunchCtrl.Text = l18n.Resources.MapSwitchAndLaunchControl;
				else if (dev.SupportsMapSwitch()) MenuItemMapSwitchLaunchCtrl.Text = l18n.Resources.MapSwitch;
				MenuItemPowervalve.IsVisible = dev.SupportsPowervalve();
				MenuItemPowerjet.IsVisible = dev.SupportsPowerjet();
				MenuItemEngineTemperature.IsVisible = dev.SupportsSensors();
				MenuItemAirPressure.IsVisible = dev.SupportsSensors();
				MenuItemThermocouple.IsVisible = dev.SupportsSensors();
				MenuItemKnock.IsVisible = dev.SupportsSensors();
				MenuItemDataloggerOnline.IsVisible = dev.SupportsLogging();
			}

			// Every control that Utils.GetAllChildren returns for "OnlineOnly" is enabled only
			// while connected, whether or not a device object is present.
			foreach (var control in Utils.GetAllChildren(this, "OnlineOnly")) {
				control.IsEnabled = connected;
			}
		}

		/// <summary>
		/// Each warning is hidden while the user is on the view that edits that setting, and both
		/// are hidden when no device is connected.
		/// </summary>
		public void SetWarningsVisibility() {
			SparkDevice dev = AppState.ConnectedDevice;
			bool configWarnVisible = false;
			bool timingWarnVisible = false;

			if (dev != null) {
				configWarnVisible = GetCurrentView() is not ConfigurationView && !dev.State.HasValidConfiguration();
				timingWarnVisible = GetCurrentView() is not TimingMapsView && !dev.State.HasValidTimingValue();
			}

			LayoutInvalidConfiguration.IsVisible = configWarnVisible;
			IconInvalidConfiguration.IsVisible = configWarnVisible;
			LayoutInvalidTiming.IsVisible = timingWarnVisible;
			IconInvalidTiming.IsVisible = timingWarnVisible;
		}

		public void ButtonConnect_Click(object sender, RoutedEventArgs e) {
			OpenDialog(new DeviceConnectBase(this));
		}

		public void ButtonSetConfiguration_Click(object sender, RoutedEventArgs e) {
			if (AppState.ConnectedDevice == null)
				return;
			Navigate(new ConfigurationView());
		}

		public void ButtonSetTiming_Click(object sender, RoutedEventArgs e) {
			if (AppState.ConnectedDevice == null)
				return;
			Navigate(new TimingMapsView());
		}

		/// <summary>
		/// Returns null when the stack is empty.
		/// </summary>
		public BaseView GetCurrentView() {
			return NavigationStack.LastOrDefault();
		}

		/// <summary>
		/// Navigating to the type already shown is logged and ignored, and the current view's
		/// OnExiting can veto the change by returning true.
		/// </summary>
		public async void Navigate(BaseView view, bool skipHistory = false) {
			BaseView prevView = GetCurrentView();

			if (prevView != null) {
				if (prevView.GetType().Equals(view.GetType())) {
					Logging.LogWarning("Navigating to the same page of type " + prevView.GetType());
					return;
				}

				bool blockNavigation = await prevView.OnExiting();
				if (blockNavigation)
					return;
			}

			ContentView.Content = view;

			CloseNavigationDrawerIfMobile();

			//If it's the first time seen, connectedDeviceView is considered loaded
			if (view is ConnectedDeviceView) LayoutNotConnected.IsVisible = false;

			// Drops the current entry so that going back skips it. The stack must not be empty
			// here, because Last() throws on an empty list.
			if (skipHistory) {
				BaseView viewToRemove = NavigationStack.Last();
				NavigationStack.Remove(viewToRemove);
			}

			// Example: a stack [A, B, C] becomes [A, C, B] when navigating to a new B. With
			// skipHistory, [A, B, C] becomes [A, B, D] when navigating to D.
			NavigationStack.RemoveAll(i => i.GetType() == view.GetType());
			NavigationStack.Add(view);
			ButtonGoBack.IsVisible = NavigationStack.Count > 1;

			// OnEntered runs now if the view is already in the visual tree; otherwise it waits for
			// Loaded, whose handler unhooks itself so it fires once.
			if (view.IsLoaded) {
				view.OnEntered();
			}
			else {
				view.Loaded += BaseView_Loaded;
			}

			TextViewTitle.Text = view.GetDisplayName();
			SetWarningsVisibility();

			// Highlights the drawer item whose Tag equals the view's full type name, searching
			// whichever list is visible. When nothing matches, a null target clears all
			// highlights.
			StackPanel targetList = null;
			if (ListOnlineMode.IsVisible) { targetList = ListOnlineMode; }
			else if (ListOfflineMode.IsVisible) { targetList = ListOfflineMode; }

			Control targetNavItem = null;
			if (targetList != null) foreach (Control item in targetList.Children) {
				if (item.Tag != null && item.Tag.ToString() == view.GetType().ToString())
					targetNavItem = item;
			}
			NavItem_SetSelected(targetNavItem);

			Analytics.LogEvent(App.ANALYTICS_EVENT_VIEW_OPEN, new Dictionary<string, object> {
				{ "view_class", view.GetType().ToString() }
			});
		}

		private void BaseView_Loaded(object sender, RoutedEventArgs e) {
			BaseView view = sender as BaseView;
			view.OnEntered();

			view.Loaded -= BaseView_Loaded;
		}

		/// <summary>
		/// Returns true when the request was handled: blocked by the loading overlay, an open
		/// dialog or OnExiting, or completed. Returns false when there is nothing to go back to or
		/// after a logged NullReferenceException.
		/// </summary>
		public async Task<bool> GoBack() {
			try {
				if (LayoutLoading.IsVisible) {
					return true; //Not allowing navigation while loading
				}

				if (GetCurrentDialog() != null) {
					return true;
				}

				if (NavigationStack.Count > 1) {
					var current = NavigationStack.Last();

					bool blockNavigation = await current.OnExiting();
					if (blockNavigation)
						return true;

					// The current view is removed before reading Last(), so prev is the view
					// underneath it.
					NavigationStack.Remove(current);
					BaseView prev = NavigationStack.Last();

					ContentView.Content = prev;

					if (ContentView.Content is BaseView nv) {
						nv.OnEntered();
					}

					TextViewTitle.Text = prev != null ? prev.GetDisplayName() : string.Empty;

					// Unlike Navigate, going back keeps the back button hidden on Android.
					ButtonGoBack.IsVisible = !OperatingSystem.IsAndroid() && NavigationStack.Count > 1;
					SetWarningsVisibility();

					StackPanel targetList = null;
					if (ListOnlineMode.IsVisible) { targetList = ListOnlineMode; }
					else if (ListOfflineMode.IsVisible) { targetList = ListOfflineMode; }

					Control targetNavItem = null;
					if (targetList != null) foreach (Control item in targetList.Children) {
						if (item.Tag != null && item.Tag.ToString() == prev.GetType().ToString())
							targetNavItem = item;
					}
					NavItem_SetSelected(targetNavItem);

					Analytics.LogEvent(App.ANALYTICS_EVENT_VIEW_OPEN, new Dictionary<string, object> {
						{ "view_class", prev.GetType().ToString() }
					});

					return true;
				}
			}
			catch (InvalidOperationException) {
				// An InvalidOperationException restarts the whole method from its first check.
				return await GoBack();
			}
			catch (NullReferenceException ex) {
				Analytics.LogError(ex);
			}
			return false;
		}

		public async void ShowLoadingDialog(string message = null) {
			// Reset runs before the new message is set, so progress from an earlier operation does
			// not carry over.
			LayoutLoading.Reset();
			LayoutLoading.SetMessage(message);
			LayoutLoading.IsVisible = true;
		}

		/// <summary>
		/// Updates the progress of the overlay; GoBack refuses to navigate while that overlay is
		/// visible.
		/// </summary>
		public void SetLoadingDialogProgress(double percent) {
			LayoutLoading.SetProgress(percent);
		}

		public void HideLoadingDialog() {
			LayoutLoading.IsVisible = false;
			LayoutLoading.Reset();
		}

		public enum SnackBarType {
			Neutral,
			Good,
			Error,
		}

		public void ShowSnackMessage(string msg) => ShowSnackMessage(msg, SnackBarType.Neutral);
		public void ShowSnackMessage(string msg, SnackBarType t) {
			// Classes are cleared first so a previous Good or Error style does not stick; Neutral
			// adds no class. Each message stays for four seconds.
			MainSnackbarHost.Classes.Clear();
			switch (t) {
				case SnackBarType.Good: MainSnackbarHost.Classes.Add("Good"); break;
				case SnackBarType.Error: MainSnackbarHost.Classes.Add("Error"); break;
			}
			SnackbarHost.Post(new SnackbarModel(msg, TimeSpan.FromSeconds(4)), MainSnackbarHost.HostName, Avalonia.Threading.DispatcherPriority.Normal);
		}

		/// <summary>
		/// The Tag must hold a type name that Type.GetType can resolve to a BaseView with a
		/// parameterless constructor. A missing tag or an unknown type throws, and the exception is
		/// logged.
		/// </summary>
		private async void NavItem_Tapped(object sender, TappedEventArgs e) {
			Control item = sender as Control;
			NavItem_SetSelected(item);

			try {
				if (item != null) {
					var view = Activator.CreateInstance(Type.GetType(item.Tag.ToString())) as BaseView;
					if (view != null) {
						Navigate(view);
					}
				}
			}
			catch (Exception ex) {
				Analytics.LogError(ex);
			}
		}

		/// <summary>
		/// Removes the Selected class from every item in both lists and then adds it to the given
		/// item, so at most one item is highlighted.
		/// </summary>
		private async void NavItem_SetSelected(object sender) {
			Control item = sender as Control;

			foreach (Control otherItem in ListOnlineMode.Children) {
				otherItem.Classes.Remove("Selected");
			}
			foreach (Control otherItem in ListOfflineMode.Children) {
				otherItem.Classes.Remove("Selected");
			}
			if (item != null)
				item.Classes.Add("Selected");
		}

		private void MenuAbout_Click(object sender, RoutedEventArgs e) {
			OpenDialog(new AboutDialog(this));
		}

		/// <summary>
		/// Outside ConnectedDeviceView, this navigates there and asks it to open the connection
		/// flow when no device is connected. Already on that view without a device, it opens the
		/// connect dialog directly.
		/// </summary>
		private void ButtonDeviceInfo_Click(object sender, RoutedEventArgs e) {
			BaseView currView = GetCurrentView();
			if ((currView is ConnectedDeviceView) == false) {
				var deviceInfoView = new ConnectedDeviceView(new Dictionary<String, Object> { { ConnectedDeviceView.PARAM_OPENCONNECTION, AppState.ConnectedDevice == null } });
				Navigate(deviceInfoView);
			}
			else {
				if (AppState.ConnectedDevice == null) {
					CloseNavigationDrawerIfMobile();
					(currView as ConnectedDeviceView).OpenConnectDialog();
				}
			}
		}

		/// <summary>
		/// Returns true when the error was reported to the user, and false when there is no error
		/// or for MapErrorException, where only the overlay is hidden and the caller decides what
		/// to do. All UI work goes through InvokeAsync, so this can be called from a background
		/// thread.
		/// </summary>
		public bool HandleCommandProcessorResult<TT>(CommandProcessor<TT>.CommandCompletedEventArgs e) where TT : CommandResultData {
			if (e.Error != null) {
				/*Handle timeout exceptions*/
				if (e.Error is TimeoutException) {
					Dispatcher.UIThread.InvokeAsync(() => {
						HideLoadingDialog();
						OpenDialog(new MessageDialog(this, l18n.Resources.AProblemOccurredPleaseTryAgain, MessageDialog.DialogIcon.Error));
					});
					return true;
				}

				/*Handle ArgumentOutOfRangeExceptions*/
				if (e.Error is ArgumentOutOfRangeLimitException argEx) {
					Dispatcher.UIThread.InvokeAsync(() => {
						HideLoadingDialog();
						string errMsg = l18n.Resources.InvalidValue;
						// The message depends on which limits are set. For example, ExpectedMin 0
						// with no maximum asks for a value of at least 0, and both limits set give
						// the "between" message. With neither limit set, the generic InvalidValue
						// text is kept.
						if (argEx.ExpectedMin != null && argEx.ExpectedMax == null) errMsg = string.Format(l18n.Resources.PleaseTypeAValueEqualOrLargerThan_Value, argEx.ExpectedMin.ToString());
						else if (argEx.ExpectedMin == null && argEx.ExpectedMax != null) errMsg = string.Format(l18n.Resources.PleaseTypeAValueNotLargerThan_Value, argEx.ExpectedMax.ToString());
						else if (argEx.ExpectedMin != null && argEx.ExpectedMax != null) errMsg = string.Format(l18n.Resources.PleaseTypeAValueBetween_Min_And_Max, argEx.ExpectedMin.ToString(), argEx.ExpectedMax.ToString());
						OpenDialog(new MessageDialog(this, errMsg, MessageDialog.DialogIcon.Error));
					});
					return true;
				}

				/*Handle read-only offline maps errors*/
				if (e.Error is MapErrorException) {
					Dispatcher.UIThread.InvokeAsync(() => {
						HideLoadingDialog();
					});
					return false;
				}

				/*Handle other execetions*/
				if (e.Error != null) {
					Dispatcher.UIThread.InvokeAsync(async () => {
						HideLoadingDialog();
						Analytics.LogError(e.Error);
						await OpenDialog(new MessageDialog(this, l18n.Resources.ThereWasAnErrorCommunicating, MessageDialog.DialogIcon.Error));
					});
					return true;
				}
			}
			return false;
		}

		/*Private Methods*/

		private void ButtonGoBack_Click(object sender, RoutedEventArgs e) {
			GoBack();
		}

		private void ButtonNavDrawerSwitch_Click(object sender, RoutedEventArgs e) {
			LeftDrawer.LeftDrawerOpened = !LeftDrawer.LeftDrawerOpened;
		}

		private void CloseNavigationDrawerIfMobile() {
			if (Utils.IsRunningOnMobile()) {
				LeftDrawer.LeftDrawerOpened = false;
			}
		}

		private void MainView_KeyDown(object sender, KeyEventArgs e) {
			// The Back key goes through the same checks as the on-screen back button.
			if (e.Key == Key.Back) {
				GoBack();
			}
		}

		private async void LayoutAppVersion_Tapped(object sender, TappedEventArgs e) {
			AppVersionTaps++;
			// On the fifth tap, demo mode is turned on and the current device is disconnected
			// before the confirmation appears; that confirmation can only be closed explicitly.
			if (AppVersionTaps == 5) {
				AppVersionTaps = 0;

				App.IsDemoModeEnabled = true;
				await AppState.CurrentCommunicator.DisconnectFromDevice();
				OpenDialog(new MessageDialog(this, "Demo mode enabled"), new DialogParams() { CloseOnClickAway = false });
			}
		}

		private void ImageAdv_Tapped(object sender, TappedEventArgs e) {
			Utils.OpenWebLink(this, App.TALMELIA_WEB_URL);
		}

		private void ButtonUpdateApp_Click(object sender, RoutedEventArgs e) {
			// A banner shown from the cached flag has no check result this session, so it has no
			// link and the downloads page is opened.
			string link = AppVersionCheckResult.LatestVersionLink ?? App.TALMELIA_WEB_DOWNLOADS_URL;
			Utils.OpenWebLink(this, link);
			// Records which link was opened from the new-version banner.
			Analytics.LogEvent(App.ANALYTICS_EVENT_LINK_OPEN, new Dictionary<string, object> {
				{ "Url", link },
				{ "Referral", "NewVersion" },
			});
		}

		private void ButtonUpgradeFw_Click(object sender, RoutedEventArgs e) {
			if (AppState.ConnectedDevice == null)
				return;
			// Hands the firmware upgrade request to ConnectedDeviceView through its parameter
			// dictionary; nothing happens without a connected device.
			Navigate(new ConnectedDeviceView(new Dictionary<string, object> { { "DO_FIRMWARE_UGPRADE", true } }));
		}
	}
}
