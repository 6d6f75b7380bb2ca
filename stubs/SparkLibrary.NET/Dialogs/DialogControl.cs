// Stands in for SparkLibrary.NET's DialogControl: the content of one dialog, itself a
// DialogHostControl so that it can open dialogs of its own.
using DialogHostAvalonia;

namespace SparkLibrary.NET.Dialogs;

public class DialogControl : DialogHostControl
{
    internal DialogSession Session;
    internal DialogParams Params;
    internal DialogResult ResultBeforeOpen;
    internal bool WasShown;

    /// <summary>The control that created this dialog (may be null).</summary>
    public DialogHostControl ParentHostControl { get; }

    public DialogControl(DialogHostControl parent)
    {
        ParentHostControl = parent;
    }

    /// <summary>Called by the host once the dialog is shown.</summary>
    public virtual void OnOpened()
    {
    }

    /// <summary>Called by the host when the dialog is about to close.</summary>
    public virtual void OnClosing()
    {
    }

    /// <summary>Closes with a result that is neither a confirmation nor a Cancel.</summary>
    public void Close() => Close(new DialogResult(DialogResult.ResultType.None));

    public void Close(DialogResult r)
    {
        if (Session == null)
        {
            // Closed before it was ever shown: OpenDialog then returns this result at once.
            if (!WasShown) ResultBeforeOpen ??= r;
            return;
        }
        if (Session.IsEnded) return;
        try
        {
            Session.Close(r);
        }
        catch (InvalidOperationException)
        {
            // A close is already under way.
        }
    }
}
