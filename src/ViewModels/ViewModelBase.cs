using CommunityToolkit.Mvvm.ComponentModel;

namespace IPPPrint.ViewModels
{
    /// <summary>
    /// The base of the program's view models: CommunityToolkit.Mvvm's ObservableObject.
    /// </summary>
    public class ViewModelBase : ObservableObject
    {
    }
}
