/*
 * Builds a multi-page PDF from PdfPTables. AddTable creates a table and makes it current, and
 * AddCellValue adds cells to the current table, which is the one numbered PrintTableNo.
 * CompleteTable returns to the table that was current before. AddPage stores a finished table as
 * one page and clears the working tables. Start writes each stored table on its own page and sends
 * the base64 PDF to the browser function PrintPDF. AddTable must run before AddCellValue, since
 * cells index pTbls by PrintTableNo.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.IO;
using Image = iTextSharp.text.Image;

namespace peldeTec.Controls.Printing
{
    public class valbemexPrint : IDisposable
    {
        /// <summary>
        /// Index in pTbls of the table that AddCellValue writes into.
        /// </summary>
        public int PrintTableNo { get; set; }
        /// <summary>
        /// Builds the document from _Pages in the order AddPage received them.
        /// </summary>
        public void Start(IJSRuntime js)
        {
            using MemoryStream stream = new();
            using Document doc = new(PrintPageSize, MarginLeft, MarginRight, MarginTop, MarginBottom);

            PdfWriter.GetInstance(doc, stream);

            doc.Open();
            foreach (var tbl in _Pages)
            {
                doc.Add(tbl);
                // A NewPage after the last table meets an empty page, which iText does not add.
                doc.NewPage();
            }
            doc.Close();

            // ToArray below still reads a closed MemoryStream.
            stream.Close();

            // The task is not awaited, so the PDF is handed over without waiting for the browser.
            js.InvokeVoidAsync("PrintPDF", "swift.pdf", System.Convert.ToBase64String(stream.ToArray()));
            doc.Dispose();
            stream.Dispose();
        }
        public Rectangle PrintPageSize { get; set; } = PageSize.A4;

        public float MarginLeft { get; set; } = 10;
        public float MarginRight { get; set; } = 10;
        public float MarginTop { get; set; } = 15;
        public float MarginBottom { get; set; } = 15;

        /// <summary>
        /// Finished page tables, one per PDF page.
        /// </summary>
        private List<PdfPTable> _Pages { get; set; } = new();
        /// <summary>
        /// Working tables; a table's number is its index here.
        /// </summary>
        private List<PdfPTable> pTbls = new();
        /// <summary>
        /// Table numbers that were current before each AddTable, popped by CompleteTable.
        /// </summary>
        private Stack<int> _parentTbls = new();
        /// <summary>
        /// A negative number picks the last table added. With three tables, GetTable() returns
        /// index 2, and GetTable(5) or an empty list gives null.
        /// </summary>
        public PdfPTable GetTable(int tblNo = -1)
        {
            if (tblNo <= -1)
            {
                tblNo = pTbls.Count - 1;
            }
            // With no tables there is nothing to return.
            if (tblNo < 0 || pTbls.Count <= tblNo)
            {
                return null;
            }
            return pTbls[tblNo];
        }

        public void AddTable(int[] Cols)
        {
            this.AddTable(Cols, 90);
        }
        /// <summary>
        /// Example: the first AddTable pushes the starting PrintTableNo of 0 and makes table 0
        /// current. A second pushes 0 and makes 1 current, and CompleteTable then pops back to 0.
        /// </summary>
        public void AddTable(int[] Cols, int TblWidthPercentage)
        {
            _parentTbls.Push(this.PrintTableNo);
            pTbls.Add(new PdfPTable(Cols.Length));

            this.PrintTableNo = pTbls.Count - 1;
            // A percentage of 1 or less becomes 90. Cols give relative widths and always match the
            // column count.
            pTbls[this.PrintTableNo].WidthPercentage = TblWidthPercentage <= 1 ? 90 : TblWidthPercentage;
            pTbls[this.PrintTableNo].SetWidths(Cols);
        }

        public void CompleteTable()
        {
            // Steps back to the table that was being filled when this one was added, so nested
            // tables can be filled one after another in a stack-like order.
            PrintTableNo = _parentTbls.Count > 0 ? _parentTbls.Pop() : 0;
            if (PrintTableNo<0) PrintTableNo = 0;
        }

        public Font DefFontStyle { get; set; } = FontFactory.GetFont("Verdana", 9, Font.BOLD);
        /// <summary>
        /// Fixed height used for text cells when Height is not positive.
        /// </summary>
        public int DefRowHeight { get; set; } = 16;

        /// <summary>
        /// PrintTableNo must name an existing table, so AddTable must have run since the last
        /// AddPage.
        /// </summary>
        public void AddCellValue(object Value, CellAlignment Align = CellAlignment.NotSet, int Height = -1,
                                 enmBorder Border = enmBorder.None, Font FontFamily = null, int Colspn = 1,
                                 pValueType ValueType = pValueType.Text, int Rowspn = 1, int Rotate = 0)
        {
            // Spans below 1 become 1, so a span of 0 still takes one column.
            if (Colspn < 1) Colspn = 1;
            if (Rowspn < 1) Rowspn = 1;
            if (PrintTableNo < 0) PrintTableNo = 0;

            // Number, Boolean and DateTime values are drawn as their text.
            if (ValueType == pValueType.Text || ValueType == pValueType.Number || ValueType == pValueType.Boolean || ValueType == pValueType.DateTime)
            {
                if (FontFamily == null) FontFamily = DefFontStyle;
                // The text comes from AllExtension.toString, and a null FontFamily uses
                // DefFontStyle. For borders, Top|Bottom (3) gives 0.3-point top and bottom lines
                // and none at the sides.
                var pdfCell = new PdfPCell(new Phrase(AllExtension.toString(Value), FontFamily))
                {
                    Colspan = Colspn,
                    Rowspan = Rowspn,
                    BorderWidthTop = ((Border & enmBorder.Top) == enmBorder.Top) ? 0.3f : 0,
                    BorderWidthLeft = ((Border & enmBorder.Left) == enmBorder.Left) ? 0.3f : 0,
                    BorderWidthRight = ((Border & enmBorder.Right) == enmBorder.Right) ? 0.3f : 0,
                    BorderWidthBottom = ((Border & enmBorder.Bottom) == enmBorder.Bottom) ? 0.3f : 0,
                    FixedHeight = Height > 0 ? Height : DefRowHeight,
                    Rotation = Rotate,
                    HorizontalAlignment = GetAlignment(Align),
                    VerticalAlignment = GetAlignment(Align, true)
                };
                pTbls[this.PrintTableNo].AddCell(pdfCell);
            }
            else if (ValueType == pValueType.pdfTable || Value is PdfPTable)
            {
                // Reached only when ValueType is none of the four text kinds, so a PdfPTable value
                // is nested here even if ValueType is Image. With ValueType pdfTable, Value must
                // be a PdfPTable or the cast throws.
                var pdfCell = new PdfPCell((PdfPTable)Value)
                {
                    Colspan = Colspn,
                    Rowspan = Rowspn,
                };
                pTbls[this.PrintTableNo].AddCell(pdfCell);
            }
            else if (ValueType == pValueType.Image)
            {
                // An empty image string takes its place as an empty cell of its span.
                var pdfCell = new PdfPCell(AllExtension.toString(Value).Length > 0 ? new PdfPCell(AddImage(AllExtension.toString(Value))) : new PdfPCell(new Phrase("")))
                {
                    // Image cells get span and border bits but no fixed height.
                    Colspan = Colspn,
                    Rowspan = Rowspn,
                    BorderWidthTop = ((Border & enmBorder.Top) == enmBorder.Top) ? 0.3f : 0,
                    BorderWidthLeft = ((Border & enmBorder.Left) == enmBorder.Left) ? 0.3f : 0,
                    BorderWidthRight = ((Border & enmBorder.Right) == enmBorder.Right) ? 0.3f : 0,
                    BorderWidthBottom = ((Border & enmBorder.Bottom) == enmBorder.Bottom) ? 0.3f : 0,
                };
                pTbls[this.PrintTableNo].AddCell(pdfCell);
            }
        }
        /// <summary>
        /// Clearing pTbls and the stack means the next AddTable gets number 0 again.
        /// </summary>
        public void AddPage(PdfPTable tbl)
        {
            _Pages.Add(tbl);
            pTbls.Clear();
            _parentTbls.Clear();
        }

        /// <summary>
        /// NotSet and any Top value give ALIGN_TOP vertically; NotSet and any Left value give
        /// ALIGN_LEFT horizontally. RightMiddle, for example, yields ALIGN_RIGHT and ALIGN_MIDDLE.
        /// </summary>
        private int GetAlignment(CellAlignment alignment, bool Vertical = false)
        {
            if (Vertical)
            {
                if (alignment == CellAlignment.LeftMiddle || alignment == CellAlignment.CenterMiddle ||
                    alignment == CellAlignment.RightMiddle) return Element.ALIGN_MIDDLE;
                else if (alignment == CellAlignment.LeftBottom || alignment == CellAlignment.CenterBottom ||
                         alignment == CellAlignment.RightBottom) return Element.ALIGN_BOTTOM;

                return Element.ALIGN_TOP;
            }
            else
            {
                if (alignment == CellAlignment.CenterTop || alignment == CellAlignment.CenterMiddle ||
                    alignment == CellAlignment.CenterBottom) return Element.ALIGN_CENTER;
                else if (alignment == CellAlignment.RightTop || alignment == CellAlignment.RightMiddle ||
                         alignment == CellAlignment.RightBottom) return Element.ALIGN_RIGHT;
            }
            return Element.ALIGN_LEFT;
        }

        /// <summary>
        /// Decodes base64 into an image; invalid text throws a FormatException.
        /// </summary>
        private PdfPTable AddImage(string base64String)
        {
            return AddLogo(Image.GetInstance(System.Convert.FromBase64String(base64String)));
        }

        /// <summary>
        /// A one-column borderless table holding the image, left aligned, for nesting in a cell.
        /// </summary>
        private PdfPTable AddLogo(Image img)
        {
            int colspan = 1;
            PdfPTable pTbl = new (colspan);

            PdfPCell pdfCell = new (img)
            {
                Colspan = colspan,
                HorizontalAlignment = Element.ALIGN_LEFT,
                Border = 0,
                ExtraParagraphSpace = 0
            };
            pTbl.AddCell(pdfCell);
            pTbl.CompleteRow();

            return pTbl;
        }

        /// <summary>
        /// Start releases its own stream and document, so nothing is held here.
        /// </summary>
        public void Dispose()
        {

        }
    }
}
