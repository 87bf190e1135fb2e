using Avalonia.Controls;

namespace IPPPrint
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // Runs only after the window's XAML has been loaded.
            InitializeLog();
        }
    }
}
