/*
 * Builds a styled A4 report from result lists with the DevExpress RichEdit document server and
 * writes it to a PDF/A-3b file, which is signed when a certificate path is given. GeneratePDF sets
 * up styles and export options, builds the first-page and running headers and footers, and appends
 * the summary and file entries. When requested, it also embeds an XML copy of the same data. The
 * HeaderInfo built for the page header is the single source of the system, version and tag values,
 * so the printed header and the attached XML agree. GenerateXML and AddPDFA3BData produce that
 * attachment, and the rest are layout and image helpers.
 */
using System;
using System.IO;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.API.Native;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Linq;
using System.Text;
using DevExpress.XtraPrinting;
using DevExpress.Office;
using System.Xml;
using System.Security.Principal;
using System.Reflection;
using System.Diagnostics;
using DevExpress.BarCodes;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace dalviLio
{
    using static Program;

    /// <summary>
    /// Stateless report writer: every call to GeneratePDF builds its own document server, so
    /// instances hold no data between calls.
    /// </summary>
    public class SOCPDF
    {
        /// <summary>
        /// Writes the summary and file lists into a new document and exports it to PDFFilePathName.
        /// It throws, and creates no file, when the export options fail validation.
        /// resultDetailList is only passed on to the XML attachment.
        /// </summary>
        public void GeneratePDF(string PDFFilePathName, List<ResultListEntry> resultSummaryList, List<ResultListEntry> resultDetailList, List<ResultListEntry> resultFileList, ProgramArgs pa)
        {
            // The server owns the in-memory document; disposing it after export releases the
            // layout engine and its images.
            using (RichEditDocumentServer server = new RichEditDocumentServer())
            {
                Document document = server.Document;
                // Points are set first, so every later size is converted into points by
                // ConvertDocuUnit2DocUnit.
                document.Unit = DocumentUnit.Point;
                document.Sections[0].Page.PaperKind = PaperKind.A4;
                // Styles must exist before content is appended, because paragraphs look them up by
                // name ("Normal", "Heading 1", "Small P").
                SetupStyles(document);
                // Create and export to PDF.
                //
                PdfExportOptions pdfExportOptions = new PdfExportOptions();
                // These metadata values are written into the PDF's document information at export
                // time.
                pdfExportOptions.DocumentOptions.Producer = "Example Software A/S";
                pdfExportOptions.DocumentOptions.Application = "DalviLio";
                pdfExportOptions.DocumentOptions.Author = WindowsIdentity.GetCurrent().Name;
                pdfExportOptions.DocumentOptions.Title = "DalviLio Result";
                pdfExportOptions.DocumentOptions.Subject = "SHA";
                pdfExportOptions.DocumentOptions.Keywords = "Validationed data, Gxp, DalviLio";
                // Keeping images out of JPEG conversion leaves the embedded logo and QR code at
                // their source quality.
                pdfExportOptions.ImageQuality = PdfJpegImageQuality.Highest;
                pdfExportOptions.ConvertImagesToJpeg = false;
                // PDF/A-3b is the PDF/A level that permits arbitrary embedded files, which the XML
                // attachment below relies on.
                pdfExportOptions.PdfACompatibility = PdfACompatibility.PdfA3b;
                // An empty sign path means no signature; otherwise pa.sign is the certificate file
                // and pa.signPW its password.
                if (pa.sign != "")
                {
                    // Loading the certificate throws if the file cannot be read or the password is
                    // wrong, so no PDF is written in that case.
                    X509Certificate2 certificate = new X509Certificate2(pa.sign, pa.signPW);
                    pdfExportOptions.SignatureOptions.ContactInfo = "DalviLio";
                    pdfExportOptions.SignatureOptions.Reason = "DalviLio result";
                    pdfExportOptions.SignatureOptions.Location = "";
                    pdfExportOptions.SignatureOptions.Certificate = certificate;
                }
                // Check for validation problems
                //
                if (pdfExportOptions.Validate().Count() == 0)
                {
                    #region [Create headers and footers]
                    // Reached only when Validate reports no problems. Otherwise the method throws
                    // them, and no file is written.
                    Section s = document.Sections[0];
                    // Converts centimetres to the document's point unit; for example 1.5 cm
                    // becomes 1.5 / 2.54 * 72 ≈ 42.5 pt.
                    s.Margins.Top = ConvertDocuUnit2DocUnit(Constants.PAGE_TOP_MARGIN, DocumentUnit.Centimeter, document.Unit);
                    s.Margins.Bottom = ConvertDocuUnit2DocUnit(1.5f, DocumentUnit.Centimeter, document.Unit);
                    s.Margins.Left = ConvertDocuUnit2DocUnit(1.5f, DocumentUnit.Centimeter, document.Unit);
                    s.Margins.Right = ConvertDocuUnit2DocUnit(1.5f, DocumentUnit.Centimeter, document.Unit);
                    s.Margins.HeaderOffset = ConvertDocuUnit2DocUnit(1.0f, DocumentUnit.Centimeter, document.Unit);
                    s.Margins.FooterOffset = ConvertDocuUnit2DocUnit(1.0f, DocumentUnit.Centimeter, document.Unit);

                    SubDocument sd;
                    DocumentRange sdr;
                    Table sdt;
                    // The "First" header is shown only on page one, and only once
                    // DifferentFirstPage is set further down.
                    sd = s.BeginUpdateHeader(HeaderFooterType.First);
                    sdr = sd.CreateRange(0, 0);
                    // A one-row, two-cell table lays out the header: logo in the left cell, text
                    // block in the right.
                    sdt = sd.Tables.Create(sdr.End, 1, 2, AutoFitBehaviorType.FixedColumnWidth);
                    // One HeaderInfo captures machine, domain, current time, assembly file
                    // version, template version and tag; it is reused for the XML attachment so
                    // both show the same timestamp.
                    HeaderInfo h = new HeaderInfo() { MachineName = Environment.MachineName, UserDomain = Environment.UserDomainName, SystemDateTime = DateTime.Now, SystemVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion, ReportTemplate = Constants.DALVILIO_TEMPLATE_VERSION, Tag = pa.tag };
                    DocumentRange dr = sdt[0, 1].Range;
                    // Each line ends in "\n", so each becomes its own paragraph inside the right
                    // cell.
                    sd.InsertText(dr.Start, "System: " + h.UserDomain + "\\" + h.MachineName + "\n");
                    sd.InsertText(dr.Start, "System date: " + h.SystemDateTime.ToLocalTime().ToString("dd-MM-yyyy") + "\n");
                    sd.InsertText(dr.Start, "System time:  " + h.SystemDateTime.ToLocalTime().ToString("HH:mm") + "\n");
                    sd.InsertText(dr.Start, "DalviLio v." + h.SystemVersion + "\n");
                    sd.InsertText(dr.Start, String.Format("Template: DalviLio_template_{0}", h.ReportTemplate) + "\n");
                    sd.InsertText(dr.Start, "Tag: " + h.Tag);
                    // Right-aligns every paragraph in the text cell so the block sits against the
                    // right margin.
                    foreach (Paragraph par in sd.Paragraphs.Get(sdt[0, 1].Range))
                        par.Alignment = ParagraphAlignment.Right;
                    // Only the bottom border is black; the white ones hide the other edges, so the
                    // header shows a single rule beneath it.
                    sdt.Borders.Top.LineColor = Color.White;
                    sdt.Borders.Bottom.LineColor = Color.Black;
                    sdt.Borders.Left.LineColor = Color.White;
                    sdt.Borders.Right.LineColor = Color.White;
                    sdt.Borders.InsideHorizontalBorder.LineColor = Color.White;
                    sdt.Borders.InsideVerticalBorder.LineColor = Color.White;
                    sd.Fields.Update();
                    // The table is fetched again from the sub-document so the logo goes into the
                    // left cell at its current position.
                    DocumentRange dr2 = sd.Tables[0][0, 0].Range;
                    DocumentImage sdi = sd.Images.Insert(dr2.Start, GetEmbeddedImageResource("DalviLio_logo.jpg"));
                    // The first page carries the logo at a quarter of its size; the running header
                    // uses a tenth.
                    sdi.ScaleX = .25f;
                    sdi.ScaleY = .25f;
                    sd.Fields.Update();
                    s.EndUpdateHeader(sd);

                    // The "Primary" header repeats on every page after the first and holds only
                    // the small logo and the program name.
                    sd = s.BeginUpdateHeader(HeaderFooterType.Primary);
                    sdr = sd.CreateRange(0, 0);
                    sdt = sd.Tables.Create(sdr.End, 1, 2, AutoFitBehaviorType.FixedColumnWidth);
                    dr = sdt[0, 1].Range;
                    sd.InsertText(dr.Start, "DalviLio");
                    foreach (Paragraph par in sd.Paragraphs.Get(sdt[0, 1].Range))
                        par.Alignment = ParagraphAlignment.Right;
                    sdt.Borders.Top.LineColor = Color.White;
                    sdt.Borders.Bottom.LineColor = Color.Black;
                    sdt.Borders.Left.LineColor = Color.White;
                    sdt.Borders.Right.LineColor = Color.White;
                    sdt.Borders.InsideHorizontalBorder.LineColor = Color.White;
                    sdt.Borders.InsideVerticalBorder.LineColor = Color.White;
                    sd.Fields.Update();
                    dr2 = sd.Tables[0][0, 0].Range;
                    DocumentImage sdi2 = sd.Images.Insert(dr2.Start, GetEmbeddedImageResource("DalviLio_logo.jpg"));
                    sdi2.ScaleX = .1f;
                    sdi2.ScaleY = .1f;
                    sd.Fields.Update();
                    s.EndUpdateHeader(sd);

                    // The same footer is built twice, once for the first page and once for the
                    // following pages, because each type has its own content.
                    foreach (HeaderFooterType headerFooterType in new HeaderFooterType[] { HeaderFooterType.First, HeaderFooterType.Primary })
                    {
                        sd = s.BeginUpdateFooter(headerFooterType);
                        sdr = sd.CreateRange(0, 0);
                        // Three cells: QR code on the left, notice text in the middle, page
                        // numbering on the right.
                        sdt = sd.Tables.Create(sdr.End, 1, 3, AutoFitBehaviorType.FixedColumnWidth);
                        dr = sdt[0, 1].Range;
                        sd.InsertText(dr.Start, "© Example Software A/S 2019");
                        sd.Paragraphs.Get(dr)[0].Alignment = ParagraphAlignment.Center;
                        // The top border is black and the rest are white, giving a rule above the
                        // footer.
                        sdt.Borders.Top.LineColor = Color.Black;
                        sdt.Borders.Bottom.LineColor = Color.White;
                        sdt.Borders.Left.LineColor = Color.White;
                        sdt.Borders.Right.LineColor = Color.White;
                        sdt.Borders.InsideHorizontalBorder.LineColor = Color.White;
                        sdt.Borders.InsideVerticalBorder.LineColor = Color.White;
                        sd.Fields.Update();
                        dr = sdt[0, 2].Range;
                        sd.InsertText(dr.Start, "Page ");
                        // PAGE and NUMPAGES are fields, so each page shows its own number and the
                        // total, resolved at layout.
                        sd.Fields.Create(dr.Start, "PAGE");
                        sd.InsertText(dr.Start, " of ");
                        sd.Fields.Create(dr.Start, "NUMPAGES");
                        sd.Paragraphs.Get(dr)[0].Alignment = ParagraphAlignment.Right;
                        sdt.Borders.Top.LineColor = Color.Black;
                        sdt.Borders.Bottom.LineColor = Color.White;
                        sdt.Borders.Left.LineColor = Color.White;
                        sdt.Borders.Right.LineColor = Color.White;
                        sdt.Borders.InsideHorizontalBorder.LineColor = Color.White;
                        sdt.Borders.InsideVerticalBorder.LineColor = Color.White;
                        sd.Fields.Update();
                        // At 36 by 36 points with the barcode's 72 DPI, the QR image is 36 pixels
                        // square, about half an inch.
                        Bitmap bitmap = CreateQRCodeBarCode("http://www.example-software.example/dalvilio", 36, 36).BarCodeImage;
                        dr2 = sd.Tables[0][0, 0].Range;
                        sd.Images.Insert(dr2.Start, bitmap);
                        s.EndUpdateFooter(sd);
                    }
                    // Without this flag the "First" header and footer built above would never be
                    // shown.
                    s.DifferentFirstPage = true;
                    #endregion
                    #region [Add content]
                    // Each AppendText returns the range of the new text, whose paragraphs then get
                    // a named style.
                    sdr = document.AppendText("Summary:\n");
                    // "Heading 1" keeps with the next paragraph, so a heading is not left alone at
                    // the bottom of a page.
                    document.BeginUpdateParagraphs(sdr).Style = document.ParagraphStyles["Heading 1"];
                    foreach (ResultListEntry rle in resultSummaryList)
                    {
                        sdr = document.AppendText(rle.text + "\n");
                        document.BeginUpdateParagraphs(sdr).Style = document.ParagraphStyles["Normal"];
                    }
                    sdr = document.AppendText("Files:\n");
                    document.BeginUpdateParagraphs(sdr).Style = document.ParagraphStyles["Heading 1"];
                    // An empty file list still gets a "N/A" line, so the Files heading never
                    // stands with nothing under it.
                    if (resultFileList.Count > 0)
                    {
                        foreach (ResultListEntry rle in resultFileList)
                        {
                            sdr = document.AppendText(rle.text + "\n");
                            // Entries flagged with the small font size use "Small P"; any other
                            // size falls back to "Normal".
                            if (rle.fontSize == Constants.FONTSIZE_SMALL)
                                document.BeginUpdateParagraphs(sdr).Style = document.ParagraphStyles["Small P"];
                            else
                                document.BeginUpdateParagraphs(sdr).Style = document.ParagraphStyles["Normal"];
                        }
                    }
                    else
                    {
                        sdr = document.AppendText("N/A\n");
                        document.BeginUpdateParagraphs(sdr).Style = document.ParagraphStyles["Small P"];
                    }

                    // Attach the result XML to the PDF/A-3b document
                    if (pa.XML)
                        AddPDFA3BData(pdfExportOptions, document, PDFFilePathName, resultSummaryList, resultDetailList, resultFileList, h);
                    #endregion
                    // FileMode.Create overwrites any existing file at that path.
                    using (FileStream fs = new FileStream(PDFFilePathName, FileMode.Create))
                    {
                        server.ExportToPdf(fs, pdfExportOptions);
                    }
                }
                else
                    throw new Exception("The report was not written: " + String.Join(" ", pdfExportOptions.Validate()));
            }
        }

        /// <summary>
        /// Creates the three named paragraph styles only when the document lacks them, so calling
        /// this on a document that already defines them changes nothing. BeginUpdate and EndUpdate
        /// wrap each creation so the document is refreshed once per style.
        /// </summary>
        private void SetupStyles(Document document)
        {
            // Normal paragraph- and character style
            ParagraphStyle sNormal = document.ParagraphStyles["Normal"];
            // The indexer yields null for an unknown style name, which is the signal to create it.
            if (sNormal == null)
            {
                document.BeginUpdate();
                sNormal = document.ParagraphStyles.CreateNew();
                sNormal.Name = "Normal";
                // Parenting to the first existing style lets unset properties inherit from it.
                sNormal.Parent = document.ParagraphStyles[0];
                sNormal.LineSpacingType = ParagraphLineSpacing.Single;
                sNormal.Alignment = ParagraphAlignment.Left;
                sNormal.FontName = Constants.FONTFACE_STANDARD;
                sNormal.FontSize = Constants.FONTSIZE_STANDARD;
                document.ParagraphStyles.Add(sNormal);
                document.EndUpdate();
            }

            // Headline paragraph and character style
            ParagraphStyle sH1 = document.ParagraphStyles["Heading 1"];
            // The heading's font and colour live on a linked character style, while spacing,
            // keep-with-next and bold stay on the paragraph style.
            if (sH1 == null)
            {
                document.BeginUpdate();
                sH1 = document.ParagraphStyles.CreateNew();
                sH1.Name = "Heading 1";
                sH1.LineSpacingType = ParagraphLineSpacing.Single;
                sH1.Alignment = ParagraphAlignment.Left;
                // Spacing is given in points and converted to the document unit; with the document
                // in points the value passes through unchanged.
                sH1.SpacingBefore = ConvertDocuUnit2DocUnit(6.0f, DocumentUnit.Point, document.Unit);
                sH1.SpacingAfter = ConvertDocuUnit2DocUnit(3.0f, DocumentUnit.Point, document.Unit);
                sH1.KeepWithNext = true;
                document.ParagraphStyles.Add(sH1);
                // The character style takes the same name and, through LinkedStyle, applies its
                // big font to text in Heading 1 paragraphs.
                CharacterStyle csNormal = document.CharacterStyles.CreateNew();
                csNormal.Name = "Heading 1";
                document.CharacterStyles.Add(csNormal);
                csNormal.LinkedStyle = sH1;
                csNormal.ForeColor = Color.Black;
                csNormal.Strikeout = StrikeoutType.None;
                csNormal.FontName = Constants.FONTFACE_BIG;
                csNormal.FontSize = Constants.FONTSIZE_BIG;
                sH1.Bold = true;
                document.EndUpdate();
            }

            // Small paragraph text
            ParagraphStyle sSP = document.ParagraphStyles["Small P"];
            // "Small P" mirrors "Normal" except for the small font face and size, and is used for
            // file entries and the "N/A" line.
            if (sSP == null)
            {
                document.BeginUpdate();
                sSP = document.ParagraphStyles.CreateNew();
                sSP.Name = "Small P";
                sSP.Parent = document.ParagraphStyles[0];
                sSP.LineSpacingType = ParagraphLineSpacing.Single;
                sSP.Alignment = ParagraphAlignment.Left;
                sSP.FontName = Constants.FONTFACE_SMALL;
                sSP.FontSize = Constants.FONTSIZE_SMALL;
                document.ParagraphStyles.Add(sSP);
                document.EndUpdate();
            }
        }

        /// <summary>
        /// Returns a configured barcode object whose BarCodeImage the caller reads. Sizes are in
        /// points, and with DPI fixed at 72 one point equals one pixel, so the default 72 x 72
        /// yields a one-inch, 72-pixel square.
        /// </summary>
        public BarCode CreateQRCodeBarCode(string BarCodeText, int XPointSize = 72, int YPointSize = 72)
        {
            // Create a BarCode control and choose a symbology.
            BarCode barCode = new BarCode();
            // The unit must be points for ImageSize below to be read as points.
            barCode.Unit = GraphicsUnit.Point;
            barCode.Symbology = Symbology.QRCode;
            // Enter the data to be encoded.
            barCode.CodeText = BarCodeText;
            // The text is also stored as bytes in the process's default encoding, matching the
            // Byte compaction mode set below.
            barCode.CodeBinaryData = Encoding.Default.GetBytes(barCode.CodeText);

            // Specify the image's background and foreground colors.
            barCode.BackColor = Color.White;
            barCode.ForeColor = Color.Black;

            // Specify the image's rotation angle.
            barCode.RotationAngle = 0;

            barCode.Options.QRCode.CompactionMode = QRCodeCompactionMode.Byte;
            // Level H is the highest QR error-correction level, so the code stays readable even
            // when partly damaged, at the cost of a denser symbol.
            barCode.Options.QRCode.ErrorLevel = QRCodeErrorLevel.H;
            barCode.Options.QRCode.ShowCodeText = false;
            barCode.DpiX = 72;
            barCode.DpiY = 72;
            // AutoSize is off so the fixed ImageSize decides the output size rather than the
            // module count.
            barCode.AutoSize = false;
            barCode.ImageSize = new SizeF(XPointSize, YPointSize);

            return barCode;
        }

        /// <summary>
        /// Method used to make sure, that documents are the same, regardless of their unit systems
        /// </summary>
        /// <param name="value"></param>
        /// <param name="unit"></param>
        /// <param name="documentUnit"></param>
        /// <returns></returns>
        private float ConvertDocuUnit2DocUnit(float value, DocumentUnit unit, DocumentUnit documentUnit)
        {
            // Converts value from the first unit to the second through fixed factors: 1 inch =
            // 2.54 cm = 25.4 mm = 72 pt = 300 document units. For example, 6 pt to Document gives
            // 6 * 300 / 72 = 25. Any unit not listed in either switch returns the value unchanged.
            switch (unit)
            {
                // The Document unit is taken as 1/300 inch, so it is divided by 300 to reach
                // inches before any further scaling.
                case DocumentUnit.Document:
                    switch (documentUnit)
                    {
                        case DocumentUnit.Document:
                            return value;
                        case DocumentUnit.Inch:
                            return (value / 300);
                        case DocumentUnit.Millimeter:
                            return (value * 25.4f / 300);
                        case DocumentUnit.Centimeter:
                            return (value * 2.54f / 300);
                        case DocumentUnit.Point:
                            return (value * 72 / 300);
                        default:
                            return value;
                    }
                case DocumentUnit.Inch:
                    switch (documentUnit)
                    {
                        case DocumentUnit.Document:
                            return (value * 300);
                        case DocumentUnit.Inch:
                            return value;
                        case DocumentUnit.Millimeter:
                            return (value * 25.4f);
                        case DocumentUnit.Centimeter:
                            return (value * 2.54f);
                        case DocumentUnit.Point:
                            return (value * 72);
                        default:
                            return value;
                    }
                case DocumentUnit.Millimeter:
                    switch (documentUnit)
                    {
                        case DocumentUnit.Document:
                            return (value / 25.4f * 300);
                        case DocumentUnit.Inch:
                            return (value / 25.4f);
                        case DocumentUnit.Millimeter:
                            return value;
                        case DocumentUnit.Centimeter:
                            return (value / 10);
                        case DocumentUnit.Point:
                            return (value / 25.4f * 72);
                        default:
                            return value;
                    }
                // This branch serves the page margins: for example, 1.0 cm to Point gives 1.0 /
                // 2.54 * 72 ≈ 28.35.
                case DocumentUnit.Centimeter:
                    switch (documentUnit)
                    {
                        case DocumentUnit.Document:
                            return (value / 2.54f * 300);
                        case DocumentUnit.Inch:
                            return (value / 2.54f);
                        case DocumentUnit.Millimeter:
                            return (value * 10);
                        case DocumentUnit.Centimeter:
                            return (value);
                        case DocumentUnit.Point:
                            return (value / 2.54f * 72);
                        default:
                            return value;
                    }
                case DocumentUnit.Point:
                    switch (documentUnit)
                    {
                        case DocumentUnit.Document:
                            return (value * 300 / 72);
                        case DocumentUnit.Inch:
                            return (value / 72);
                        case DocumentUnit.Millimeter:
                            return (value / 72 * 25.4f);
                        case DocumentUnit.Centimeter:
                            return (value / 72 * 2.54f);
                        case DocumentUnit.Point:
                            return (value);
                        default:
                            return value;
                    }
                default:
                    return value;
            }
        }

        /// <summary>
        /// Gennerate a XML file to addas a part of the created PDF
        /// </summary>
        /// <returns></returns>
        private XmlDocument GenerateXML(string PDFFilePathName, List<ResultListEntry> resultSummaryList, List<ResultListEntry> resultDetailList, List<ResultListEntry> resultFileList, HeaderInfo Hi)
        {
            // Builds <body> with three children: Header holds the HeaderInfo values, Summary has
            // one element per summary line, and Files has one File per name and hash pair.
            // PDFFilePathName and resultDetailList are accepted but not read here.
            XmlDocument xmlDoc = new XmlDocument();
            XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            // Create the root element
            //
            XmlElement root = xmlDoc.DocumentElement;
            // DocumentElement is still null at this point, and InsertBefore with a null reference
            // node appends, so the declaration becomes the first node, ahead of <body>.
            xmlDoc.InsertBefore(xmldecl, root);
            XmlElement RootElement = xmlDoc.CreateElement(string.Empty, "body", string.Empty);
            xmlDoc.AppendChild(RootElement);

            XmlElement Header = xmlDoc.CreateElement(string.Empty, "Header", string.Empty);
            RootElement.AppendChild(Header);
            XmlElement XmlKeys = xmlDoc.CreateElement(string.Empty, "UserDomain", string.Empty);
            Header.AppendChild(XmlKeys);
            XmlText Text = xmlDoc.CreateTextNode(Hi.UserDomain);
            XmlKeys.AppendChild(Text);
            XmlKeys = xmlDoc.CreateElement(string.Empty, "MachineName", string.Empty);
            Header.AppendChild(XmlKeys);
            Text = xmlDoc.CreateTextNode(Hi.MachineName);
            XmlKeys.AppendChild(Text);
            XmlKeys = xmlDoc.CreateElement(string.Empty, "SystemDateTime", string.Empty);
            Header.AppendChild(XmlKeys);
            // DateTime.ToString uses the current culture, so the timestamp format in the XML
            // depends on the machine's regional settings.
            Text = xmlDoc.CreateTextNode(Hi.SystemDateTime.ToString());
            XmlKeys.AppendChild(Text);
            XmlKeys = xmlDoc.CreateElement(string.Empty, "SystemVersion", string.Empty);
            Header.AppendChild(XmlKeys);
            Text = xmlDoc.CreateTextNode(Hi.SystemVersion);
            XmlKeys.AppendChild(Text);
            XmlKeys = xmlDoc.CreateElement(string.Empty, "ReportTemplate", string.Empty);
            Header.AppendChild(XmlKeys);
            Text = xmlDoc.CreateTextNode(Hi.ReportTemplate);
            XmlKeys.AppendChild(Text);
            XmlKeys = xmlDoc.CreateElement(string.Empty, "Tag", string.Empty);
            Header.AppendChild(XmlKeys);
            Text = xmlDoc.CreateTextNode(Hi.Tag);
            XmlKeys.AppendChild(Text);

            XmlElement Summary = xmlDoc.CreateElement(string.Empty, "Summary", string.Empty);
            RootElement.AppendChild(Summary);
            foreach (ResultListEntry rle in resultSummaryList)
            {
                // Each summary line is split at its colons: the part before the first colon names
                // the element, and the rest becomes its text.
                string[] sa = rle.text.Split(':');
                // Spaces and brackets are replaced with underscores to form a tag name; for
                // example "Files (count)" becomes "Files__count_".
                XmlElement XmlKeys2 = xmlDoc.CreateElement(string.Empty, WebUtility.HtmlEncode(sa[0].Replace(" ", "_").Replace("(", "_").Replace(")", "_")), string.Empty);
                Summary.AppendChild(XmlKeys2);
                // A line with no colon yields an empty element with no text.
                if (sa.Length > 1)
                {
                    StringBuilder sb = new StringBuilder();
                    for (int i = 1; i < sa.Length; i++)
                        sb.Append(sa[i] + ":");
                    // The remaining parts are rejoined with ":", and the trailing colon is cut
                    // off, so colons inside the value survive. For example, "Time: 10:30" gives
                    // parts "Time", " 10", "30", which rejoin to " 10:30" and trim to "10:30".
                    XmlText Text2 = xmlDoc.CreateTextNode(sb.ToString().Substring(0, sb.Length - 1).Trim());
                    XmlKeys2.AppendChild(Text2);
                }
            }
            XmlElement Files = xmlDoc.CreateElement(string.Empty, "Files", string.Empty);
            RootElement.AppendChild(Files);
            // The file list is read as alternating name and hash entries. Integer division drops
            // an unpaired last entry, so 5 entries give 2 File elements.
            for (int i = 0; i < resultFileList.Count / 2; i++)
            {
                XmlElement Entry = xmlDoc.CreateElement(string.Empty, "File", string.Empty);
                Files.AppendChild (Entry);
                XmlElement XmlKeys3 = xmlDoc.CreateElement(string.Empty, "Name", string.Empty);
                Entry.AppendChild(XmlKeys3);
                XmlText Text3 = xmlDoc.CreateTextNode(resultFileList[i * 2].text);
                XmlKeys3.AppendChild(Text3);
                XmlKeys3 = xmlDoc.CreateElement(string.Empty, "SHA512", string.Empty);
                Entry.AppendChild(XmlKeys3);
                Text3 = xmlDoc.CreateTextNode(resultFileList[i * 2 + 1].text);
                XmlKeys3.AppendChild(Text3);
            }

            return xmlDoc;
        }

        /// <summary>
        /// Add the embedded XML as a data part to the PDF 
        /// </summary>
        /// <param name="pdfExportOptions"></param>
        /// <param name="document"></param>
        /// <returns></returns>
        private void AddPDFA3BData(PdfExportOptions pdfExportOptions, Document document, string PDFFilePathName, List<ResultListEntry> resultSummaryList, List<ResultListEntry> resultDetailList, List<ResultListEntry> resultFileList, HeaderInfo Hi)
        {
            // Append embedded file (in our case the XML report) to register as pdfAF.
            pdfExportOptions.Attachments.Add(new PdfAttachment()
            {
                Data = Encoding.UTF8.GetBytes(GenerateXML(PDFFilePathName, resultSummaryList, resultDetailList, resultFileList, Hi).OuterXml),
                CreationDate = DateTime.Now,
                Description = "DalviLio report",
                FileName = "DalviLio report.xml"
            });
        }

        /// <summary>
        /// Puts a centred, 45-degree overlay behind the text of every section. The first-page
        /// header gets a "DalviLio test page" text box, but only when the section has a distinct
        /// first page, and the running header gets the half-size logo. Both are positioned relative
        /// to the page.
        /// </summary>
        private void AddWatermark(Document d)
        {
            foreach (Section s in d.Sections)
            {
                DocumentRange dr;
                Shape sdi;
                CharacterProperties cp;
                float XPos;
                float YPos;
                // A first-page header is only used when DifferentFirstPage is set; otherwise the
                // Primary header covers page one as well.
                if (s.DifferentFirstPage)
                {

                    SubDocument sd = s.BeginUpdateHeader(HeaderFooterType.First);
                    dr = sd.CreateRange(0, 0);
                    sdi = sd.Shapes.InsertTextBox(dr.Start);
                    sdi.HorizontalAlignment = ShapeHorizontalAlignment.None;
                    sdi.VerticalAlignment = ShapeVerticalAlignment.None;
                    // Page-relative positioning lets the Offset below be measured from the page's
                    // top-left corner rather than from the margins.
                    sdi.RelativeHorizontalPosition = ShapeRelativeHorizontalPosition.Page;
                    sdi.RelativeVerticalPosition = ShapeRelativeVerticalPosition.Page;
                    sdi.RotationAngle = 45;
                    SubDocument tbd;
                    tbd = sdi.TextBox.Document;
                    tbd.AppendSingleLineText("DalviLio test page");
                    cp = tbd.BeginUpdateCharacters(tbd.Range);
                    cp.FontSize = 36;
                    cp.FontName = "Arial";
                    cp.ForeColor = Color.PaleVioletRed;
                    tbd.EndUpdateCharacters(cp);
                    // Centres the shape: half the page width minus half the shape width. For
                    // example, a 595 pt page and a 200 pt box give 197.5, which the int cast
                    // truncates to 197.
                    XPos = (s.Page.Width / 2) - (sdi.Size.Width / 2);
                    YPos = (s.Page.Height / 2) - (sdi.Size.Height / 2);
                    sdi.Offset = new Point((int)XPos, (int)YPos);
                    // BehindText keeps body text flowing over the overlay instead of wrapping
                    // around it.
                    sdi.TextWrapping = TextWrappingType.BehindText;
                }
                SubDocument sdX = s.BeginUpdateHeader(HeaderFooterType.Primary);
                dr = sdX.CreateRange(0, 0);
                Shape sdiX = sdX.Shapes.InsertPicture(dr.Start, GetEmbeddedImageResource("DalviLio_logo.jpg"));
                sdiX.HorizontalAlignment = ShapeHorizontalAlignment.None;
                sdiX.VerticalAlignment = ShapeVerticalAlignment.None;
                sdiX.RelativeHorizontalPosition = ShapeRelativeHorizontalPosition.Page;
                sdiX.RelativeVerticalPosition = ShapeRelativeVerticalPosition.Page;
                sdiX.RotationAngle = 45;
                sdiX.ScaleX = .5f;
                sdiX.ScaleY = .5f;
                // The size is read after scaling, so centring uses the shrunken logo's dimensions.
                XPos = (s.Page.Width / 2) - (sdiX.Size.Width / 2);
                YPos = (s.Page.Height / 2) - (sdiX.Size.Height / 2);
                sdiX.Offset = new Point((int)XPos, (int)YPos);
                sdiX.TextWrapping = TextWrappingType.BehindText;
            }
        }

        /// <summary>
        /// Redraws image into a new width × height bitmap using high-quality interpolation; the
        /// aspect ratio is not preserved unless the caller passes matching sizes. The caller owns
        /// the returned bitmap and must dispose it.
        /// </summary>
        public static System.Drawing.Bitmap ResizeImage(System.Drawing.Image image, int width, int height)
        {
            var destRect = new System.Drawing.Rectangle(0, 0, width, height);
            var destImage = new System.Drawing.Bitmap(width, height);

            // Copying the source resolution keeps the physical size metadata consistent with the
            // original's DPI.
            destImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);

            using (var graphics = System.Drawing.Graphics.FromImage(destImage))
            {
                // SourceCopy writes source pixels, including alpha, straight over the destination
                // instead of blending them with it.
                graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                using (var wrapMode = new System.Drawing.Imaging.ImageAttributes())
                {
                    // TileFlipXY mirrors the image past its edges, so bicubic sampling at the
                    // borders does not pull in a faint frame.
                    wrapMode.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);
                    graphics.DrawImage(image, destRect, 0, 0, image.Width, image.Height, System.Drawing.GraphicsUnit.Pixel, wrapMode);
                }
            }

            return destImage;
        }

        /// <summary>
        /// Loads an image embedded in this assembly under the name "&lt;assembly
        /// name&gt;.Images.&lt;imageName&gt;". The stream is left open, which Image.FromStream
        /// needs for as long as the image is in use.
        /// </summary>
        public System.Drawing.Image GetEmbeddedImageResource(string imageName)
        {
            var assembly = Assembly.GetExecutingAssembly();
            // GetManifestResourceStream returns null when no resource has that exact name, so the
            // file name must match the embedded resource, including case and extension.
            return System.Drawing.Image.FromStream(assembly.GetManifestResourceStream(string.Format("{0}.Images.{1}", assembly.GetName().Name, imageName)));
        }
    }
}
