/*
 * Lets the user print a local file to a network printer over IPP, addressed as port 631, path
 * /ipp/print, on the host typed in textBoxIP. Connect fetches the printer's attributes and keeps
 * the response, and FillOption then loads each option combo with the supported values and selects
 * the printer's default. Select builds the file-picker filters from the document formats stored by
 * Connect. Print reads the combos' selected items back into a print job, so it depends on Connect
 * having filled them. Every handler catches its exceptions and reports them through Log instead of
 * letting them escape.
 */
using Avalonia.Interactivity;
using Avalonia.Controls;
using System.Collections.Generic;
using SharpIpp;
using SharpIpp.Models;
using SharpIpp.Protocol.Models;
using System.Dynamic;
using MimeMapping;
using Range = SharpIpp.Protocol.Models.Range;
using Avalonia.Platform.Storage;
using System;
using System.Threading;
using System.IO;
using System.Linq;
using Avalonia.VisualTree;
using System.Diagnostics.CodeAnalysis;

namespace IPPPrint.Views
{
    public partial class MainView : UserControl
    {
        /// <summary>
        /// Rebuilt from textBoxIP on every Connect and Print click, so editing the host takes
        /// effect without reconnecting.
        /// </summary>
        private string IppPrintUri;
        /// <summary>
        /// MIME types reported by the printer. Null before the first Connect and from the start of
        /// each Connect until one succeeds, which makes Select offer only the all-files filter.
        /// </summary>
        private string[] DocumentFormatSupported;
        /// <summary>
        /// Last successful attributes response. Connect does not reset it, so a failed or timed-out
        /// Connect leaves the previous printer's response here.
        /// </summary>
        private GetPrinterAttributesResponse PrinterAttributesResponse;

        public MainView()
        {
            // Loads the XAML and creates the named controls that the handlers read and write.
            InitializeComponent();
        }

        /// <summary>
        /// Async void event handler: a failure after the await cannot reach the caller, so the
        /// outer catch is the only place such errors are reported.
        /// </summary>
        private async void Button_Click_Print(object sender, RoutedEventArgs e)
        {
            try
            {
                var client = new SharpIppClient();
                IppPrintUri = "ipp://"+textBoxIP.Text+":631/ipp/print";
                // An empty or malformed host makes the Uri constructor throw, and the outer catch
                // logs the message.
                var printerUri = new Uri(IppPrintUri);

                // FileShare.ReadWrite lets the file be read while another process still has it
                // open for writing. The using block keeps the stream open until PrintJobAsync has
                // finished sending it.
                using (var documentStream = File.Open(textBoxFile.Text,FileMode.Open,FileAccess.Read,FileShare.ReadWrite))
                {
                    // Every file is declared as application/octet-stream, whatever its type.
                    // int.Parse throws on empty or non-numeric copies text, and the outer catch
                    // logs it.
                    var printJobRequest = new PrintJobRequest
                    {
                        PrinterUri = printerUri,
                        Document = documentStream,
                        DocumentAttributes = new DocumentAttributes
                        {
                            DocumentName = "Document Name",
                            DocumentFormat = "application/octet-stream",
                            Compression = Compression.None,
                            DocumentNaturalLanguage = "en"
                        },
                        NewJobAttributes = new NewJobAttributes
                        {
                            Copies = int.Parse(editCopies.Text),
                            MultipleDocumentHandling = MultipleDocumentHandling.SeparateDocumentsCollatedCopies,
                            JobName = "Print Job",
                            IppAttributeFidelity = false,
                            Finishings = (Finishings)comboFinishings.SelectedItem,
                            Sides = (SharpIpp.Protocol.Models.Sides)comboSides.SelectedItem,
                            NumberUp = 1,
                            OrientationRequested = (Orientation)comboOrientation.SelectedItem,
                            PrinterResolution = (Resolution)comboResolution.SelectedItem,
                            PrintQuality = (PrintQuality)comboQuality.SelectedItem,
                            Media = (string)comboMedia.SelectedItem,
                            PrintScaling = (PrintScaling)comboScaling.SelectedItem,
                        },
                    };
                    // "2-5" gives Range(2, 5) and "3" gives Range(3, 3). An empty box or "1-2-3"
                    // sends no range. Non-numeric parts are logged, and nothing is printed.
                    if (editPageRange.IsEnabled == true)
                    {
                        // The inner catch returns without printing; the using block still closes
                        // the file.
                        try
                        {
                            // Splitting "" gives one empty part, which the test below rejects.
                            // Splitting "-5" gives "" and "5", which passes the length test, and
                            // then Convert.ToInt32("") throws.
                            string[] rangeParts = editPageRange.Text.Split('-');

                            if (rangeParts.Length == 2 || (rangeParts.Length == 1 && rangeParts[0] != ""))
                            {
                                int start = Convert.ToInt32(rangeParts[0]);
                                // Takes the last part, so a single number such as "3" is used as
                                // both start and end.
                                int end = Convert.ToInt32(rangeParts[rangeParts.Length - 1]);

                                printJobRequest.NewJobAttributes.PageRanges = new Range[] { new Range(start, end) };
                            }
                        }
                        catch (Exception ex)
                        {
                            Log(ex.Message);
                            return;
                        }
                    }
                    
                    // Awaited inside the using block so the stream stays open while the job is
                    // sent.
                    await client.PrintJobAsync(printJobRequest);
                    // Reached only when PrintJobAsync returns without throwing.
                    Log("Success!");
                }
            }
            catch (Exception ex)
            {
                Log(ex.Message);
            }
        }

