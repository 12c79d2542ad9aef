// Stand-in for DevExpress.XtraRichEdit.API.Native, which no registry serves: a small document
// model with only the members that DalviLio calls. Positions are kept per place (a document's
// body or a table cell), not per character: text, fields and images given to a place are added
// there in call order, and "\n" starts a new paragraph.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Printing;
using DevExpress.Office;

namespace DevExpress.XtraRichEdit.API.Native
{
    public enum HeaderFooterType { First, Primary }
    public enum AutoFitBehaviorType { FixedColumnWidth }
    public enum ParagraphAlignment { Left, Center, Right }
    public enum ParagraphLineSpacing { Single }
    public enum StrikeoutType { None }
    public enum ShapeHorizontalAlignment { None }
    public enum ShapeVerticalAlignment { None }
    public enum ShapeRelativeHorizontalPosition { Page }
    public enum ShapeRelativeVerticalPosition { Page }
    public enum TextWrappingType { BehindText }

    public class DocumentPosition
    {
        internal readonly List<Paragraph> Place;

        internal DocumentPosition(List<Paragraph> place)
        {
            Place = place;
        }

        /// <summary>The paragraph that new content of this place goes into.</summary>
        internal Paragraph Last
        {
            get
            {
                if (Place.Count == 0)
                    Place.Add(new Paragraph());
                return Place[Place.Count - 1];
            }
        }
    }

    public class DocumentRange
    {
        internal readonly List<Paragraph> Paragraphs;

        internal DocumentRange(List<Paragraph> paragraphs, List<Paragraph> place)
        {
            Paragraphs = paragraphs;
            Start = new DocumentPosition(place);
            End = Start;
        }

        public DocumentPosition Start { get; }
        public DocumentPosition End { get; }
    }

    public class Paragraph
    {
        /// <summary>Text (string), Field and DocumentImage runs in their order.</summary>
        internal readonly List<object> Runs = new List<object>();
        internal ParagraphStyle Style;

        public ParagraphAlignment Alignment { get; set; }
    }

    public class Field
    {
        internal Field(string code)
        {
            Code = code;
        }

        internal string Code { get; }
    }

    public class DocumentImage
    {
        internal DocumentImage(Image image)
        {
            Image = image;
        }

        internal Image Image { get; }
        internal PdfSharp.Drawing.XImage XImage;
        public float ScaleX { get; set; } = 1;
        public float ScaleY { get; set; } = 1;
    }

    public class ParagraphCollection
    {
        public ReadOnlyCollection<Paragraph> Get(DocumentRange range)
        {
            return range.Paragraphs.AsReadOnly();
        }
    }

    public class FieldCollection
    {
        public Field Create(DocumentPosition position, string code)
        {
            Field field = new Field(code);
            position.Last.Runs.Add(field);
            return field;
        }

        /// <summary>Fields are filled in when the document is exported.</summary>
        public void Update()
        {
        }
    }

    public class DocumentImageCollection
    {
        public DocumentImage Insert(DocumentPosition position, Image image)
        {
            DocumentImage documentImage = new DocumentImage(image);
            position.Last.Runs.Add(documentImage);
            return documentImage;
        }
    }

    public class TableBorder
    {
        public Color LineColor { get; set; } = Color.Black;
    }

    public class TableBorders
    {
        public TableBorder Top { get; } = new TableBorder();
        public TableBorder Bottom { get; } = new TableBorder();
        public TableBorder Left { get; } = new TableBorder();
        public TableBorder Right { get; } = new TableBorder();
        public TableBorder InsideHorizontalBorder { get; } = new TableBorder();
        public TableBorder InsideVerticalBorder { get; } = new TableBorder();
    }

    public class TableCell
    {
        /// <summary>A cell starts with one empty paragraph.</summary>
        internal readonly List<Paragraph> Paragraphs = new List<Paragraph>() { new Paragraph() };

        public DocumentRange Range => new DocumentRange(Paragraphs, Paragraphs);
    }

    public class Table
    {
        internal readonly TableCell[,] Cells;

        internal Table(int rows, int columns)
        {
            Cells = new TableCell[rows, columns];
            for (int row = 0; row < rows; row++)
                for (int column = 0; column < columns; column++)
                    Cells[row, column] = new TableCell();
        }

