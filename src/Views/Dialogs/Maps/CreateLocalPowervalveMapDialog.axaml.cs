/*
 * Creates a named powervalve map in the local database. The create button, or Enter in the name
 * field, trims the name, stores a new PowervalveMap(10) stamped with the current time, and closes
 * the dialog with an Ok result holding the stored record.
 */
using System;
using Avalonia.Input;
using Avalonia.Interactivity;
using TalmeLia.Models.Maps;
using SparkLibrary.NET.Dialogs;

namespace TalmeLia.Views.Dialogs.Maps;

public partial class CreateLocalPowervalveMapDialog : DialogControl
{
  public CreateLocalPowervalveMapDialog() : this(null) { }
  public CreateLocalPowervalveMapDialog(DialogHostControl? parent) : base(parent)
  {
    InitializeComponent();
  }

  private void ButtonCreate_Click(object? sender, RoutedEventArgs e)
  {
    // A blank or whitespace-only name leaves the dialog open and saves nothing.
    if (string.IsNullOrWhiteSpace(FieldMapName.Text))
      return;

    string name = FieldMapName.Text.Trim();

    var map = new PowervalveMap(10);
    var dbMap = App.LOCAL_DB.AddPowervalveMap(name, map, DateTime.Now);

    Close(new DialogResult(DialogResult.ResultType.Ok, dbMap));
  }

  private void FieldMapName_KeyDown(object? sender, KeyEventArgs e)
  {
    if (e.Key == Key.Enter)
    {
      ButtonCreate_Click(this, null);
      e.Handled = true;
    }
  }
}
