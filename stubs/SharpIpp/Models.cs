// Stand-in for the SharpIpp package, which is not served here: the requests and the answer that
// MainView uses, with only the members that it sets or reads.
using System;
using System.IO;
using SharpIpp.Protocol.Models;
using Range = SharpIpp.Protocol.Models.Range;

namespace SharpIpp.Models
{
    /// <summary>
    /// A Get-Printer-Attributes request.
    /// </summary>
    public class GetPrinterAttributesRequest
    {
        public IppVersion Version { get; set; } = IppVersion.V1_1;
        public Uri PrinterUri { get; set; }
        public string RequestingUserName { get; set; }
    }

    /// <summary>
    /// The printer's answer to Get-Printer-Attributes. An attribute the printer did not report is
    /// null.
    /// </summary>
    public class GetPrinterAttributesResponse
    {
        public IppStatusCode StatusCode { get; set; }
        public string[] DocumentFormatSupported { get; set; }
        public bool? ColorSupported { get; set; }
        public bool? PageRangesSupported { get; set; }
        public Sides[] SidesSupported { get; set; }
        public Sides? SidesDefault { get; set; }
        public int? CopiesDefault { get; set; }
        public Range? CopiesSupported { get; set; }
        public string[] MediaSupported { get; set; }
        public string MediaDefault { get; set; }
        public PrintScaling[] PrintScalingSupported { get; set; }
        public PrintScaling? PrintScalingDefault { get; set; }
        public Orientation[] OrientationRequestedSupported { get; set; }
        public Orientation? OrientationRequestedDefault { get; set; }
        public Finishings[] FinishingsSupported { get; set; }
        public Finishings? FinishingsDefault { get; set; }
        public Resolution[] PrinterResolutionSupported { get; set; }
        public Resolution? PrinterResolutionDefault { get; set; }
        public PrintQuality[] PrintQualitySupported { get; set; }
        public PrintQuality? PrintQualityDefault { get; set; }
        public string PrinterInfo { get; set; }
    }

    /// <summary>
    /// A Print-Job request: the document and the attributes it is printed with.
    /// </summary>
    public class PrintJobRequest
    {
        public Uri PrinterUri { get; set; }
        public Stream Document { get; set; }
        public DocumentAttributes DocumentAttributes { get; set; }
        public NewJobAttributes NewJobAttributes { get; set; }
    }

    /// <summary>
    /// The document's operation attributes. Those left null are not sent.
    /// </summary>
    public class DocumentAttributes
    {
        public string DocumentName { get; set; }
        public string DocumentFormat { get; set; }
        public Compression? Compression { get; set; }
        public string DocumentNaturalLanguage { get; set; }
    }

    /// <summary>
    /// The job's attributes. Those left null are not sent.
    /// </summary>
    public class NewJobAttributes
    {
        public string JobName { get; set; }
        public bool? IppAttributeFidelity { get; set; }
        public int? Copies { get; set; }
        public MultipleDocumentHandling? MultipleDocumentHandling { get; set; }
        public Finishings? Finishings { get; set; }
        public Sides? Sides { get; set; }
        public int? NumberUp { get; set; }
        public Orientation? OrientationRequested { get; set; }
        public Resolution? PrinterResolution { get; set; }
        public PrintQuality? PrintQuality { get; set; }
        public string Media { get; set; }
        public PrintScaling? PrintScaling { get; set; }
        public Range[] PageRanges { get; set; }
    }
}
