// Stand-in for DevExpress.XtraPrinting, which no registry serves: the PDF export options that
// PdfExporter carries out.
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace DevExpress.XtraPrinting
{
    public enum PdfJpegImageQuality { Highest }
    public enum PdfACompatibility { None, PdfA3b }

    public class PdfDocumentOptions
    {
        public string Producer { get; set; }
        public string Application { get; set; }
        public string Author { get; set; }
        public string Title { get; set; }
        public string Subject { get; set; }
        public string Keywords { get; set; }
    }

    public class PdfSignatureOptions
    {
        public string ContactInfo { get; set; }
        public string Reason { get; set; }
        public string Location { get; set; }
        public X509Certificate2 Certificate { get; set; }
    }

    public class PdfAttachment
    {
        public byte[] Data { get; set; }
        public DateTime CreationDate { get; set; }
        public string Description { get; set; }
        public string FileName { get; set; }
    }

    public class PdfExportOptions
    {
        public PdfDocumentOptions DocumentOptions { get; } = new PdfDocumentOptions();
        public PdfJpegImageQuality ImageQuality { get; set; }
        public bool ConvertImagesToJpeg { get; set; }
        public PdfACompatibility PdfACompatibility { get; set; }
        public PdfSignatureOptions SignatureOptions { get; } = new PdfSignatureOptions();
        public List<PdfAttachment> Attachments { get; } = new List<PdfAttachment>();

        /// <summary>
        /// Lists the conflicts among these options. PDF/A-3b allows attachments and signatures,
        /// and None allows everything, so no combination held here conflicts.
        /// </summary>
        public IList<string> Validate()
        {
            return new List<string>();
        }
    }
}
