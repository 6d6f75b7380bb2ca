/*
 * Creates a named timing map in the local database from the name field. The create button, or
 * Enter, trims the name, stores a TimingMap built from App.TIMINGMAP_DEFAULT_POINTS and
 * App.TIMING_LIMIT_MAX with the current time, then closes with an Ok result holding the stored
 * record.
 */
using System;
using Avalonia.Input;
using Avalonia.Interactivity;
using TalmeLia.Models.Maps;
using SparkLibrary.NET.Dialogs;

namespace TalmeLia.Views.Dialogs.Maps;

public partial class CreateLocalTimingMapDialog : DialogControl
{
  public CreateLocalTimingMapDialog() : this(null) { }
  public CreateLocalTimingMapDialog(DialogHostControl? parent) : base(parent)
  {
    InitializeComponent();
  }

  private void ButtonCreate_Click(object? sender, RoutedEventArgs e)
  {
    if (string.IsNullOrWhiteSpace(FieldMapName.Text))
      return;

    string name = FieldMapName.Text.Trim();

    var map = new TimingMap(App.TIMINGMAP_DEFAULT_POINTS, App.TIMING_LIMIT_MAX);
    var dbMap = App.LOCAL_DB.AddTimingMap(name, map, DateTime.Now);

    Close(new DialogResult(DialogResult.ResultType.Ok, dbMap));
  }

  private void FieldMapName_KeyDown(object? sender, KeyEventArgs e)
  {
    if (e.Key == Key.Enter)
    {
      // The event args are passed as null, so the click handler must not read e. Marking the key
      // as handled keeps other handlers from acting on the same Enter press.
      ButtonCreate_Click(this, null);
      e.Handled = true;
    }
  }
}
