// Stand-in for the QuestPDF library (not served here): the fluent calls that ExportImportService
// makes to describe a document, drawn through iTextSharp. The page's header and footer are drawn
// on every page, a table's header row repeats on each page, and the document is drawn twice so
// that the footer can show the total number of pages.
using iTextSharp.text;
using iTextSharp.text.pdf;
using QuestPDF.Fluent;

namespace QuestPDF.Infrastructure
{
    public interface IDocumentContainer
    {
        void Page(Action<PageDescriptor> handler);
    }

    public interface IContainer
    {
    }
}

namespace QuestPDF.Fluent
{
    using QuestPDF.Infrastructure;

    public class Document : IDocumentContainer
    {
        private readonly List<PageDescriptor> _pages = new List<PageDescriptor>();

        public static Document Create(Action<IDocumentContainer> handler)
        {
            var document = new Document();
            handler(document);
            return document;
        }

        public void Page(Action<PageDescriptor> handler)
        {
            var page = new PageDescriptor();
            handler(page);
            _pages.Add(page);
        }

        public byte[] GeneratePdf()
        {
            Render(0, out int totalPages);
            return Render(totalPages, out _);
        }

        private byte[] Render(int totalPages, out int pageCount)
        {
            using var stream = new MemoryStream();
            var document = new iTextSharp.text.Document();
            var writer = PdfWriter.GetInstance(document, stream);
            var events = new PageEvents { TotalPages = totalPages };
            writer.PageEvent = events;
            foreach (var page in _pages)
            {
                events.Page = page;
                float width = page.PageSize.Width - 2 * page.PageMargin;
                events.Header = page.HeaderContainer.ToTable(width, page.Style, 0, 0);
                float footerHeight = page.FooterContainer.ToTable(width, page.Style, 0, 0).TotalHeight;
                document.SetPageSize(page.PageSize);
                document.SetMargins(page.PageMargin, page.PageMargin, page.PageMargin + events.Header.TotalHeight, page.PageMargin + footerHeight);
                if (document.IsOpen()) document.NewPage(); else document.Open();
                foreach (var element in page.ContentContainer.ToElements(width, page.Style))
                {
                    document.Add(element);
                }
            }
            document.Close();
            pageCount = events.PageCount;
            return stream.ToArray();
        }

        private class PageEvents : PdfPageEventHelper
        {
            public PageDescriptor Page;
            public PdfPTable Header;
            public int TotalPages;
            public int PageCount;

            public override void OnEndPage(PdfWriter writer, iTextSharp.text.Document document)
            {
                PageCount = writer.PageNumber;
                float width = Page.PageSize.Width - 2 * Page.PageMargin;
                Header.WriteSelectedRows(0, -1, Page.PageMargin, Page.PageSize.Height - Page.PageMargin, writer.DirectContent);
                var footer = Page.FooterContainer.ToTable(width, Page.Style, writer.PageNumber, TotalPages);
                footer.WriteSelectedRows(0, -1, Page.PageMargin, Page.PageMargin + footer.TotalHeight, writer.DirectContent);
            }
        }
    }

    public class PageDescriptor
    {
        internal Rectangle PageSize = iTextSharp.text.PageSize.A4;
        internal float PageMargin;
        internal TextStyle Style = new TextStyle();
        internal readonly Container HeaderContainer = new Container();
        internal readonly Container ContentContainer = new Container();
        internal readonly Container FooterContainer = new Container();

        public void Size(Rectangle size) => PageSize = size;
        public void Margin(float value) => PageMargin = value;
        public void DefaultTextStyle(Func<TextStyle, TextStyle> handler) => Style = handler(Style);
        public IContainer Header() => HeaderContainer;
        public IContainer Content() => ContentContainer;
        public IContainer Footer() => FooterContainer;
    }

    public class TextStyle
    {
        internal float Size = 12;

        /// <summary>
        /// Changes and returns this same style, whereas QuestPDF's TextStyle is immutable and each
        /// call returns a new copy.
        /// </summary>
        public TextStyle FontSize(float value)
        {
            Size = value;
            return this;
        }
    }

    /// <summary>
    /// One box of the page: its padding, background, border and alignment, and what it holds
    /// (text, a column of boxes, a table or a line).
    /// </summary>
    public class Container : IContainer
    {
        internal float PadTop, PadBottom, PadLeft, PadRight;
        internal string BackgroundColor;
        internal float BorderWidth;
        internal string BorderColor = Helpers.Colors.Black;
        internal int HorizontalAlign = Element.ALIGN_LEFT;
        internal int VerticalAlign = Element.ALIGN_TOP;
        internal object Content;

        internal PdfPTable ToTable(float width, TextStyle style, int pageNumber, int totalPages)
        {
            var table = new PdfPTable(1) { TotalWidth = width, LockedWidth = true };
            table.AddCell(ToCell(style, pageNumber, totalPages));
            return table;
        }

