/*
 * Shows and edits the connected device's quick-shift settings: sensor type, mode, enable flag,
 * piezo sensitivity and delay and timing values. OnEntered fills both combo boxes from the
 * device's supported values and copies its current state into the controls. The selection handlers
 * toggle the piezo and timing panels and mark the form changed. Saving builds a
 * SetQuickShiftCommandProcessor from the controls, and its completion callback clears the changed
 * flag and reports success on the UI thread.
 */
using CommunityToolkit.Mvvm.Messaging;
using DialogHostAvalonia;
using LiveChartsCore.Kernel.Sketches;
using Material.Icons;
using Microsoft.Extensions.Logging.Abstractions;
using TalmeLia.Communication.Protocol;
using TalmeLia.Communication.Protocol.Processor;
using TalmeLia.Communication.Protocol.Processor.V1;
using TalmeLia.l18n;
using TalmeLia.Models;
using TalmeLia.ViewModels;
using System;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;

namespace TalmeLia.Views.Sensors;

public partial class QuickShiftView : BaseView
{
	/// <summary>
	/// Combo entry for a sensor type; DisplayName and ToString both look up a localized string
	/// keyed by the enum value's description.
	/// </summary>
	private class TypeItem
	{
		public SparkDevice.QuickShiftSensorType Type;
		public string DisplayName => TalmeLia.l18n.Resources.ResourceManager.GetString(Utils.GetEnumDescription(Type));

		public TypeItem(SparkDevice.QuickShiftSensorType type)
		{
			Type = type;
		}

		public override string ToString()
		{
			return TalmeLia.l18n.Resources.ResourceManager.GetString(Utils.GetEnumDescription(Type));
		}
	}

	/// <summary>
	/// Combo entry for a quick-shift mode, localized the same way as TypeItem.
	/// </summary>
	private class ModeItem
	{
		public SparkDevice.QuickShiftMode Mode;
		public string DisplayName => TalmeLia.l18n.Resources.ResourceManager.GetString(Utils.GetEnumDescription(Mode));

		public ModeItem(SparkDevice.QuickShiftMode mode)
		{
			Mode = mode;
		}

		public override string ToString()
		{
			return TalmeLia.l18n.Resources.ResourceManager.GetString(Utils.GetEnumDescription(Mode));
		}
	}

	public QuickShiftView()
	{
		InitializeComponent();
	}

	public override string GetDisplayName()
	{
		return TalmeLia.l18n.Resources.QuickShift;
	}

	/// <summary>
	/// Does nothing when no device is connected, so the controls keep whatever they held before.
	/// </summary>
	public override void OnEntered()
	{
		base.OnEntered();
		SparkDevice connectedDevice = AppState.ConnectedDevice;
		if (connectedDevice != null)
		{
			{
				SparkDevice.QuickShiftSensorType[] supportedQuickShiftTypes = connectedDevice.GetSupportedQuickShiftTypes();
				ComboTypes.Items.Clear();
				foreach (SparkDevice.QuickShiftSensorType quickShiftSensorType in supportedQuickShiftTypes)
				{
					TypeItem typeItem = new TypeItem(quickShiftSensorType);
					ComboTypes.Items.Add(typeItem);
					// Selects the entry equal to the device's current type; if no supported type
					// matches, nothing is selected.
					if (connectedDevice.State.QuickShift.SensorType == quickShiftSensorType)
					{
						ComboTypes.SelectedItem = typeItem;
					}
				}
			}
			{
				SparkDevice.QuickShiftMode[] supportedQuickShiftModes = connectedDevice.GetSupportedQuickShiftModes();
				ComboModes.Items.Clear();
				foreach (SparkDevice.QuickShiftMode quickShiftMode in supportedQuickShiftModes)
				{
					ModeItem modeItem = new ModeItem(quickShiftMode);
					ComboModes.Items.Add(modeItem);
					if (connectedDevice.State.QuickShift.Mode == quickShiftMode)
					{
						ComboModes.SelectedItem = modeItem;
					}
				}
			}
			// ActivateHandlers is cleared while device values are written into the fields and set
			// again afterwards.
			ActivateHandlers = false;
			ToggleEnable.IsChecked = connectedDevice.State.QuickShift.Enabled;
			// The combo handler also sets this, but it returns early when no type was selected, so
			// it is set directly here as well.
			LayoutPiezoSensitivity.IsVisible = connectedDevice.State.QuickShift.SensorType == SparkDevice.QuickShiftSensorType.QUICKSHIFT_TYPE_PIEZO;
			FieldQuickShiftPiezoSensitivity.Value = connectedDevice.State.QuickShift.PiezoSensitivity;
			FieldQuickShiftDelay.Value = connectedDevice.State.QuickShift.CutOffDelay;
			FieldQuickShiftTimingDelay.Value = connectedDevice.State.QuickShift.TimingCtrlDelay;
			FieldQuickShiftTimingRestoreTime.Value = connectedDevice.State.QuickShift.TimingCtrlRestoreTime;
			ActivateHandlers = true;
			// Reset last because the combo selections made above can run the selection handlers,
			// which set IsChanged to true.
			IsChanged = false;
		}
	}

