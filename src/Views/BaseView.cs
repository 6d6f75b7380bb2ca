/*
 * Base for navigable pages. It tracks unsaved edits, enables controls marked OnlineOnly only while
 * a device is connected, and forwards navigation and command results to the main view held in
 * AppState. Each view subscribes to the application's exit event when built and disposes itself
 * when that event fires. The change handlers ignore events until OnEntered has run, so values set
 * while the page loads do not count as edits.
 */
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Interactivity;
using TalmeLia.Communication.Protocol;
using TalmeLia.Communication.Protocol.Processor;
using TalmeLia.l18n;
using SparkLibrary.NET;
using SparkLibrary.NET.Dialogs;
using SparkLibrary.NET.Dialogs.Presets;

namespace TalmeLia.Views
{
	public abstract class BaseView : UserControl, INavigableView, IDisposable
	{
		protected bool ActivateHandlers = false;
		protected Dictionary<string, object> Parameters { get; private set; }
		/// <summary>
		/// Set by the Setting_Changed handlers; once it is true, OnExiting asks before leaving.
		/// Nothing in this class resets it.
		/// </summary>
		protected bool IsChanged { get; set; }

		public BaseView() : this(new Dictionary<string, object>()) { }

		public BaseView(Dictionary<string, object> parameters)
		{
			Parameters = parameters;
			AppState.AppExitRequested += AppState_AppExitRequested;
		}

		/// <summary>
		/// Errors from Dispose during shutdown are logged rather than allowed to escape the exit
		/// event.
		/// </summary>
		private void AppState_AppExitRequested(object sender, EventArgs e)
		{
			try
			{
				Dispose();
			}
			catch (Exception ex)
			{
				Analytics.LogError(ex);
			}
		}

		/// <summary>
		/// An override that skips this base call leaves OnlineOnly controls as they were and the
		/// change handlers inactive.
		/// </summary>
		public virtual void OnEntered()
		{
			bool isDeviceConnected = (AppState.ConnectedDevice is not null);

			foreach (Control c in Utils.GetAllChildren(this, "OnlineOnly"))
				c.IsEnabled = isDeviceConnected;

			ActivateHandlers = true;
		}

		/// <summary>
		/// Returns true to cancel leaving. That happens only when there are unsaved changes and the
		/// user answers No, or clicks away from the dialog, which counts as No. With no main view
		/// it never blocks.
		/// </summary>
		public virtual async Task<bool> OnExiting()
		{
			if(AppState.MainView is null) 
				return false;
			
			if (IsChanged)
			{
				var dlgResult = await AppState.MainView.OpenDialog(new MessageDialog(AppState.MainView, TalmeLia.l18n.Resources.ThereAreUsavedChangesAskContinue,
					MessageDialog.DialogIcon.QUESTION, MessageDialog.DialogButtonType.YES, MessageDialog.DialogButtonType.NO), new DialogParams
					{
						CloseOnClickAwayParameter = new DialogResult(DialogResult.ResultType.NO, null)
					});

				if (dlgResult.Type == DialogResult.ResultType.NO)
					return true;
			}

			return false;
		}

		public void Navigate(BaseView view, bool skipHistory = false)
		{
			AppState.MainView?.Navigate(view, skipHistory);
		}

		public async Task<bool> GoBack()
		{
			if(AppState.MainView is null)
				return false;
			
			return await AppState.MainView.GoBack();
		}

		public bool HandleCommandProcessorResult<TT>(CommandProcessor<TT>.CommandCompletedEventArgs e) where TT : CommandResultData
		{
			// Requires AppState.MainView to be set.
			return AppState.MainView.HandleCommandProcessorResult(e);
		}

		#region Event handlers and processors

		protected void CommandProgressed(object sender, double e)
		{
			// e is scaled by 100 on the UI thread, so 0.25 shows as 25.
			Avalonia.Threading.Dispatcher.UIThread.Post(() =>
			{
				AppState.MainView.SetLoadingDialogProgress(e * 100);
			});
		}

		protected void Setting_Changed(object sender, RoutedEventArgs e)
		{
			if (!ActivateHandlers)
				return;

			IsChanged = true;
		}

		protected void Setting_Changed(object sender, NumericUpDownValueChangedEventArgs e)
		{
			if (!ActivateHandlers)
				return;

			IsChanged = true;
		}

		protected void Setting_Changed(object sender, SelectionChangedEventArgs e)
		{
			if (!ActivateHandlers)
				return;

			IsChanged = true;
		}

		#endregion

		#region Dispose

		private bool Disposed = false;

		public virtual void Dispose()
		{
			// A second call, such as an explicit Dispose after the exit event, does nothing. The
			// running operation is cancelled only when this view is the one currently shown.
			if (Disposed)
				return;

			Disposed = true;
			AppState.AppExitRequested -= AppState_AppExitRequested;

			if (AppState.MainView is not null)
			{
				if (this == AppState.MainView.GetCurrentView()) //We're the current view and are beeing destroyed. Stop all connected processes
				{
					ClientApi.CancelCurrentOperation();
				}
			}
		}
		#endregion

		public abstract string GetDisplayName();
	}
}