        /// <summary>
        /// Before a Connect, the picker shows a single *.* filter. After a Connect, it shows one
        /// filter for each MIME type the printer reported.
        /// </summary>
        private async  void Button_Click_Select(object sender, RoutedEventArgs e)
        {
            // Gets the window that hosts this control; its StorageProvider shows the dialog.
            var topLevel = TopLevel.GetTopLevel(this);
            List<FilePickerFileType> fileTypes = new List<FilePickerFileType> { };
            string all = "*.*";
            if (DocumentFormatSupported != null)
            {
                foreach (string mimeType in DocumentFormatSupported)
                {
                    // For example, application/pdf maps to pdf, which becomes the pattern *.pdf. A
                    // type with no known extension gets *.* instead.
                    string[] extensions = MimeMapping.MimeUtility.GetExtensions(mimeType);
                    if (extensions == null)
                    {
                        fileTypes.Add(new FilePickerFileType(mimeType)
                        {
                            Patterns = new List<string> { "*.*" }
                        });
                    }
                    else
                    {
                        fileTypes.Add(new FilePickerFileType(mimeType)
                        {
                            Patterns = new List<string> (extensions.Select(s => "*." + s))
                        });
                    }
                }
            }
            else
            {
                fileTypes.Add(new FilePickerFileType(all)
                {
                    Patterns = new List<string> { all }
                });
            }
                
            var options = new FilePickerOpenOptions()
            {
                Title = "Open Print File",
                AllowMultiple = false, // 设置为true以允许多选
                FileTypeFilter =  fileTypes.AsReadOnly()
            };

            // 打开文件选择对话框并等待用户选择
            var result = await topLevel.StorageProvider.OpenFilePickerAsync(options);
            // The list is empty when the dialog is cancelled. Because AllowMultiple is false, only
            // the first entry can be present.
            if (result.Count >= 1)
            {
                // 输出选择的文件
                textBoxFile.Text = result[0].Path.LocalPath;
            }
        }

        /// <summary>
        /// Runs synchronously: Wait blocks the UI thread for up to 10000 ms while the attributes
        /// request runs.
        /// </summary>
        private void Button_Click_Connect_Printer(object sender, RoutedEventArgs e)
        {
            // Cleared first so that, if this attempt fails, Select falls back to the all-files
            // filter.
            this.DocumentFormatSupported = null;
         
            var client = new SharpIppClient();
            IppPrintUri = "ipp://" + textBoxIP.Text + ":631/ipp/print";
            CancellationTokenSource cancelTokenSource = new CancellationTokenSource();
            CancellationToken token = cancelTokenSource.Token;
            
            try
            {
                var printerUri = new Uri(IppPrintUri);
                var result = client.GetPrinterAttributesAsync(
                    new GetPrinterAttributesRequest
                    {
                        Version = IppVersion.V1_1,
                        PrinterUri = printerUri,
                        RequestingUserName = "test-user"
                    }, token);
                // Wait returns false on timeout, and the handler then returns with the combos
                // unchanged. If the request faults, Wait throws an AggregateException, which the
                // catch below logs.
                if (!result.Wait(10000))
                {
                    Log("Failed to connect printer");
                    return;
                }
                else
                {
                    // Stored before FillOption checks the status code, so formats from a non-OK
                    // response are still used by Select. The bool that FillOption returns is
                    // ignored.
                    this.DocumentFormatSupported = result.Result.DocumentFormatSupported;
                    PrinterAttributesResponse = result.Result;
                    Log("4");
                    FillOption();

                    Log("Exit Button_Click_Connect_Printer");
                }
            }

            catch (Exception ex) {
                Log(ex.Message); 
            
            }


        }

