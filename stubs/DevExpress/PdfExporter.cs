// Part of the DevExpress stand-in: RichEditDocumentServer.ExportToPdf hands the document model
// on to PDFsharp here. Sizes are taken as points, the unit that DalviLio sets.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using DevExpress.XtraPrinting;
using DevExpress.XtraRichEdit.API.Native;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Signatures;
using PdfSharp.WPFonts;

namespace DevExpress.XtraRichEdit
{
    internal static class PdfExporter
    {
        private const double CellPadding = 3;

        /// <summary>
        /// The fonts that the styles name (Verdana) are not on Linux, so PDFsharp gets one font
        /// that comes with it for every family.
        /// </summary>
        private class OneFontResolver : IFontResolver
        {
            public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
            {
                return new FontResolverInfo(isBold ? "SegoeWPBold" : "SegoeWP");
            }

            public byte[] GetFont(string faceName)
            {
                return faceName == "SegoeWPBold" ? FontDataHelper.SegoeWPBold : FontDataHelper.SegoeWP;
            }
        }

        /// <summary>One line of a paragraph: its images side by side, or its text.</summary>
        private class Line
        {
            public double Height;
            public List<DocumentImage> Images = new List<DocumentImage>();
            public string Text;
            public XFont Font;
            public ParagraphAlignment Alignment;
        }

        static PdfExporter()
        {
            GlobalFontSettings.FontResolver = new OneFontResolver();
        }

        internal static void Export(Document document, Stream stream, PdfExportOptions options)
        {
            // Only the first section is laid out. DevExpress exports every section of the
            // document.
            Section section = document.Sections[0];
            Margins margins = section.Margins;
            double width = section.Page.Width - margins.Left - margins.Right;
            PdfDocument pdf = new PdfDocument();
            pdf.Info.Elements.SetString("/Producer", options.DocumentOptions.Producer);
            pdf.Info.Creator = options.DocumentOptions.Application;
            pdf.Info.Author = options.DocumentOptions.Author;
            pdf.Info.Title = options.DocumentOptions.Title;
            pdf.Info.Subject = options.DocumentOptions.Subject;
            pdf.Info.Keywords = options.DocumentOptions.Keywords;

            // The body flows from page to page, between each page's header and footer.
            XGraphics g = null;
            double y = 0;
            double bottom = 0;
            void NewPage()
            {
                g?.Dispose();
                PdfPage page = pdf.AddPage();
                page.Width = XUnit.FromPoint(section.Page.Width);
                page.Height = XUnit.FromPoint(section.Page.Height);
                g = XGraphics.FromPdfPage(page);
                int index = pdf.PageCount - 1;
                y = Math.Max(margins.Top, margins.HeaderOffset + DrawPart(g, Part(section, section.Headers, index), document, options, margins.Left, width, 0, index, 0, false));
                bottom = Math.Min(section.Page.Height - margins.Bottom, section.Page.Height - margins.FooterOffset - DrawPart(g, Part(section, section.Footers, index), document, options, margins.Left, width, 0, index, 0, false));
            }
            NewPage();
            foreach (Paragraph paragraph in document.Body)
            {
                ParagraphStyle style = paragraph.Style ?? document.ParagraphStyles[0];
                y += style.SpacingBefore;
                foreach (Line line in Lines(g, paragraph, document, options, width, 0, 0))
                {
                    if (y + line.Height > bottom)
                        NewPage();
                    DrawLine(g, line, margins.Left, y, width);
                    y += line.Height;
                }
                y += style.SpacingAfter;
            }
            g.Dispose();

            // Headers and footers come last, when the page count is known.
            for (int index = 0; index < pdf.PageCount; index++)
            {
                using (XGraphics pageGraphics = XGraphics.FromPdfPage(pdf.Pages[index], XGraphicsPdfPageOptions.Append))
                {
                    SubDocument footer = Part(section, section.Footers, index);
                    double footerHeight = DrawPart(pageGraphics, footer, document, options, margins.Left, width, 0, index + 1, pdf.PageCount, false);
                    DrawPart(pageGraphics, Part(section, section.Headers, index), document, options, margins.Left, width, margins.HeaderOffset, index + 1, pdf.PageCount, true);
                    DrawPart(pageGraphics, footer, document, options, margins.Left, width, section.Page.Height - margins.FooterOffset - footerHeight, index + 1, pdf.PageCount, true);
                }
            }

            if (options.PdfACompatibility != PdfACompatibility.None)
                pdf.SetPdfA();
            foreach (PdfAttachment attachment in options.Attachments)
                pdf.AddEmbeddedFile(attachment.FileName, new MemoryStream(attachment.Data));
            PdfSignatureOptions signature = options.SignatureOptions;
            if (signature.Certificate != null)
            {
                DigitalSignatureOptions signatureOptions = new DigitalSignatureOptions() { ContactInfo = signature.ContactInfo, Reason = signature.Reason, Location = signature.Location, AppName = options.DocumentOptions.Application };
                DigitalSignatureHandler.ForDocument(pdf, new PdfSharpDefaultSigner(signature.Certificate, PdfMessageDigestType.SHA256, null), signatureOptions);
            }
            pdf.Save(stream, false);
        }

