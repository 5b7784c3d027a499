namespace JalvaTro.Droid
{
    /// <summary>
    /// Picks the drawable shown for an attachment that has no preview, from its MIME type (as
    /// given by MimeUtility.GetMimeMapping); for example "application/pdf" gives ic_file_pdf and
    /// "image/jpeg" gives ic_file_image. Unknown or empty types give ic_file_generic.
    /// </summary>
    public class DroidMimeTypeToDrawableIconConverter
    {
        public int Convert(string mimeType)
        {
            string mime = (mimeType ?? "").ToLowerInvariant();

            if (mime.StartsWith("image/"))
                return Resource.Drawable.ic_file_image;
            if (mime.StartsWith("video/"))
                return Resource.Drawable.ic_file_video;
            if (mime.StartsWith("audio/"))
                return Resource.Drawable.ic_file_audio;
            if (mime == "application/pdf")
                return Resource.Drawable.ic_file_pdf;
            if (mime.Contains("spreadsheet") || mime.Contains("excel") || mime == "text/csv")
                return Resource.Drawable.ic_file_spreadsheet;
            if (mime.StartsWith("text/") || mime.Contains("word") || mime.Contains("opendocument.text") || mime == "application/rtf")
                return Resource.Drawable.ic_file_text;

            return Resource.Drawable.ic_file_generic;
        }
    }
}
