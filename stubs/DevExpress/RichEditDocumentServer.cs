// Stand-in for DevExpress.XtraRichEdit, which no registry serves: the server that holds a
// document and exports it to PDF through PDFsharp (PdfExporter).
using System;
using System.IO;
using DevExpress.XtraPrinting;
using DevExpress.XtraRichEdit.API.Native;

namespace DevExpress.XtraRichEdit
{
    public class RichEditDocumentServer : IDisposable
    {
        public Document Document { get; } = new Document();

        public void ExportToPdf(Stream stream, PdfExportOptions options)
        {
            PdfExporter.Export(Document, stream, options);
        }

        public void Dispose()
        {
        }
    }
}
