// Stand-in for Syncfusion.Xamarin.Pdf (paid, not served): certificate, signature and the signature appearance's graphics,
// handed on to PDFsharp 6.2.4's DigitalSignatureHandler and PdfSharpDefaultSigner (PKCS#7 detached, SHA-256);
// Reason, LocationInfo and ContactInfo are written, SignedName, DocumentPermissions and Certificated are kept only.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using PdfSharp.Drawing;
using PdfSharp.Pdf.Annotations;
using PdfSharp.Pdf.Signatures;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Parsing;

namespace Syncfusion.Pdf.Security
{
    [Flags]
    public enum PdfCertificationFlags
    {
        ForbidChanges = 1,
        AllowFormFill = 2,
        AllowComments = 4
    }

    public class PdfCertificate
    {
        public PdfCertificate(Stream pfxStream, string password)
        {
            var bytes = new MemoryStream();
            pfxStream.CopyTo(bytes);
            Certificate = new X509Certificate2(bytes.ToArray(), password, X509KeyStorageFlags.Exportable);
        }

        internal X509Certificate2 Certificate { get; }
        public string SubjectName => Certificate.GetNameInfo(X509NameType.SimpleName, false);
        public DateTime ValidTo => Certificate.NotAfter;
        public int Version => Certificate.Version;
    }

    public class PdfSignature
    {
        readonly PdfLoadedSignatureField signatureField;

        public PdfSignature(PdfLoadedDocument document, PdfPageBase page, PdfCertificate certificate, string signatureName, PdfLoadedSignatureField field)
        {
            Page = page;
            Certificate = certificate;
            SignatureName = signatureName;
            signatureField = field;
        }

        // A signature already in the file.
        internal PdfSignature(PdfLoadedSignatureField field) { signatureField = field; }

        internal PdfPageBase Page { get; }
        internal PdfCertificate Certificate { get; }
        internal string SignatureName { get; }
        public RectangleF Bounds => signatureField.Bounds;
        public string LocationInfo { get; set; }
        public string Reason { get; set; }
        public string ContactInfo { get; set; }
        public string SignedName { get; set; }
        public PdfCertificationFlags DocumentPermissions { get; set; }
        public bool Certificated { get; set; }
        public PdfAppearance Appearance { get; } = new PdfAppearance();

        // Called by Save: the empty field gives way to PDFsharp's signature field at the same place on the same page.
        internal void Prepare(PdfLoadedSignatureField signed)
        {
            var pages = signed.Document.Document.Pages;
            var index = signed.PageIndex >= 0 ? signed.PageIndex : Enumerable.Range(0, pages.Count).FirstOrDefault(i => pages[i] == Page?.Page);
            var rect = signed.Widget.Elements.GetRectangle("/Rect");
            signed.Remove();
            // The options are set through reflection: PDFsharp's .NET builds make these setters init-only, so a setter
            // call compiled against its netstandard2.0 build is not found when the app runs on .NET.
            var options = new DigitalSignatureOptions();
            void Set(string name, object value) => typeof(DigitalSignatureOptions).GetProperty(name).SetValue(options, value);
            Set(nameof(options.ContactInfo), ContactInfo);
            Set(nameof(options.Location), LocationInfo);
            Set(nameof(options.Reason), Reason);
            Set(nameof(options.PageIndex), index);
            Set(nameof(options.Rectangle), new XRect(rect.X1, rect.Y1, rect.Width, rect.Height));
            Set(nameof(options.AppearanceHandler), Appearance.Normal.Graphics);
            DigitalSignatureHandler.ForDocument(signed.Document.Document, new PdfSharpDefaultSigner(Certificate.Certificate, PdfMessageDigestType.SHA256, null), options);
        }
    }
}

namespace Syncfusion.Pdf.Graphics
{
    public class PdfBitmap
    {
        public PdfBitmap(Stream stream)
        {
            var bytes = new MemoryStream();
            if (stream.CanSeek)
                stream.Position = 0;
            stream.CopyTo(bytes);
            Data = bytes.ToArray();
            var image = XImage.FromStream(new MemoryStream(Data));
            Width = image.PixelWidth;
            Height = image.PixelHeight;
        }

        internal byte[] Data { get; }
        public int Width { get; }
        public int Height { get; }
    }

    public class PdfAppearance
    {
        public PdfTemplate Normal { get; } = new PdfTemplate();
    }

    public class PdfTemplate
    {
        public PdfGraphics Graphics { get; } = new PdfGraphics();
    }

    // Keeps what the app draws and draws it again on the signature field's appearance when the document is saved,
    // from the field's top-left corner.
    public class PdfGraphics : IAnnotationAppearanceHandler
    {
        readonly List<Action<XGraphics>> drawings = new List<Action<XGraphics>>();

        public void DrawImage(PdfBitmap image, float x, float y, float width, float height) =>
            drawings.Add(gfx => gfx.DrawImage(XImage.FromStream(new MemoryStream(image.Data)), x, y, width, height));

        void IAnnotationAppearanceHandler.DrawAppearance(XGraphics gfx, XRect rect)
        {
            foreach (var draw in drawings)
                draw(gfx);
        }
    }
}