        /// <summary>
        /// A table goes into the document as it is, so that it can run over several pages.
        /// </summary>
        internal IEnumerable<IElement> ToElements(float width, TextStyle style)
        {
            if (Content is TableDescriptor table)
            {
                var pdfTable = table.ToTable(style);
                pdfTable.WidthPercentage = 100;
                pdfTable.SpacingBefore = PadTop;
                pdfTable.SpacingAfter = PadBottom;
                return new IElement[] { pdfTable };
            }
            return Content == null ? Array.Empty<IElement>() : new IElement[] { ToTable(width, style, 0, 0) };
        }

        internal PdfPCell ToCell(TextStyle style, int pageNumber, int totalPages)
        {
            PdfPCell cell;
            switch (Content)
            {
                case ColumnDescriptor column:
                    var inner = new PdfPTable(1) { WidthPercentage = 100 };
                    foreach (var item in column.Items) inner.AddCell(item.ToCell(style, pageNumber, totalPages));
                    cell = new PdfPCell(inner);
                    break;
                case TableDescriptor table:
                    cell = new PdfPCell(table.ToTable(style));
                    break;
                case TextDescriptor text:
                    cell = new PdfPCell(text.ToPhrase(style, pageNumber, totalPages));
                    break;
                case LineDescriptor line:
                    cell = new PdfPCell { FixedHeight = line.Thickness };
                    cell.BackgroundColor = ToColor(line.Color);
                    break;
                default:
                    cell = new PdfPCell(new Phrase(""));
                    break;
            }
            cell.PaddingTop = PadTop;
            cell.PaddingBottom = PadBottom;
            cell.PaddingLeft = PadLeft;
            cell.PaddingRight = PadRight;
            cell.HorizontalAlignment = HorizontalAlign;
            cell.VerticalAlignment = VerticalAlign;
            cell.Border = BorderWidth > 0 ? Rectangle.BOX : Rectangle.NO_BORDER;
            cell.BorderWidth = BorderWidth;
            cell.BorderColor = ToColor(BorderColor);
            if (BackgroundColor != null) cell.BackgroundColor = ToColor(BackgroundColor);
            return cell;
        }

        internal static BaseColor ToColor(string hex)
        {
            // Only the low 24 bits are used, so an eight-digit #AARRGGBB color loses its alpha
            // here, while QuestPDF applies it as transparency.
            int rgb = Convert.ToInt32(hex.TrimStart('#'), 16);
            return new BaseColor((rgb >> 16) & 255, (rgb >> 8) & 255, rgb & 255);
        }
    }

    public class ColumnDescriptor
    {
        internal readonly List<Container> Items = new List<Container>();

        public IContainer Item()
        {
            var item = new Container();
            Items.Add(item);
            return item;
        }
    }

    public class LineDescriptor
    {
        internal float Thickness;
        internal string Color = Helpers.Colors.Black;

        public LineDescriptor LineColor(string color)
        {
            Color = color;
            return this;
        }
    }

    public class TextSpanDescriptor
    {
        internal string Text;
        internal int Kind;
        internal bool IsBold, IsItalic;
        internal float? Size;
        internal string Color = Helpers.Colors.Black;

        public TextSpanDescriptor Bold() { IsBold = true; return this; }
        public TextSpanDescriptor Italic() { IsItalic = true; return this; }
        public TextSpanDescriptor FontSize(float value) { Size = value; return this; }
        public TextSpanDescriptor FontColor(string color) { Color = color; return this; }
    }

    /// <summary>
    /// Text made of spans, page numbers and the page count.
    /// </summary>
    public class TextDescriptor
    {
        private const int PageNumber = 1, PageCount = 2;
        internal readonly List<TextSpanDescriptor> Spans = new List<TextSpanDescriptor>();

        public TextSpanDescriptor Span(string text) => Add(text, 0);
        public TextSpanDescriptor CurrentPageNumber() => Add(null, PageNumber);
        public TextSpanDescriptor TotalPages() => Add(null, PageCount);

        private TextSpanDescriptor Add(string text, int kind)
        {
            var span = new TextSpanDescriptor { Text = text, Kind = kind };
            Spans.Add(span);
            return span;
        }

        internal Phrase ToPhrase(TextStyle style, int pageNumber, int totalPages)
        {
            var phrase = new Phrase();
            foreach (var span in Spans)
            {
                string text = span.Kind == PageNumber ? pageNumber.ToString() : span.Kind == PageCount ? totalPages.ToString() : span.Text;
                int fontStyle = (span.IsBold ? Font.BOLD : 0) | (span.IsItalic ? Font.ITALIC : 0);
                phrase.Add(new Chunk(text ?? "", FontFactory.GetFont(FontFactory.HELVETICA, span.Size ?? style.Size, fontStyle, Container.ToColor(span.Color))));
            }
            return phrase;
        }
    }

    public class TableColumnsDefinitionDescriptor
    {
        internal readonly List<float> Widths = new List<float>();