        public TableCell this[int row, int column] => Cells[row, column];
        public TableBorders Borders { get; } = new TableBorders();
    }

    public class TableCollection : List<Table>
    {
        /// <summary>Every column gets an equal share of the width between the margins.</summary>
        public Table Create(DocumentPosition position, int rows, int columns, AutoFitBehaviorType autoFitBehavior)
        {
            // The position and autoFitBehavior are ignored: the table is only added to this
            // collection and not placed in the text. DevExpress inserts it at the given position.
            Table table = new Table(rows, columns);
            Add(table);
            return table;
        }
    }

    public class CharacterProperties
    {
        public float? FontSize { get; set; }
        public string FontName { get; set; }
        public Color? ForeColor { get; set; }
    }

    public class TextBox
    {
        public SubDocument Document { get; } = new SubDocument();
    }

    /// <summary>Keeps what it is given; shapes are not drawn by the export.</summary>
    public class Shape
    {
        public ShapeHorizontalAlignment HorizontalAlignment { get; set; }
        public ShapeVerticalAlignment VerticalAlignment { get; set; }
        public ShapeRelativeHorizontalPosition RelativeHorizontalPosition { get; set; }
        public ShapeRelativeVerticalPosition RelativeVerticalPosition { get; set; }
        public float RotationAngle { get; set; }
        public TextBox TextBox { get; } = new TextBox();
        public SizeF Size { get; set; }
        public Point Offset { get; set; }
        public float ScaleX { get; set; } = 1;
        public float ScaleY { get; set; } = 1;
        public TextWrappingType TextWrapping { get; set; }
    }

    public class ShapeCollection
    {
        public Shape InsertTextBox(DocumentPosition position)
        {
            // Gives a shape that is never added to the document, so nothing set on it, its text
            // box included, reaches the export. DevExpress inserts the shape into the document at
            // the position.
            return new Shape();
        }

        public Shape InsertPicture(DocumentPosition position, Image image)
        {
            return new Shape();
        }
    }

    public class SubDocument
    {
        /// <summary>The body starts with one empty paragraph.</summary>
        internal readonly List<Paragraph> Body = new List<Paragraph>() { new Paragraph() };

        public TableCollection Tables { get; } = new TableCollection();
        public ParagraphCollection Paragraphs { get; } = new ParagraphCollection();
        public FieldCollection Fields { get; } = new FieldCollection();
        public DocumentImageCollection Images { get; } = new DocumentImageCollection();
        public ShapeCollection Shapes { get; } = new ShapeCollection();
        public DocumentRange Range => new DocumentRange(Body, Body);

        public DocumentRange CreateRange(int start, int length)
        {
            // Start and length are ignored and the range holds no paragraphs, so styling it
            // changes nothing. DevExpress returns the range that covers those positions.
            return new DocumentRange(new List<Paragraph>(), Body);
        }

        public DocumentRange InsertText(DocumentPosition position, string text)
        {
            List<Paragraph> paragraphs = new List<Paragraph>();
            string[] lines = text.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                if (i > 0)
                    position.Place.Add(new Paragraph());
                position.Last.Runs.Add(lines[i]);
                if (i < lines.Length - 1 || lines[i] != "")
                    paragraphs.Add(position.Last);
            }
            return new DocumentRange(paragraphs, position.Place);
        }

        public DocumentRange AppendText(string text)
        {
            return InsertText(Range.End, text);
        }

        public DocumentRange AppendSingleLineText(string text)
        {
            return AppendText(text);
        }

        public CharacterProperties BeginUpdateCharacters(DocumentRange range)
        {
            // Gives a fresh object that EndUpdateCharacters drops, so font, size and colour set on
            // it never reach the text. DevExpress applies them to the range.
            return new CharacterProperties();
        }

