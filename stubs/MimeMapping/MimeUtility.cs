// Stand-in for the MimeMapping package, which is not served here: the one call that MainView
// makes, handed on to the served MimeTypes package.
using System.Linq;

namespace MimeMapping
{
    /// <summary>
    /// Looks up file extensions by MIME type.
    /// </summary>
    public static class MimeUtility
    {
        /// <summary>
        /// The extensions (without dot) known for the MIME type, or null where none is known.
        /// </summary>
        public static string[] GetExtensions(string mimeType)
        {
            var extensions = IPPPrint.MimeTypes.GetMimeTypeExtensions(mimeType).ToArray();
            return extensions.Length > 0 ? extensions : null;
        }
    }
}
