// Stands in for SparkLibrary.NET's DialogParams: how a dialog may be dismissed by a click outside it.
namespace SparkLibrary.NET.Dialogs;

public class DialogParams
{
    /// <summary>A click outside the dialog closes it (on unless a caller turns it off).</summary>
    public bool CloseOnClickAway { get; set; } = true;

    /// <summary>The result of a click-away close; without it the dialog returns a Cancel result.</summary>
    public object CloseOnClickAwayParameter { get; set; }
}
