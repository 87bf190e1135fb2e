using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Data.Core;
using Avalonia.Data.Core.Plugins;
using System;
using System.Linq;
using Avalonia.Markup.Xaml;
using IPPPrint.ViewModels;

namespace IPPPrint
{
    public partial class App : Application
    {
        /// <summary>
        /// A XAML load failure is logged instead of thrown, so startup goes on with whatever was
        /// loaded.
        /// </summary>
        public override void Initialize()
        {
            try
            {
                AvaloniaXamlLoader.Load(this);
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        public override void OnFrameworkInitializationCompleted()
        {
            // Only the classic desktop lifetime gets a main window. Other lifetimes reach the base
            // call with none set.
            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                // Line below is needed to remove Avalonia data validation.
                // Without this line you will get duplicate validations from both Avalonia and CT
                BindingPlugins.DataValidators.RemoveAt(0);
                desktop.MainWindow = new MainWindow
                {
                    DataContext = new MainViewViewModel(),
                };
            }
            base.OnFrameworkInitializationCompleted();
        }
    }
}
