using Avalonia;
using System;

namespace IPPPrint
{
    internal sealed class Program
    {
        // Initialization code. Don't use any Avalonia, third-party APIs or any
        // SynchronizationContext-reliant code before AppMain is called: things aren't initialized
        // yet and stuff might break.
        [STAThread]
        public static void Main(string[] args) => BuildAvaloniaApp()
            .StartWithClassicDesktopLifetime(args);

        // Avalonia configuration, don't remove; also used by visual designer.
        public static AppBuilder BuildAvaloniaApp()
        {
            // UsePlatformDetect picks the windowing backend for the running operating system. It
            // is resolved when the app starts, not here.
            return AppBuilder.Configure<App>()
                .UsePlatformDetect();
        }
    }
}
