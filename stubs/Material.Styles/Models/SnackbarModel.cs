// Stands in for Material.Styles' SnackbarModel: a message and how long it is shown.
namespace Material.Styles.Models;

public class SnackbarModel
{
    public string Message { get; }
    public TimeSpan Duration { get; }

    public SnackbarModel(string message, TimeSpan duration)
    {
        Message = message;
        Duration = duration;
    }
}
