/*
 * Empty ObservableObject subclass that gives view models property-change notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace TalmeLia.ViewModels
{
    public class ViewModelBase : ObservableObject
    {
        public ViewModelBase()
        {

        }
    }
}