        public void EndUpdateCharacters(CharacterProperties properties)
        {
        }
    }

    public class ParagraphProperties
    {
        private readonly List<Paragraph> paragraphs;

        internal ParagraphProperties(List<Paragraph> paragraphs)
        {
            this.paragraphs = paragraphs;
        }

        public ParagraphStyle Style
        {
            set => paragraphs.ForEach(p => p.Style = value);
        }
    }

    public class ParagraphStyle
    {
        internal CharacterStyle Linked;

        public string Name { get; set; }
        public ParagraphStyle Parent { get; set; }
        public ParagraphLineSpacing LineSpacingType { get; set; }
        public ParagraphAlignment Alignment { get; set; }
        public string FontName { get; set; }
        public float? FontSize { get; set; }
        public bool? Bold { get; set; }
        public float SpacingBefore { get; set; }
        public float SpacingAfter { get; set; }
        public bool KeepWithNext { get; set; }
    }

    public class CharacterStyle
    {
        public string Name { get; set; }
        public Color ForeColor { get; set; }
        public StrikeoutType Strikeout { get; set; }
        public string FontName { get; set; }
        public float? FontSize { get; set; }

        /// <summary>The paragraph style takes its font from this style where it has none of its own.</summary>
        public ParagraphStyle LinkedStyle
        {
            set => value.Linked = this;
        }
    }

    public class ParagraphStyleCollection : List<ParagraphStyle>
    {
        public ParagraphStyle this[string name] => Find(style => style.Name == name);

        public ParagraphStyle CreateNew()
        {
            return new ParagraphStyle();
        }
    }

    public class CharacterStyleCollection : List<CharacterStyle>
    {
        public CharacterStyle CreateNew()
        {
            return new CharacterStyle();
        }
    }

    public class Page
    {
        public PaperKind PaperKind { get; set; } = PaperKind.A4;

        /// <summary>The paper's size in points, PDFsharp's page size of the same name.</summary>
        private PdfSharp.Drawing.XSize Size => PdfSharp.PageSizeConverter.ToSize((PdfSharp.PageSize)System.Enum.Parse(typeof(PdfSharp.PageSize), PaperKind.ToString()));
        /// <summary>
        /// In points whatever Document.Unit is set to, unlike DevExpress, which reports page sizes
        /// in the document's unit.
        /// </summary>
        public float Width => (float)Size.Width;
        public float Height => (float)Size.Height;
    }

    public class Margins
    {
        public float Top { get; set; }
        public float Bottom { get; set; }
        public float Left { get; set; }
        public float Right { get; set; }
        public float HeaderOffset { get; set; }
        public float FooterOffset { get; set; }
    }

    public class Section
    {
        internal readonly Dictionary<HeaderFooterType, SubDocument> Headers = new Dictionary<HeaderFooterType, SubDocument>();
        internal readonly Dictionary<HeaderFooterType, SubDocument> Footers = new Dictionary<HeaderFooterType, SubDocument>();

        public Page Page { get; } = new Page();
        public Margins Margins { get; } = new Margins();
        public bool DifferentFirstPage { get; set; }

        public SubDocument BeginUpdateHeader(HeaderFooterType type)
        {
            return Get(Headers, type);
        }

        public void EndUpdateHeader(SubDocument document)
        {
        }

        public SubDocument BeginUpdateFooter(HeaderFooterType type)
        {
            return Get(Footers, type);
        }

        public void EndUpdateFooter(SubDocument document)
        {
        }

        private static SubDocument Get(Dictionary<HeaderFooterType, SubDocument> parts, HeaderFooterType type)
        {
            if (!parts.ContainsKey(type))
                parts[type] = new SubDocument();
            return parts[type];
        }
    }

    public class Document : SubDocument
    {
        /// <summary>A new document has one section and the default "Normal" style at index 0.</summary>
        public Document()
        {
            ParagraphStyles.Add(new ParagraphStyle() { Name = "Normal", FontName = "Calibri", FontSize = 11, Bold = false });
        }

        public DocumentUnit Unit { get; set; } = DocumentUnit.Document;
        public List<Section> Sections { get; } = new List<Section>() { new Section() };
        public ParagraphStyleCollection ParagraphStyles { get; } = new ParagraphStyleCollection();
        public CharacterStyleCollection CharacterStyles { get; } = new CharacterStyleCollection();

        public void BeginUpdate()
        {
        }

        public void EndUpdate()
        {
        }

        public ParagraphProperties BeginUpdateParagraphs(DocumentRange range)
        {
            return new ParagraphProperties(range.Paragraphs);
        }
    }
}
