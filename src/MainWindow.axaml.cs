using Avalonia.Controls;
using System;
using System.IO;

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

        /// <summary>
        /// Opens the program's log file, IPPPrint.log in the program's folder, for Logger.
        /// </summary>
        private void InitializeLog()
        {
            Logger.Output = new StreamWriter(Path.Combine(AppContext.BaseDirectory, "IPPPrint.log"), true) { AutoFlush = true };
        }
    }
}
