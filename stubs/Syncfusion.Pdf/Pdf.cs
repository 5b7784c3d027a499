// Stand-in for Syncfusion.Xamarin.Pdf (paid, not served): the calls the app makes to sign a PDF, handed on to the served
// PDFsharp 6.2.4. A document is loaded and saved by PDFsharp; its form's signature fields are read from the AcroForm; an
// empty field that gets a PdfSignature is replaced on Save by a PDFsharp signature field at the same place, signed
// (PKCS#7, SHA-256) with the certificate, its appearance holding what was drawn on Appearance.Normal.Graphics.
// Where PDFsharp can't: it always writes the whole file (IncrementalUpdate is kept but not honoured, so a signature that
// was already in the file no longer covers it); it writes no certification (DocumentPermissions, Certificated) and no
// signer name (SignedName): those are kept on the PdfSignature but not written.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using PdfSharp.Pdf;
using PdfSharp.Pdf.AcroForms;
using PdfSharp.Pdf.IO;
using Syncfusion.Pdf.Parsing;

namespace Syncfusion.Pdf
{
    public abstract class PdfPageBase
    {
        internal PdfPageBase(PdfPage page) { Page = page; }
        internal PdfPage Page { get; }
    }

    public class PdfLoadedPageCollection
    {
        readonly PdfLoadedDocument document;
        internal PdfLoadedPageCollection(PdfLoadedDocument document) { this.document = document; }
        public int Count => document.Document.PageCount;
        public PdfPageBase this[int index] => new PdfLoadedPage(document.Document.Pages[index]);
    }

    public class PdfFileStructure
    {
        public bool IncrementalUpdate { get; set; } = true;
    }
}

namespace Syncfusion.Pdf.Parsing
{
    using Syncfusion.Pdf.Security;

    public class PdfLoadedPage : PdfPageBase
    {
        internal PdfLoadedPage(PdfPage page) : base(page) { }
    }

    public class PdfLoadedDocument
    {
        public PdfLoadedDocument(Stream file)
        {
            var bytes = new MemoryStream();
            if (file.CanSeek)
                file.Position = 0;
            file.CopyTo(bytes);
            bytes.Position = 0;
            Document = PdfReader.Open(bytes, PdfDocumentOpenMode.Modify);
            Form = new PdfLoadedForm(this);
        }

        internal PdfDocument Document { get; }
        public PdfLoadedPageCollection Pages => new PdfLoadedPageCollection(this);
        public PdfLoadedForm Form { get; }
        public PdfFileStructure FileStructure { get; } = new PdfFileStructure();

        public void Save(Stream stream)
        {
            foreach (var field in Form.Fields.OfType<PdfLoadedSignatureField>().Where(f => f.Signature?.Certificate != null))
                field.Signature.Prepare(field);
            Document.Save(stream, false);
        }

        public void Close(bool completely) => Document.Dispose();
    }

    public class PdfLoadedForm
    {
        internal PdfLoadedForm(PdfLoadedDocument document) { Fields = new PdfLoadedFormFieldCollection(document); }
        public PdfLoadedFormFieldCollection Fields { get; }
    }

    public class PdfLoadedFormFieldCollection : IEnumerable<PdfLoadedField>
    {
        readonly List<PdfLoadedField> fields = new List<PdfLoadedField>();

        internal PdfLoadedFormFieldCollection(PdfLoadedDocument document)
        {
            void Add(PdfAcroField field)
            {
                if (field.HasKids && field.Fields.Count > 0 && !string.IsNullOrEmpty(field.Fields[0].Elements.GetString("/T")))
                    for (var i = 0; i < field.Fields.Count; i++)
                        Add(field.Fields[i]);
                else
                    fields.Add(field is PdfSignatureField ? new PdfLoadedSignatureField(document, field) : new PdfLoadedField(document, field));
            }
            var form = document.Document.AcroForm;
            for (var i = 0; form != null && i < form.Fields.Count; i++)
                Add(form.Fields[i]);
        }

        public int Count => fields.Count;
        public PdfLoadedField this[int index] => fields[index];
        public IEnumerator<PdfLoadedField> GetEnumerator() => fields.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class PdfLoadedField
    {
        internal PdfLoadedField(PdfLoadedDocument document, PdfAcroField field)
        {
            Document = document;
            Field = field;
        }

        internal PdfLoadedDocument Document { get; }
        internal PdfAcroField Field { get; }
        public string Name => Field.Name;

        // The widget: the field itself, or its first kid when the widget is split off.
        internal PdfDictionary Widget => Field.Elements.ContainsKey("/Rect") || !Field.HasKids ? Field : Field.Fields[0];

        internal int PageIndex
        {
            get
            {
                var pages = Document.Document.Pages;
                for (var i = 0; i < pages.Count; i++)
                {
                    var annotations = pages[i].Elements.GetArray("/Annots");
                    for (var j = 0; annotations != null && j < annotations.Elements.Count; j++)
                        if (annotations.Elements.GetDictionary(j) == Widget)
                            return i;
                }
                return -1;
            }
        }

        // In page units from the page's top-left corner, as the app reads them.
        public RectangleF Bounds
        {
            get
            {
                var rect = Widget.Elements.GetRectangle("/Rect");
                var index = PageIndex;
                var pageHeight = index < 0 ? rect.Y2 : Document.Document.Pages[index].Height.Point;
                return new RectangleF((float)rect.X1, (float)(pageHeight - rect.Y2), (float)rect.Width, (float)rect.Height);
            }
        }

        // Takes the field out of the form and off its page, as its replacement is written in its place.
        internal void Remove()
        {
            void RemoveFrom(PdfArray array, PdfDictionary item)
            {
                for (var i = array == null ? -1 : array.Elements.Count - 1; i >= 0; i--)
                    if (array.Elements.GetDictionary(i) == item)
                        array.Elements.RemoveAt(i);
            }
            var index = PageIndex;
            if (index >= 0)
                RemoveFrom(Document.Document.Pages[index].Elements.GetArray("/Annots"), Widget);
            var parent = Field.Elements.GetDictionary("/Parent");
            RemoveFrom(parent != null ? parent.Elements.GetArray("/Kids") : Document.Document.AcroForm.Elements.GetArray("/Fields"), Field);
        }
    }

    public class PdfLoadedSignatureField : PdfLoadedField
    {
        PdfSignature signature;

        internal PdfLoadedSignatureField(PdfLoadedDocument document, PdfAcroField field) : base(document, field) { }

        // Null while the field is empty; a signature already in the file reads as one without a certificate.
        public PdfSignature Signature
        {
            get => signature ?? (Field.Elements.GetDictionary("/V") != null ? signature = new PdfSignature(this) : null);
            set => signature = value;
        }
    }
}
