// Stand-in for MimeMapping (not served): working replacement; the file name's MIME type comes from the served MimeTypesMap
// package (application/octet-stream when the extension is unknown).
using HeyRed.Mime;

namespace MimeMapping
{
    public static class MimeUtility
    {
        public static string GetMimeMapping(string file) => MimeTypesMap.GetMimeType(file);
    }
}
