/*
 * Declares the main view model, which has no state or behaviour of its own.
 */
namespace TalmeLia.ViewModels
{
    public class MainViewModel : ViewModelBase
    {
        public MainViewModel()
        {
        }
    }
}
