/*
 * Signs a PDF with the certificate and image from a DeltaSignature and returns the result in a new
 * memory stream. A scan of the form fields decides the path. If no field is signed yet, the
 * document is re-saved without incremental update, reloaded with it switched on, and certified to
 * allow only form filling. Otherwise the first empty field is signed incrementally without
 * certification flags.
 */
using GalroVan.Core.Classes;
using JalvaTro.Core.Classes;
using JalvaTro.Core.ViewModels;
using JalvaTro.Core.ViewModels.DailyLog.Signature;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Plugin.Permissions.Abstractions;
using Plugin.Settings.Abstractions;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Parsing;
using Syncfusion.Pdf.Security;
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace JalvaTro.Core.ViewModels.DailyLog.Signature
{
    public static class PdfSigner
    {
        // Returns the signed PDF stream
        public static Stream SignPdf(Stream stream, DeltaSignature deltaSignature)
        {
            // True only while no form field carries a signature; it chooses both the re-save path
            // and whether certification flags are set.
            var enbaledForIncrement = true;
            PdfCertificate pfxFile = deltaSignature.Certificate;
            PdfBitmap signatureImage = deltaSignature.SignatureImage;

            // Loading starts at the beginning of the stream, whatever position the caller left it
            // at.
            stream.Position = 0;

            var document = new PdfLoadedDocument(stream);
            // The signature goes on the last page.
            PdfLoadedPage loadedPage = document.Pages[document.Pages.Count - 1] as PdfLoadedPage;

            //Get the empty PdfLoadedSignatureField from existing fields collection.
            PdfLoadedSignatureField loadedsignatureFld = null;
            foreach (object field in document.Form.Fields)
            {
                PdfLoadedSignatureField loadedField = field as PdfLoadedSignatureField;
                if (loadedField == null)
                {
                    continue;
                }
                // Unsigned fields are candidates, and only the first one found is kept.
                if (loadedField.Signature == null)
                {
                    if (loadedsignatureFld == null)
                    {
                        loadedsignatureFld = loadedField;
                    }
                    continue;
                }
                enbaledForIncrement = false;
            }

            if (enbaledForIncrement)
            {
                //Update incremental update setting as false to re-save to stream.
                document.FileStructure.IncrementalUpdate = false;

                Stream tempStream = new MemoryStream();
                // Re-save to a temporal stream
                document.Save(tempStream);
                document.Close(true);

                // Reloading yields new page and field objects, so both are looked up again instead
                // of using those from the closed document.
                document = new PdfLoadedDocument(tempStream);
                document.FileStructure.IncrementalUpdate = true;

                loadedPage = document.Pages[document.Pages.Count - 1] as PdfLoadedPage;
                // After reloading, the first signature field is taken; on this path none is signed.
                loadedsignatureFld = document.Form.Fields.OfType<PdfLoadedSignatureField>().FirstOrDefault();
            }

            // Reached when the form has no signature field, or when every signature field is
            // already signed.
            if (loadedsignatureFld == null)
            {
                throw new Exception(JalvaTro.Core.Properties.Resources.ResourceManager.GetString("signatureManager_NotFoundEmptySignatureField"));
            }

            //Protect document
            PdfSignature protectAndRegenerate = new PdfSignature(document, loadedPage, pfxFile, "Signature", loadedsignatureFld);
            // Each metadata value is set only when it is non-empty.
            if (!string.IsNullOrEmpty(deltaSignature.SignatureLocationInfo))
            {
                protectAndRegenerate.LocationInfo = deltaSignature.SignatureLocationInfo;
            } 
            if (!string.IsNullOrEmpty(deltaSignature.SignatureReasonInfo))
            {
                protectAndRegenerate.Reason = deltaSignature.SignatureReasonInfo;
            } 
            if (!string.IsNullOrEmpty(deltaSignature.SignatureContactInfo))
            {
                protectAndRegenerate.ContactInfo = deltaSignature.SignatureContactInfo;
            }
            if (!string.IsNullOrEmpty(deltaSignature.SignatureNameInfo))
            {
                protectAndRegenerate.SignedName = deltaSignature.SignatureNameInfo;
            }
            if (enbaledForIncrement)
            {
                protectAndRegenerate.DocumentPermissions = PdfCertificationFlags.ForbidChanges | PdfCertificationFlags.AllowFormFill;
            }
            loadedsignatureFld.Signature = protectAndRegenerate;

            //Write signature to PDF signature appearance
            var ScaleValue = 0f;
            // The scale is the larger of the image-to-bounds ratios for height and width, so
            // dividing both sides by it fits the image in the field and keeps its aspect ratio.
            // For example, a 400 by 100 image in 200 by 100 bounds gives ratios 1 and 2, a scale
            // of 2, and a drawing of 200 by 50.
            if (signatureImage.Height / loadedsignatureFld.Signature.Bounds.Height > (signatureImage.Width) / loadedsignatureFld.Signature.Bounds.Width)
            {
                ScaleValue = (signatureImage.Height / loadedsignatureFld.Signature.Bounds.Height);
            }
            else
            {
                ScaleValue = signatureImage.Width / loadedsignatureFld.Signature.Bounds.Width;
            }
            loadedsignatureFld.Signature.Appearance.Normal.Graphics.DrawImage(signatureImage, 0, 0, (int) (signatureImage.Width / ScaleValue), (int) (signatureImage.Height / ScaleValue));

            //Save the document into a stream
            Stream resultSignedDoc = new MemoryStream();
            document.Save(resultSignedDoc);
            document.Close(true);

            return resultSignedDoc;
        }
    }
}
