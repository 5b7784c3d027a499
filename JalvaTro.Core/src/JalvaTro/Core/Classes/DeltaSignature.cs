/*
 * Groups the certificate, image and text fields of a Syncfusion PDF signature as plain public
 * fields with no logic.
 */
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Security;

namespace JalvaTro.Core.Classes
{
    public class DeltaSignature
    {

        public PdfCertificate Certificate;
        public PdfBitmap SignatureImage;
        public string SignatureContactInfo;
        public string SignatureLocationInfo;
        public string SignatureReasonInfo;
        public string SignatureNameInfo;
    }
}