        /// <summary>The First header or footer on page 1 when DifferentFirstPage is set, else the Primary one.</summary>
        private static SubDocument Part(Section section, Dictionary<HeaderFooterType, SubDocument> parts, int index)
        {
            parts.TryGetValue(index == 0 && section.DifferentFirstPage ? HeaderFooterType.First : HeaderFooterType.Primary, out SubDocument part);
            return part;
        }

        /// <summary>Measures, and draws where draw is set, the tables of a header or footer. Returns their height.</summary>
        private static double DrawPart(XGraphics g, SubDocument part, Document document, PdfExportOptions options, double left, double width, double top, int page, int pages, bool draw)
        {
            double y = top;
            // Only the tables of a header or footer are measured and drawn, so text added straight
            // to its body does not appear. DevExpress prints all of a header's or footer's
            // content.
            foreach (Table table in part?.Tables ?? new TableCollection())
            {
                int rows = table.Cells.GetLength(0);
                int columns = table.Cells.GetLength(1);
                double cellWidth = width / columns;
                List<double> rowTops = new List<double>();
                for (int row = 0; row < rows; row++)
                {
                    rowTops.Add(y);
                    double rowHeight = 0;
                    for (int column = 0; column < columns; column++)
                    {
                        double cellY = y;
                        foreach (Paragraph paragraph in table.Cells[row, column].Paragraphs)
                            foreach (Line line in Lines(g, paragraph, document, options, cellWidth - 2 * CellPadding, page, pages))
                            {
                                if (draw)
                                    DrawLine(g, line, left + column * cellWidth + CellPadding, cellY, cellWidth - 2 * CellPadding);
                                cellY += line.Height;
                            }
                        rowHeight = Math.Max(rowHeight, cellY - y);
                    }
                    y += rowHeight;
                }
                if (draw)
                {
                    // The inside borders first, so that the outer ones are drawn over their ends.
                    TableBorders borders = table.Borders;
                    for (int column = 1; column < columns; column++)
                        DrawBorder(g, borders.InsideVerticalBorder, left + column * cellWidth, rowTops[0], left + column * cellWidth, y);
                    for (int row = 1; row < rows; row++)
                        DrawBorder(g, borders.InsideHorizontalBorder, left, rowTops[row], left + width, rowTops[row]);
                    DrawBorder(g, borders.Top, left, rowTops[0], left + width, rowTops[0]);
                    DrawBorder(g, borders.Bottom, left, y, left + width, y);
                    DrawBorder(g, borders.Left, left, rowTops[0], left, y);
                    DrawBorder(g, borders.Right, left + width, rowTops[0], left + width, y);
                }
            }
            return y - top;
        }