	private void ComboTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		if (!(ComboTypes.SelectedItem is TypeItem typeItem))
		{
			return;
		}
		SparkDevice.QuickShiftSensorType type = typeItem.Type;
		// The piezo sensitivity field only applies to the piezo sensor type.
		LayoutPiezoSensitivity.IsVisible = type == SparkDevice.QuickShiftSensorType.QUICKSHIFT_TYPE_PIEZO;
		IsChanged = true;
	}

	private void ComboModes_SelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		if (!(ComboModes.SelectedItem is ModeItem modeItem))
		{
			return;
		}
		SparkDevice.QuickShiftMode mode = modeItem.Mode;
		// LayoutTiming is only updated here, so its visibility follows the mode selected in
		// OnEntered or by the user.
		LayoutTiming.IsVisible = mode == SparkDevice.QuickShiftMode.QUICKSHIFT_MODE_TIMING;
		IsChanged = true;
	}

	private void ButtonSave_Tapped(object sender, TappedEventArgs e)
	{
		TypeItem typeItem = ComboTypes.SelectedItem as TypeItem;
		uint piezoSensitivity = (uint)FieldQuickShiftPiezoSensitivity.Value.Value;
		// The mode is chosen by combo position, so index 0 and 1 depend on the order
		// GetSupportedQuickShiftModes returns; any other index sends nothing.
		if (ComboModes.SelectedIndex == 0)
		{
			// Casting to uint drops the fractional part, e.g. 12.9 becomes 12.
			uint cutOffDelay = (uint)FieldQuickShiftDelay.Value.Value;
			SetQuickShiftCommandProcessor setQuickShiftCommandProcessor = new SetQuickShiftCommandProcessor(typeItem.Type, ToggleEnable.IsChecked.Value, cutOffDelay, piezoSensitivity);
			setQuickShiftCommandProcessor.CommandCompleted += ConfigurationApplied;
			setQuickShiftCommandProcessor.Start();
		}
		else if (ComboModes.SelectedIndex == 1)
		{
			uint cutOffDelay = (uint)FieldQuickShiftDelay.Value.Value;
			float ctrlTimingDelay = (float)FieldQuickShiftTimingDelay.Value.Value;
			uint restoreTime = (uint)FieldQuickShiftTimingRestoreTime.Value.Value;
			// The timing mode uses the longer constructor, adding the timing delay as a float and
			// the restore time.
			SetQuickShiftCommandProcessor setQuickShiftCommandProcessor = new SetQuickShiftCommandProcessor(typeItem.Type, ToggleEnable.IsChecked.Value, cutOffDelay, ctrlTimingDelay, restoreTime, piezoSensitivity);
			setQuickShiftCommandProcessor.CommandCompleted += ConfigurationApplied;
			setQuickShiftCommandProcessor.Start();
		}
	}

	private void ConfigurationApplied(object sender, CommandProcessor<CommandResultData>.CommandCompletedEventArgs e)
	{
		// Only when HandleCommandProcessorResult returns false is the success path run.
		if (!HandleCommandProcessorResult(e))
		{
			// Post runs the dialog and flag updates on the UI thread, whichever thread raised the
			// completion event.
			Dispatcher.UIThread.Post(delegate
			{
				IsChanged = false;
				AppState.MainView?.HideLoadingDialog();
				AppState.MainView.ShowSnackMessage(TalmeLia.l18n.Resources.TheConfigurationHasBeenApplied);
			});
		}
	}
}
