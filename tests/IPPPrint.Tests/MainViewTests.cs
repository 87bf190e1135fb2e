/*
 * Drives the program's main window headless and checks it against the printer at 127.0.0.1. The
 * assembly attribute has Avalonia build its test app from this class's BuildAvaloniaApp. Each test
 * acts through the view the way a user would: it sets text boxes and combo selections, raises
 * Click on buttons found by caption, and pumps the UI dispatcher while it waits for asynchronous
 * work. It then checks the combo lists, labels and log lines, the job files the printer spools and
 * the file picker's filters.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Dialogs;
using Avalonia.Dialogs.Internal;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.Themes.Fluent;
using Avalonia.VisualTree;
using IPPPrint;
using IPPPrint.Tests;
using IPPPrint.ViewModels;
using IPPPrint.Views;
using SharpIpp.Protocol.Models;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(MainViewTests))]

namespace IPPPrint.Tests
{
    /// <summary>
    /// Runs the program's window headless against the stand-in printer that stubs/start-printer.sh
    /// starts at 127.0.0.1, keeping its jobs in SpoolDirectory.
    /// </summary>
    public class MainViewTests
    {
        /// <summary>
        /// Jobs from earlier tests stay here, so the print tests find their job by its unique
        /// content or compare counts before and after. They never expect the directory to be empty.
        /// </summary>
        private const string SpoolDirectory = "/tmp/ippprint-spool";

        /// <summary>
        /// The program's own app builder, headless, with Avalonia's managed file picker.
        /// </summary>
        public static AppBuilder BuildAvaloniaApp() => Program.BuildAvaloniaApp()
            .UseHeadless(new AvaloniaHeadlessPlatformOptions())
            .UseManagedSystemDialogs();

        /// <summary>
        /// xUnit creates a new instance of the class for each test, so every test gets its own
        /// window and view model.
        /// </summary>
        private readonly MainWindow window = new MainWindow { DataContext = new MainViewViewModel() };

        /// <summary>
        /// The cast throws if the window's content is not a MainView; the first test checks that
        /// type.
        /// </summary>
        private MainView View => (MainView)window.Content;

        private T Find<T>(string name) where T : Control => View.FindControl<T>(name);

        private void Click(string content)
        {
            // Single throws when no button, or more than one, shows this caption, so captions
            // passed in must be unique. Raising ClickEvent runs the click handlers without pointer
            // input.
            View.GetVisualDescendants().OfType<Button>().Single(b => (string)b.Content == content)
                .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void Connect(string address)
        {
            // The window is shown first so that its visual tree exists for Click to search.
            window.Show();
            Find<TextBox>("textBoxIP").Text = address;
            Click("Connect");
        }

        private void AssertList<T>(string name, T selected, params T[] items)
        {
            // Sequences are compared element by element, so the order in which the view fills the
            // list is checked too. SelectedItem is compared with Equals, so a Resolution built
            // separately still matches by value.
            Assert.Equal(items, Find<ComboBox>(name).ItemsSource.Cast<T>());
            Assert.Equal(selected, Find<ComboBox>(name).SelectedItem);
        }

        private string[] LogLines => Find<ListBox>("listBoxLog").Items.Cast<string>().ToArray();

        private static void WaitFor(Func<bool> done)
        {
            // Up to 200 passes of 50 ms each, about ten seconds. On timeout it returns quietly and
            // leaves the asserts that follow to fail.
            for (int i = 0; i < 200 && !done(); i++)
            {
                Dispatcher.UIThread.RunJobs();
                Thread.Sleep(50);
            }
        }

        [AvaloniaFact]
        public void StartShowsMainViewWithItsControlsAndTheme()
        {
            window.Show();

            Assert.IsType<MainView>(window.Content);
            Assert.Contains(Application.Current.Styles, s => s is FluentTheme);
            // Eight matches the eight lists that the connect test checks.
            Assert.Equal(8, View.GetVisualDescendants().OfType<ComboBox>().Count());
        }

        [AvaloniaFact]
        public void ConnectFillsTheListsWithThePrintersValuesAndDefaults()
        {
            Connect("127.0.0.1");

            // Each expected list is what the printer reports, and the selected item is its
            // default.
            AssertList("comboColor", "Black & White", "Black & White");
            AssertList("comboMedia", "iso_a4_210x297mm", "iso_a4_210x297mm", "na_letter_8.5x11in");
            AssertList("comboSides", Sides.OneSided, Sides.OneSided, Sides.TwoSidedLongEdge, Sides.TwoSidedShortEdge);
            AssertList("comboScaling", PrintScaling.Auto, PrintScaling.Auto, PrintScaling.Fit, PrintScaling.Fill, PrintScaling.None);
            AssertList("comboOrientation", Orientation.Portrait, Orientation.Portrait, Orientation.Landscape, Orientation.ReverseLandscape, Orientation.ReversePortrait);
            AssertList("comboFinishings", Finishings.None, Finishings.None, Finishings.Staple);
            var dpi600 = new Resolution(600, 600, ResolutionUnit.DotsPerInch);
            AssertList("comboResolution", dpi600, new Resolution(300, 300, ResolutionUnit.DotsPerInch), dpi600);
            AssertList("comboQuality", PrintQuality.Normal, PrintQuality.Draft, PrintQuality.Normal, PrintQuality.High);
            Assert.Equal("Test Printer", Find<Label>("labelInfo").Content);
            // The range is shown through Range.ToString as lower-upper.
            Assert.Equal("1-99", Find<Label>("labelCopyRange").Content);
            Assert.Equal("1", Find<TextBox>("editCopies").Text);
            Assert.True(Find<TextBox>("editPageRange").IsEnabled);
        }

        [AvaloniaFact]
        public void ConnectWithNoPrinterOrABadAddressLogsTheErrorAndFillsNothing()
        {
            Connect("127.0.0.2");
            Click("Connect");
            Find<TextBox>("textBoxIP").Text = "";
            Click("Connect");

            Assert.Contains("Connection refused", LogLines[0]);
            Assert.Contains("Connection refused", LogLines[1]);
            Assert.Contains("Invalid URI", LogLines[2]);
            // The first log line must also reach the log file that MainWindow opens beside the
            // program.
            Assert.Contains(LogLines[0], File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "IPPPrint.log")));
            Assert.Null(Find<ComboBox>("comboSides").ItemsSource);
        }

        [AvaloniaFact]
        public void PrintSendsTheFileWithTheChosenOptions()
        {
            // A fresh Guid in both the name and the text lets the spooled job be told apart from
            // earlier ones.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            var text = $"%PDF-1.4\n% {Guid.NewGuid()}\n%%EOF\n";
            File.WriteAllText(file, text);
            // Read-only, and held open as another program would hold it.
            File.SetAttributes(file, FileAttributes.ReadOnly);
            // FileShare.ReadWrite still allows other opens, but the read-only attribute makes any
            // open for writing fail, so the program must read it read-only.
            using var held = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            Connect("127.0.0.1");
            Find<TextBox>("textBoxFile").Text = file;
            Find<TextBox>("editCopies").Text = "2";
            Find<TextBox>("editPageRange").Text = "2-3";
            Find<ComboBox>("comboMedia").SelectedItem = "na_letter_8.5x11in";
            Find<ComboBox>("comboSides").SelectedItem = Sides.TwoSidedLongEdge;
            Find<ComboBox>("comboScaling").SelectedItem = PrintScaling.Fit;
            Find<ComboBox>("comboOrientation").SelectedItem = Orientation.Landscape;
            Find<ComboBox>("comboFinishings").SelectedItem = Finishings.Staple;
            Find<ComboBox>("comboResolution").SelectedItem = new Resolution(300, 300, ResolutionUnit.DotsPerInch);
            Find<ComboBox>("comboQuality").SelectedItem = PrintQuality.High;

            Click("Print");
            // The third log line is the print's outcome; the two before it come from the earlier
            // steps.
            WaitFor(() => LogLines.Length >= 3);

            Assert.Equal("Success!", LogLines[2]);
            var job = Directory.GetFiles(SpoolDirectory, "*.pdf").Single(f => File.ReadAllText(f) == text);
            // The printer's print command writes the job's attributes beside its document.
            var output = Path.ChangeExtension(job, ".prn");
            WaitFor(() => File.Exists(output) && new FileInfo(output).Length > 0);
            var attributes = File.ReadAllLines(output);
            // Subset passes when every required line appears in the file. The printer writes the
            // resolution as 300dpi, not in Resolution.ToString's form.
            Assert.Subset(attributes.ToHashSet(), new[] { "IPP_COPIES=2", "IPP_PAGE_RANGES=2-3", "IPP_MEDIA=na_letter_8.5x11in",
                "IPP_SIDES=two-sided-long-edge", "IPP_PRINT_SCALING=fit", "IPP_ORIENTATION_REQUESTED=landscape",
                "IPP_FINISHINGS=staple", "IPP_PRINTER_RESOLUTION=300dpi", "IPP_PRINT_QUALITY=high" }.ToHashSet());
        }

        [AvaloniaFact]
        public void PrintOfAMissingFileLogsItAndSendsNoJob()
        {
            // The job count before printing, compared after, shows that no job was sent.
            var jobs = Directory.GetFiles(SpoolDirectory, "*.pdf").Length;
            Connect("127.0.0.1");
            Find<TextBox>("textBoxFile").Text = "/nonexistent/file.pdf";

            Click("Print");
            WaitFor(() => LogLines.Length >= 3);

            Assert.Contains("Could not find", LogLines[2]);
            Assert.Equal(jobs, Directory.GetFiles(SpoolDirectory, "*.pdf").Length);
        }

        [AvaloniaFact]
        public void SelectOffersThePrintersFormatsAndPutsTheChosenFileInTheBox()
        {
            // The new folder holds only this file, so the picker's Items.Single finds it.
            var folder = Directory.CreateTempSubdirectory().FullName;
            var file = Path.Combine(folder, "photo.jpg");
            File.WriteAllBytes(file, new byte[] { 0xFF, 0xD8, 0xFF });
            Connect("127.0.0.1");

            // The caption names the printer's formats, so it reads this way only after connecting.
            Click("Select PDF,JPG");
            Dispatcher.UIThread.RunJobs();
            // The picker opens as a window owned by the main window; its view model sits on the
            // ManagedFileChooser inside.
            var picker = (ManagedFileChooserViewModel)window.OwnedWindows.Single()
                .GetVisualDescendants().OfType<ManagedFileChooser>().Single().DataContext;
            Assert.Equal(new[] { "application/pdf", "image/jpeg" }, picker.Filters.Select(f => f.Name));
            Assert.True(picker.Filters[0].Match("a.pdf"));
            // The filters' extensions come from MimeUtility.GetExtensions, so the JPEG filter
            // takes both jpg and jpeg.
            Assert.True(picker.Filters[1].Match("a.jpg") && picker.Filters[1].Match("a.jpeg"));
            Assert.False(picker.Filters[1].Match("a.pdf"));
            // The JPEG filter is chosen before navigating, so the jpg is the one listed item.
            picker.SelectedFilter = picker.Filters[1];
            picker.Navigate(folder);
            picker.SelectSingleFile(picker.Items.Single());
            picker.Ok();
            Dispatcher.UIThread.RunJobs();

            Assert.Equal(file, Find<TextBox>("textBoxFile").Text);
        }
    }
}