        /// <summary>
        /// Returns false when there is no response, when the status is not SuccessfulOk, or when
        /// setting a control throws, which is also logged. A failure partway through leaves the
        /// controls that were already set as they are. Returns true once every control has been
        /// set.
        /// </summary>
        private bool FillOption()
        {
            try
            {
                if (PrinterAttributesResponse == null)
                {
                    return false;
                }
                else
                {
                    
                    
                    if (PrinterAttributesResponse.StatusCode != SharpIpp.Protocol.Models.IppStatusCode.SuccessfulOk)
                    {
                        return false;
                    }

                    // A null ColorSupported is treated as no color, so only Black & White is
                    // offered.
                    var colorSupported= PrinterAttributesResponse.ColorSupported != null
                        && PrinterAttributesResponse.ColorSupported == true;
                    string[] colormodesupported = colorSupported ? new String[] { "Black & White", "Color" } : new String[] { "Black & White" };
                    comboColor.ItemsSource = colormodesupported;
                    // The richest mode is preselected: Color when it is offered, otherwise Black &
                    // White.
                    if (colormodesupported.Length == 2)
                    {
                        comboColor.SelectedItem = "Color";
                    }
                    else
                    {
                        comboColor.SelectedItem =  "Black & White";
                    }
                    


                    // Each option combo follows the same pattern: the printer's supported values
                    // become the items and its default value becomes the selection. Print later
                    // casts that selection back to the IPP type.
                    comboSides.ItemsSource = PrinterAttributesResponse.SidesSupported;
              
                    comboSides.SelectedItem = PrinterAttributesResponse.SidesDefault;

                   
                    
                    editCopies.Text = PrinterAttributesResponse.CopiesDefault.ToString();
                  
                    
                  

                    comboMedia.ItemsSource = PrinterAttributesResponse.MediaSupported;
                    
                    comboMedia.SelectedItem = PrinterAttributesResponse.MediaDefault;

                    comboScaling.ItemsSource = PrinterAttributesResponse.PrintScalingSupported;
                  
                    comboScaling.SelectedItem = PrinterAttributesResponse.PrintScalingDefault;

                   
                    comboOrientation.ItemsSource = PrinterAttributesResponse.OrientationRequestedSupported;
                   
                    comboOrientation.SelectedItem = PrinterAttributesResponse.OrientationRequestedDefault;

                    comboFinishings.ItemsSource = PrinterAttributesResponse.FinishingsSupported;
                    
                    comboFinishings.SelectedItem = PrinterAttributesResponse.FinishingsDefault;

                    comboResolution.ItemsSource = PrinterAttributesResponse.PrinterResolutionSupported;
                   
                    comboResolution.SelectedItem = PrinterAttributesResponse.PrinterResolutionDefault;

                    comboQuality.ItemsSource = PrinterAttributesResponse.PrintQualitySupported;
                    
                    comboQuality.SelectedItem = PrinterAttributesResponse.PrintQualityDefault;

                    labelInfo.Content = PrinterAttributesResponse.PrinterInfo;
                    labelCopyRange.Content = PrinterAttributesResponse.CopiesSupported.ToString();

                    // The page range box is enabled only when the printer reports page ranges.
                    // Otherwise it is cleared and disabled, and Print sends no range.
                    if (PrinterAttributesResponse.PageRangesSupported == true)
                    {
                        editPageRange.IsEnabled = true;
                    }
                    else
                    {
                        editPageRange.IsEnabled = false;
                        editPageRange.Text = "";
                    }
                }
                // Also reached when the page range box has been disabled; that is a normal
                // outcome.
                return true;
            }
            catch (Exception ex)
            {
                Log(ex.Message);
                return false;
            }

        }
        
        /// <summary>
        /// Each message goes both to Logger.Debug and to the on-screen listBoxLog.
        /// </summary>
        private void Log(string message)
        {
            Logger.Debug(message, null);
            listBoxLog.Items.Add (message);
        }
    }
}