        private static void DrawBorder(XGraphics g, TableBorder border, double x1, double y1, double x2, double y2)
        {
            g.DrawLine(new XPen(XColor.FromArgb(border.LineColor.ToArgb()), 0.5), x1, y1, x2, y2);
        }

        /// <summary>A paragraph's images on one line, then its text wrapped to the width, with the PAGE and NUMPAGES fields filled.</summary>
        private static List<Line> Lines(XGraphics g, Paragraph paragraph, Document document, PdfExportOptions options, double width, int page, int pages)
        {
            ParagraphStyle style = paragraph.Style ?? document.ParagraphStyles[0];
            XFont font = new XFont((string)Inherited(document, style, s => s.FontName, c => c.FontName), (float)Inherited(document, style, s => s.FontSize, c => c.FontSize), (bool)Inherited(document, style, s => s.Bold, c => null) ? XFontStyleEx.Bold : XFontStyleEx.Regular);
            List<Line> lines = new List<Line>();
            Line images = new Line() { Alignment = paragraph.Alignment };
            string text = "";
            foreach (object run in paragraph.Runs)
            {
                if (run is DocumentImage image)
                {
                    image.XImage = image.XImage ?? ToXImage(image.Image, options.ConvertImagesToJpeg);
                    images.Images.Add(image);
                    images.Height = Math.Max(images.Height, image.XImage.PointHeight * image.ScaleY);
                }
                else if (run is Field field)
                    text += field.Code == "PAGE" ? page.ToString() : field.Code == "NUMPAGES" ? pages.ToString() : "";
                else
                    text += run;
            }
            if (images.Images.Count > 0)
                lines.Add(images);
            if (text != "" || images.Images.Count == 0)
            {
                // A line breaks at its last space that fits, or inside a word longer than the width.
                while (g.MeasureString(text, font).Width > width)
                {
                    int length = text.Length - 1;
                    while (length > 1 && g.MeasureString(text.Substring(0, length), font).Width > width)
                        length--;
                    int space = text.LastIndexOf(' ', length - 1);
                    if (space > 0)
                        length = space + 1;
                    lines.Add(new Line() { Text = text.Substring(0, length).TrimEnd(), Font = font, Height = font.GetHeight(), Alignment = paragraph.Alignment });
                    text = text.Substring(length);
                }
                lines.Add(new Line() { Text = text, Font = font, Height = font.GetHeight(), Alignment = paragraph.Alignment });
            }
            return lines;
        }

        /// <summary>A style's own value, else its linked character style's, else its parent's, and last the default style's.</summary>
        private static object Inherited(Document document, ParagraphStyle style, Func<ParagraphStyle, object> own, Func<CharacterStyle, object> linked)
        {
            return own(style) ?? (style.Linked != null ? linked(style.Linked) : null) ?? Inherited(document, style.Parent ?? document.ParagraphStyles[0], own, linked);
        }

        private static void DrawLine(XGraphics g, Line line, double left, double y, double width)
        {
            double lineWidth = line.Text != null ? g.MeasureString(line.Text, line.Font).Width : 0;
            foreach (DocumentImage image in line.Images)
                lineWidth += image.XImage.PointWidth * image.ScaleX;
            double x = line.Alignment == ParagraphAlignment.Right ? left + width - lineWidth : line.Alignment == ParagraphAlignment.Center ? left + (width - lineWidth) / 2 : left;
            foreach (DocumentImage image in line.Images)
            {
                g.DrawImage(image.XImage, x, y, image.XImage.PointWidth * image.ScaleX, image.XImage.PointHeight * image.ScaleY);
                x += image.XImage.PointWidth * image.ScaleX;
            }
            if (line.Text != null)
                g.DrawString(line.Text, line.Font, XBrushes.Black, x, y, XStringFormats.TopLeft);
        }

        private static XImage ToXImage(Image image, bool jpeg)
        {
            MemoryStream stream = new MemoryStream();
            image.Save(stream, jpeg ? ImageFormat.Jpeg : ImageFormat.Png);
            stream.Position = 0;
            return XImage.FromStream(stream);
        }
    }
}
