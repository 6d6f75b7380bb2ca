// Stands in for SparkLibrary.NET's DialogHostControl: a UserControl whose own XAML holds one
// DialogHost (DialogHost.Avalonia), on which it opens DialogControls and awaits their result.
using Avalonia;
using Avalonia.Controls;
using Avalonia.LogicalTree;
using Avalonia.VisualTree;
using DialogHostAvalonia;

namespace SparkLibrary.NET.Dialogs;

public class DialogHostControl : UserControl
{
    private DialogHost host;

    /// <summary>Dialogs open on this control's Host, the last one on top.</summary>
    private readonly List<DialogControl> openDialogs = new();

    /// <summary>
    /// The DialogHost in this control's own content. A nested DialogHostControl's host is not
    /// this control's, so the search does not enter one.
    /// </summary>
    public DialogHost Host => host ??= FindHost(this);

    private static DialogHost FindHost(ILogical node)
    {
        foreach (ILogical child in node.LogicalChildren)
        {
            if (child is DialogHost dh) return dh;
            if (child is DialogHostControl) continue;
            DialogHost found = FindHost(child);
            if (found != null) return found;
        }
        return null;
    }

    /// <summary>
    /// Opens the dialog on this control's host; a control without a shown host of its own
    /// passes the dialog to its parent (ParentHostControl, then the logical ancestors).
    /// </summary>
    public async Task<DialogResult> OpenDialog(DialogControl d, DialogParams p = null)
    {
        // A dialog that closed itself before being opened (e.g. in its constructor) is not shown.
        if (d.ResultBeforeOpen != null) return d.ResultBeforeOpen;

        DialogHostControl owner = this;
        var seen = new HashSet<DialogHostControl>();
        while (owner != null && seen.Add(owner))
        {
            if (owner.Host != null && owner.Host.IsAttachedToVisualTree()) break;
            owner = (owner as DialogControl)?.ParentHostControl ?? owner.FindLogicalAncestorOfType<DialogHostControl>();
        }
        if (owner == null || owner.Host == null || !owner.Host.IsAttachedToVisualTree())
        {
            Logging.LogError("No shown DialogHost to open " + d.GetType().Name);
            return new DialogResult(DialogResult.ResultType.Cancel);
        }
        return await owner.ShowOnHost(d, p ?? new DialogParams());
    }

    private async Task<DialogResult> ShowOnHost(DialogControl d, DialogParams p)
    {
        DialogHost h = Host;
        d.Params = p;
        // A dialog opened while another one is shown here goes on top of it.
        h.IsMultipleDialogsEnabled = true;
        ApplyParams(h, p);
        openDialogs.Add(d);
        bool reported = false;
        void Opened(DialogSession session)
        {
            if (reported) return;
            reported = true;
            d.Session = session;
            d.WasShown = true;
            // The host may report the session before the content is in the visual tree.
            if (d.IsAttachedToVisualTree())
            {
                d.OnOpened();
                return;
            }
            void Attached(object s, VisualTreeAttachmentEventArgs e)
            {
                d.AttachedToVisualTree -= Attached;
                if (d.Session != null) d.OnOpened();
            }
            d.AttachedToVisualTree += Attached;
        }
        void Closing()
        {
            if (!openDialogs.Remove(d)) return;
            if (openDialogs.Count > 0) ApplyParams(h, openDialogs[^1].Params);
            if (reported) d.OnClosing();
        }
        object result;
        try
        {
            Task<object> shown = DialogHost.Show(d, h, (s, e) => Opened(e.Session), (s, e) => Closing());
            // The host raises no opened event for a dialog shown over another one: take its session.
            DialogSession session = h.CurrentSessions.LastOrDefault(x => x.Content == d);
            if (session != null) Opened(session);
            result = await shown;
        }
        catch (InvalidOperationException ex)
        {
            Logging.LogError("Cannot open " + d.GetType().Name + ": " + ex.Message);
            result = null;
        }
        Closing();
        d.Session = null;
        // A click-away without a parameter (or with a non-result one) counts as Cancel.
        return result as DialogResult ?? new DialogResult(DialogResult.ResultType.Cancel, result);
    }

    private static void ApplyParams(DialogHost h, DialogParams p)
    {
        h.CloseOnClickAway = p.CloseOnClickAway;
        h.CloseOnClickAwayParameter = p.CloseOnClickAwayParameter;
    }

    /// <summary>The top dialog open on this control's host, or null.</summary>
    public DialogControl GetCurrentDialog() => openDialogs.Count > 0 ? openDialogs[^1] : null;

    /// <summary>Closes the top dialog open on this control's host with a Cancel result.</summary>
    public void CloseCurrentDialog() => GetCurrentDialog()?.Close(new DialogResult(DialogResult.ResultType.Cancel));
}