        public void RelativeColumn(float width = 1) => Widths.Add(width);
    }

    public class TableCellDescriptor
    {
        internal readonly List<TableCell> Cells = new List<TableCell>();

        public ITableCellContainer Cell()
        {
            var cell = new TableCell();
            Cells.Add(cell);
            return cell;
        }
    }

    public interface ITableCellContainer : IContainer
    {
    }

    public class TableCell : Container, ITableCellContainer
    {
        internal int Rows = 1, Columns = 1;
    }

    public class TableDescriptor
    {
        private readonly TableColumnsDefinitionDescriptor _columns = new TableColumnsDefinitionDescriptor();
        private readonly TableCellDescriptor _header = new TableCellDescriptor();
        private readonly TableCellDescriptor _body = new TableCellDescriptor();

        public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler) => handler(_columns);
        public void Header(Action<TableCellDescriptor> handler) => handler(_header);
        public ITableCellContainer Cell() => _body.Cell();

        /// <summary>
        /// The header cells fill the first rows, which repeat on every page.
        /// </summary>
        internal PdfPTable ToTable(TextStyle style)
        {
            var table = new PdfPTable(_columns.Widths.ToArray());
            int headerSlots = _header.Cells.Sum(c => c.Columns);
            table.HeaderRows = (headerSlots + _columns.Widths.Count - 1) / _columns.Widths.Count;
            foreach (var cell in _header.Cells.Concat(_body.Cells))
            {
                var pdfCell = cell.ToCell(style, 0, 0);
                pdfCell.Colspan = cell.Columns;
                pdfCell.Rowspan = cell.Rows;
                table.AddCell(pdfCell);
            }
            table.CompleteRow();
            return table;
        }
    }

    public static class ContainerExtensions
    {
        /// <summary>
        /// Every styling and content call edits this one box in place, so the order of Padding,
        /// Background and Border makes no difference here, whereas in QuestPDF each call wraps what
        /// follows and the order changes the result.
        /// </summary>
        private static Container Box(IContainer container) => (Container)container;

        public static void Column(this IContainer container, Action<ColumnDescriptor> handler)
        {
            var column = new ColumnDescriptor();
            handler(column);
            // A second content call on the same box silently replaces the first here; QuestPDF
            // throws a DocumentComposeException when a single-child container is given a second
            // child.
            Box(container).Content = column;
        }

        public static void Table(this IContainer container, Action<TableDescriptor> handler)
        {
            var table = new TableDescriptor();
            handler(table);
            Box(container).Content = table;
        }

        public static TextSpanDescriptor Text(this IContainer container, string text)
        {
            var descriptor = new TextDescriptor();
            Box(container).Content = descriptor;
            return descriptor.Span(text);
        }

        public static void Text(this IContainer container, Action<TextDescriptor> handler)
        {
            var descriptor = new TextDescriptor();
            handler(descriptor);
            Box(container).Content = descriptor;
        }

        public static LineDescriptor LineHorizontal(this IContainer container, float thickness)
        {
            var line = new LineDescriptor { Thickness = thickness };
            Box(container).Content = line;
            return line;
        }

        public static T AlignCenter<T>(this T container) where T : IContainer { Box(container).HorizontalAlign = Element.ALIGN_CENTER; return container; }
        public static T AlignRight<T>(this T container) where T : IContainer { Box(container).HorizontalAlign = Element.ALIGN_RIGHT; return container; }
        public static T AlignMiddle<T>(this T container) where T : IContainer { Box(container).VerticalAlign = Element.ALIGN_MIDDLE; return container; }
        public static T Background<T>(this T container, string color) where T : IContainer { Box(container).BackgroundColor = color; return container; }
        public static T Border<T>(this T container, float width) where T : IContainer { Box(container).BorderWidth = width; return container; }
        public static T BorderColor<T>(this T container, string color) where T : IContainer { Box(container).BorderColor = color; return container; }
        public static T PaddingTop<T>(this T container, float value) where T : IContainer { Box(container).PadTop = value; return container; }
        public static T PaddingVertical<T>(this T container, float value) where T : IContainer { Box(container).PadTop = Box(container).PadBottom = value; return container; }

        /// <summary>
        /// Sets the four paddings instead of adding to them, so Padding(5).Padding(5) leaves 5
        /// here; in QuestPDF each call wraps the content again and the paddings add up to 10.
        /// </summary>
        public static T Padding<T>(this T container, float value) where T : IContainer
        {
            var box = Box(container);
            box.PadTop = box.PadBottom = box.PadLeft = box.PadRight = value;
            return container;
        }

        public static ITableCellContainer RowSpan(this ITableCellContainer cell, uint rows) { ((TableCell)cell).Rows = (int)rows; return cell; }
        public static ITableCellContainer ColumnSpan(this ITableCellContainer cell, uint columns) { ((TableCell)cell).Columns = (int)columns; return cell; }
    }
}
