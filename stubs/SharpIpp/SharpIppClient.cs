// Stand-in for the SharpIpp package, which is not served here: the IPP client that MainView
// calls, written from its calls. It speaks IPP/1.1 over HTTP for real (RFC 8010 encoding,
// RFC 8011 attributes), sending to an ipp:// printer URI as http:// on the same port.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SharpIpp.Models;
using SharpIpp.Protocol.Models;
using Range = SharpIpp.Protocol.Models.Range;

namespace SharpIpp
{
    /// <summary>
    /// Sends IPP requests to a printer and reads its answers. An answer with an error status
    /// (0x0400 and up) throws. Every await leaves the caller's context, so a caller may block on
    /// the UI thread.
    /// </summary>
    public class SharpIppClient
    {
        private const byte OperationGroup = 0x01, JobGroup = 0x02, EndOfAttributes = 0x03;
        private const byte Integer = 0x21, Boolean = 0x22, Enumeration = 0x23, ResolutionTag = 0x32, RangeTag = 0x33,
            BeginCollection = 0x34, EndCollection = 0x37, Name = 0x42, Keyword = 0x44, UriTag = 0x45,
            Charset = 0x47, NaturalLanguage = 0x48, MimeMediaType = 0x49;

        private static readonly HttpClient Http = new HttpClient();

        /// <summary>
        /// Asks the printer for all of its attributes and reads those that the answer holds.
        /// </summary>
        public async Task<GetPrinterAttributesResponse> GetPrinterAttributesAsync(GetPrinterAttributesRequest request, CancellationToken cancellationToken = default)
        {
            var body = Begin(request.Version, 0x000B, request.PrinterUri);
            WriteText(body, Name, "requesting-user-name", request.RequestingUserName);
            body.WriteByte(EndOfAttributes);
            var (status, attributes) = await SendAsync(request.PrinterUri, body, cancellationToken).ConfigureAwait(false);

            T[] Read<T>(string name, Func<byte[], T> read) =>
                attributes.TryGetValue(name, out var values) ? values.Select(read).ToArray() : null;
            T[] Keywords<T>(string name) where T : struct, Enum =>
                Read(name, v => ParseKeyword<T>(v))?.Where(k => k.HasValue).Select(k => k.Value).ToArray();
            T[] Enums<T>(string name) where T : struct, Enum =>
                Read(name, v => (T)Enum.ToObject(typeof(T), ReadInt(v, 0)));

            return new GetPrinterAttributesResponse
            {
                StatusCode = status,
                DocumentFormatSupported = Read("document-format-supported", Encoding.UTF8.GetString),
                ColorSupported = First(Read("color-supported", v => v[0] != 0)),
                PageRangesSupported = First(Read("page-ranges-supported", v => v[0] != 0)),
                SidesSupported = Keywords<Sides>("sides-supported"),
                SidesDefault = First(Keywords<Sides>("sides-default")),
                CopiesDefault = First(Read("copies-default", v => ReadInt(v, 0))),
                CopiesSupported = First(Read("copies-supported", v => new Range(ReadInt(v, 0), ReadInt(v, 4)))),
                MediaSupported = Read("media-supported", Encoding.UTF8.GetString),
                MediaDefault = Read("media-default", Encoding.UTF8.GetString)?.FirstOrDefault(),
                PrintScalingSupported = Keywords<PrintScaling>("print-scaling-supported"),
                PrintScalingDefault = First(Keywords<PrintScaling>("print-scaling-default")),
                OrientationRequestedSupported = Enums<Orientation>("orientation-requested-supported"),
                OrientationRequestedDefault = First(Enums<Orientation>("orientation-requested-default")),
                FinishingsSupported = Enums<Finishings>("finishings-supported"),
                FinishingsDefault = First(Enums<Finishings>("finishings-default")),
                PrinterResolutionSupported = Read("printer-resolution-supported", ReadResolution),
                PrinterResolutionDefault = First(Read("printer-resolution-default", ReadResolution)),
                PrintQualitySupported = Enums<PrintQuality>("print-quality-supported"),
                PrintQualityDefault = First(Enums<PrintQuality>("print-quality-default")),
                PrinterInfo = Read("printer-info", Encoding.UTF8.GetString)?.FirstOrDefault(),
            };
        }

