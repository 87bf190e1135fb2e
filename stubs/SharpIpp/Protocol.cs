// Stand-in for the SharpIpp package, which is not served here: the IPP value types that MainView
// uses, carrying IPP's own values (RFC 8011). Enums are sent as their numbers; keyword enums are
// sent as their names in IPP's lower-case hyphenated form (TwoSidedLongEdge: two-sided-long-edge).

namespace SharpIpp.Protocol.Models
{
    /// <summary>
    /// The IPP version that a request is sent with, as its major and minor byte.
    /// </summary>
    public enum IppVersion
    {
        V1_1 = 0x0101,
    }

    /// <summary>
    /// The status code of an IPP answer. Codes from 0x0400 up are errors.
    /// </summary>
    public enum IppStatusCode
    {
        SuccessfulOk = 0x0000,
    }

    /// <summary>
    /// The keyword attribute sides.
    /// </summary>
    public enum Sides
    {
        OneSided,
        TwoSidedLongEdge,
        TwoSidedShortEdge,
    }

    /// <summary>
    /// The keyword attribute print-scaling.
    /// </summary>
    public enum PrintScaling
    {
        Auto,
        AutoFit,
        Fill,
        Fit,
        None,
    }

    /// <summary>
    /// The keyword attribute multiple-document-handling.
    /// </summary>
    public enum MultipleDocumentHandling
    {
        SeparateDocumentsCollatedCopies,
    }

    /// <summary>
    /// The keyword attribute compression.
    /// </summary>
    public enum Compression
    {
        None,
    }

    /// <summary>
    /// The enum attribute orientation-requested.
    /// </summary>
    public enum Orientation
    {
        Portrait = 3,
        Landscape = 4,
        ReverseLandscape = 5,
        ReversePortrait = 6,
    }

    /// <summary>
    /// The enum attribute print-quality.
    /// </summary>
    public enum PrintQuality
    {
        Draft = 3,
        Normal = 4,
        High = 5,
    }

    /// <summary>
    /// The enum attribute finishings. Values without a name here keep their number.
    /// </summary>
    public enum Finishings
    {
        None = 3,
        Staple = 4,
    }

    /// <summary>
    /// The units of a resolution value.
    /// </summary>
    public enum ResolutionUnit
    {
        DotsPerInch = 3,
        DotsPerCm = 4,
    }

    /// <summary>
    /// A rangeOfInteger value, shown as "lower-upper".
    /// </summary>
    public readonly record struct Range(int Lower, int Upper)
    {
        public override string ToString() => $"{Lower}-{Upper}";
    }

    /// <summary>
    /// A resolution value. Two are equal when all their parts are; shown as "600x600 dpi".
    /// </summary>
    public readonly record struct Resolution(int Width, int Height, ResolutionUnit Units)
    {
        public override string ToString() => $"{Width}x{Height} {(Units == ResolutionUnit.DotsPerInch ? "dpi" : "dpcm")}";
    }
}
