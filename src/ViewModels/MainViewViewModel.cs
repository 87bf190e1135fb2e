/*
 * Empty view model derived from ViewModelBase, which App sets as the main window's DataContext.
 */
namespace IPPPrint.ViewModels
{
    public class MainViewViewModel: ViewModelBase
    {
    }
}