        /// <summary>
        /// Sends the document as a Print-Job with the attributes that the request sets.
        /// </summary>
        public async Task PrintJobAsync(PrintJobRequest request, CancellationToken cancellationToken = default)
        {
            var body = Begin(IppVersion.V1_1, 0x0002, request.PrinterUri);
            var job = request.NewJobAttributes;
            var document = request.DocumentAttributes;
            WriteText(body, Name, "job-name", job.JobName);
            if (job.IppAttributeFidelity.HasValue)
            {
                Write(body, Boolean, "ipp-attribute-fidelity", new[] { (byte)(job.IppAttributeFidelity.Value ? 1 : 0) });
            }
            WriteText(body, Name, "document-name", document.DocumentName);
            WriteText(body, Keyword, "compression", KeywordOf(document.Compression));
            WriteText(body, MimeMediaType, "document-format", document.DocumentFormat);
            WriteText(body, NaturalLanguage, "document-natural-language", document.DocumentNaturalLanguage);

            body.WriteByte(JobGroup);
            WriteInt(body, Integer, "copies", job.Copies);
            WriteText(body, Keyword, "multiple-document-handling", KeywordOf(job.MultipleDocumentHandling));
            WriteInt(body, Enumeration, "finishings", (int?)job.Finishings);
            WriteText(body, Keyword, "sides", KeywordOf(job.Sides));
            WriteInt(body, Integer, "number-up", job.NumberUp);
            WriteInt(body, Enumeration, "orientation-requested", (int?)job.OrientationRequested);
            if (job.PrinterResolution is Resolution resolution)
            {
                Write(body, ResolutionTag, "printer-resolution",
                    Pack(resolution.Width, resolution.Height).Append((byte)resolution.Units).ToArray());
            }
            WriteInt(body, Enumeration, "print-quality", (int?)job.PrintQuality);
            WriteText(body, Keyword, "media", job.Media);
            WriteText(body, Keyword, "print-scaling", KeywordOf(job.PrintScaling));
            var name = "page-ranges";
            foreach (var range in job.PageRanges ?? Array.Empty<Range>())
            {
                // Values after the first are sent with an empty name, as additional values.
                Write(body, RangeTag, name, Pack(range.Lower, range.Upper));
                name = "";
            }
            body.WriteByte(EndOfAttributes);
            await request.Document.CopyToAsync(body, cancellationToken).ConfigureAwait(false);
            await SendAsync(request.PrinterUri, body, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Starts a request: the header and the operation group's charset, language and printer-uri.
        /// </summary>
        private static MemoryStream Begin(IppVersion version, short operation, Uri printerUri)
        {
            var body = new MemoryStream();
            body.Write(new byte[] { (byte)((int)version >> 8), (byte)version, (byte)(operation >> 8), (byte)operation, 0, 0, 0, 1 });
            body.WriteByte(OperationGroup);
            WriteText(body, Charset, "attributes-charset", "utf-8");
            WriteText(body, NaturalLanguage, "attributes-natural-language", "en");
            WriteText(body, UriTag, "printer-uri", printerUri.ToString());
            return body;
        }

        /// <summary>
        /// POSTs the request and returns the answer's status and attributes by name. Where an
        /// attribute comes twice, the first counts; collections and out-of-band values are read past.
        /// </summary>
        private static async Task<(IppStatusCode, Dictionary<string, List<byte[]>>)> SendAsync(Uri printerUri, MemoryStream body, CancellationToken cancellationToken)
        {
            var content = new ByteArrayContent(body.ToArray());
            content.Headers.ContentType = new MediaTypeHeaderValue("application/ipp");
            var httpUri = new UriBuilder(printerUri) { Scheme = "http" }.Uri;
            using var response = await Http.PostAsync(httpUri, content, cancellationToken).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            var data = await response.Content.ReadAsByteArrayAsync(cancellationToken).ConfigureAwait(false);

            var attributes = new Dictionary<string, List<byte[]>>();
            var values = new List<byte[]>();
            int depth = 0, i = 8;
            while (i < data.Length && data[i] != EndOfAttributes)
            {
                byte tag = data[i++];
                if (tag < 0x10)
                {
                    continue;
                }
                int nameLength = BinaryPrimitives.ReadUInt16BigEndian(data.AsSpan(i));
                string name = Encoding.UTF8.GetString(data, i + 2, nameLength);
                i += 2 + nameLength;
                int valueLength = BinaryPrimitives.ReadUInt16BigEndian(data.AsSpan(i));
                byte[] value = data[(i + 2)..(i + 2 + valueLength)];
                i += 2 + valueLength;
                if (depth == 0 && name.Length > 0)
                {
                    values = attributes.TryAdd(name, new List<byte[]>()) ? attributes[name] : new List<byte[]>();
                }
                if (tag == BeginCollection)
                {
                    depth++;
                }
                else if (tag == EndCollection)
                {
                    depth--;
                }
                else if (depth == 0 && tag >= 0x20)
                {
                    values.Add(value);
                }
            }

            int status = BinaryPrimitives.ReadUInt16BigEndian(data.AsSpan(2));
            if (status >= 0x0400)
            {
                var message = attributes.TryGetValue("status-message", out var text) && text.Count > 0
                    ? Encoding.UTF8.GetString(text[0]) : "";
                throw new InvalidOperationException($"IPP status 0x{status:X4}: {message}");
            }
            return ((IppStatusCode)status, attributes);
        }

        /// <summary>
        /// Writes one attribute value: its tag, its name (empty for an additional value) and its bytes.
        /// </summary>
        private static void Write(Stream body, byte tag, string name, byte[] value)
        {
            var nameBytes = Encoding.UTF8.GetBytes(name);
            body.WriteByte(tag);
            body.Write(new byte[] { (byte)(nameBytes.Length >> 8), (byte)nameBytes.Length });
            body.Write(nameBytes);
            body.Write(new byte[] { (byte)(value.Length >> 8), (byte)value.Length });
            body.Write(value);
        }

        /// <summary>
        /// Writes a string value; nothing when it is null.
        /// </summary>
        private static void WriteText(Stream body, byte tag, string name, string value)
        {
            if (value != null)
            {
                Write(body, tag, name, Encoding.UTF8.GetBytes(value));
            }
        }

        /// <summary>
        /// Writes an integer or enum value; nothing when it is null.
        /// </summary>
        private static void WriteInt(Stream body, byte tag, string name, int? value)
        {
            if (value.HasValue)
            {
                Write(body, tag, name, Pack(value.Value));
            }
        }

        /// <summary>
        /// Packs integers as IPP sends them: four bytes each, most significant first.
        /// </summary>
        private static byte[] Pack(params int[] numbers)
        {
            var bytes = new byte[numbers.Length * 4];
            for (int n = 0; n < numbers.Length; n++)
            {
                BinaryPrimitives.WriteInt32BigEndian(bytes.AsSpan(n * 4), numbers[n]);
            }
            return bytes;
        }

        private static int ReadInt(byte[] value, int offset) => BinaryPrimitives.ReadInt32BigEndian(value.AsSpan(offset));

        private static Resolution ReadResolution(byte[] value) => new Resolution(ReadInt(value, 0), ReadInt(value, 4), (ResolutionUnit)value[8]);

        private static T? First<T>(T[] values) where T : struct => values?.Length > 0 ? values[0] : null;

        /// <summary>
        /// The IPP keyword of a keyword enum value: TwoSidedLongEdge gives two-sided-long-edge.
        /// </summary>
        private static string KeywordOf(Enum value) => value == null ? null
            : string.Concat(value.ToString().Select((c, n) => (n > 0 && char.IsUpper(c) ? "-" : "") + char.ToLowerInvariant(c)));

        /// <summary>
        /// The keyword enum value of an IPP keyword, or null for a keyword the enum doesn't name.
        /// </summary>
        private static T? ParseKeyword<T>(byte[] value) where T : struct, Enum =>
            Enum.TryParse(Encoding.UTF8.GetString(value).Replace("-", ""), true, out T result) ? result : null;
    }
}
