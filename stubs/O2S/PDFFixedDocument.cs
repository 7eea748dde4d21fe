// Stand-in for O2S PDF4NET (PDF writing and reading): documents, pages, display mode and file
// attachments, handing the PDF work on to PDFsharp.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using O2S.Components.PDF4NET.Graphics;

namespace O2S.Components.PDF4NET
{
    /// <summary>
    /// PDFFixedDocument wraps a PdfDocument. Opening reads every byte in Modify mode and copies the
    /// embedded files into FileAttachments. Save first writes DisplayMode and FileAttachments back
    /// into the catalog, replacing any /EmbeddedFiles tree, then lets PDFsharp write the whole
    /// file.
    /// </summary>
    public enum PDFDisplayMode
    {
        UseNone = 0,
        ShowAttachments = 1
    }

    public class PDFFixedDocument
    {
        internal PdfDocument Document { get; }

        public PDFFixedDocument()
        {
            Document = new PdfDocument();
            Pages = new PDFPageCollection(Document);
        }

        /// <summary>Reads the whole stream from its start; the stream stays open.</summary>
        public PDFFixedDocument(Stream stream) : this(ReadAll(stream), PdfDocumentOpenMode.Modify)
        {
        }

        public PDFFixedDocument(string fileName) : this(File.ReadAllBytes(fileName), PdfDocumentOpenMode.Modify)
        {
        }

        internal PDFFixedDocument(byte[] data, PdfDocumentOpenMode mode)
        {
            Document = PdfReader.Open(new MemoryStream(data), mode);
            Pages = new PDFPageCollection(Document);
            FileAttachments.AddRange(PDFDocumentFileAttachment.Read(Document));
        }

        public PDFPageCollection Pages { get; }

        public PDFDisplayMode DisplayMode { get; set; }

        public List<PDFDocumentFileAttachment> FileAttachments { get; } = new List<PDFDocumentFileAttachment>();

        public void Save(string fileName)
        {
            using (var file = new FileStream(fileName, FileMode.Create))
            {
                Save(file);
            }
        }

        /// <summary>The whole document is written again, which readers see as the same as an update.</summary>
        public void Save(string fileName, bool incrementalUpdate)
        {
            Save(fileName);
        }

        public void Save(Stream stream)
        {
            if (DisplayMode == PDFDisplayMode.ShowAttachments)
            {
                Document.PageMode = PdfPageMode.UseAttachments;
            }
            PDFDocumentFileAttachment.Write(Document, FileAttachments);
            Document.Save(stream, false);
        }

        internal static byte[] ReadAll(Stream stream)
        {
            if (stream.CanSeek)
            {
                stream.Position = 0;
            }
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }
    }

    public class PDFPageCollection : IEnumerable<PDFPage>
    {
        private readonly PdfDocument document;

        internal PDFPageCollection(PdfDocument document)
        {
            this.document = document;
        }

        public int Count => document.Pages.Count;

        public PDFPage this[int index] => new PDFPage(document.Pages[index]);

        public PDFPage Add()
        {
            return new PDFPage(document.AddPage());
        }

        /// <summary>A page of another document is copied in; the PDFPage given then stands for the copy.</summary>
        public void Add(PDFPage page)
        {
            page.Page = document.AddPage(page.Page);
        }

        public IEnumerator<PDFPage> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
            {
                yield return this[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A page; sizes are in points (1/72 inch).</summary>
    public class PDFPage
    {
        internal PdfPage Page { get; set; }

        internal PDFPage(PdfPage page)
        {
            Page = page;
        }

        public double Width
        {
            get { return Page.Width.Point; }
            set { Page.Width = XUnit.FromPoint(value); }
        }

        public double Height
        {
            get { return Page.Height.Point; }
            set { Page.Height = XUnit.FromPoint(value); }
        }

        public PDFGraphics Canvas => new PDFGraphics(this);
    }

    /// <summary>A file embedded in the document (the EmbeddedFiles name tree).</summary>
    public class PDFDocumentFileAttachment
    {
        public byte[] Payload { get; set; }
        public string FileName { get; set; }
        public string Description { get; set; }
        public string MimeType { get; set; }

        internal static IEnumerable<PDFDocumentFileAttachment> Read(PdfDocument document)
        {
            PdfArray names = document.Internals.Catalog.Elements.GetDictionary("/Names")?.Elements.GetDictionary("/EmbeddedFiles")?.Elements.GetArray("/Names");
            // Only a flat /Names array at the root of the name tree is read. Attachments kept
            // under /Kids nodes, which the PDF format allows and the library reads, are not found.
            for (int i = 1; names != null && i < names.Elements.Count; i += 2)
            {
                PdfDictionary spec = names.Elements.GetDictionary(i);
                PdfDictionary file = spec.Elements.GetDictionary("/EF").Elements.GetDictionary("/F");
                yield return new PDFDocumentFileAttachment
                {
                    Payload = file.Stream.UnfilteredValue,
                    FileName = spec.Elements.GetString("/F"),
                    Description = spec.Elements.GetString("/Desc"),
                    MimeType = file.Elements.GetDictionary("/Params")?.Elements.GetString("/Mime")
                };
            }
        }

        internal static void Write(PdfDocument document, List<PDFDocumentFileAttachment> attachments)
        {
            PdfDictionary catalogNames = document.Internals.Catalog.Elements.GetDictionary("/Names");
            catalogNames?.Elements.Remove("/EmbeddedFiles");
            if (attachments.Count == 0)
            {
                return;
            }
            if (catalogNames == null)
            {
                catalogNames = new PdfDictionary(document);
                document.Internals.Catalog.Elements["/Names"] = catalogNames;
            }
            var names = new PdfArray(document);
            foreach (PDFDocumentFileAttachment attachment in attachments)
            {
                var parameters = new PdfDictionary(document);
                parameters.Elements["/Size"] = new PdfInteger(attachment.Payload.Length);
                parameters.Elements["/Mime"] = new PdfString(attachment.MimeType ?? "");
                var file = new PdfDictionary(document);
                file.Elements["/Type"] = new PdfName("/EmbeddedFile");
                file.Elements["/Params"] = parameters;
                file.CreateStream(attachment.Payload);
                document.Internals.AddObject(file);
                var ef = new PdfDictionary(document);
                ef.Elements["/F"] = file.Reference;
                var spec = new PdfDictionary(document);
                spec.Elements["/Type"] = new PdfName("/Filespec");
                spec.Elements["/F"] = new PdfString(attachment.FileName ?? "");
                spec.Elements["/Desc"] = new PdfString(attachment.Description ?? "");
                spec.Elements["/EF"] = ef;
                document.Internals.AddObject(spec);
                names.Elements.Add(new PdfString(attachment.FileName ?? ""));
                names.Elements.Add(spec.Reference);
            }
            var embeddedFiles = new PdfDictionary(document);
            embeddedFiles.Elements["/Names"] = names;
            catalogNames.Elements["/EmbeddedFiles"] = embeddedFiles;
        }
    }
}
