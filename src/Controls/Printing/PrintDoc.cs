/*
 * Turns a PrintSource into PDF bytes with iTextSharp. Report opens a Document over a new
 * MemoryStream and sizes a PdfPTable from the source's columns. It then calls ReportBody, which
 * adds the header row and each data row cell by cell, and finally adds the table, closes the
 * document and returns the stream's bytes. The writer, document, table, stream and row cursor are
 * fields that Report sets before ReportBody reads them, so ReportBody depends on that setup. When
 * page numbers or the date are wanted, a docFooter page event draws them in the enlarged margins.
 */
using iTextSharp.text.pdf;
using iTextSharp.text;
using System.IO;
using System;
using Image = iTextSharp.text.Image;

namespace peldeTec.Controls.Printing
{
/// <summary>
/// Renders a PrintSource into one PDF table; each Report call starts its stream and row cursor
/// afresh.
/// </summary>
public class PrintDoc
    {
        /// <summary>
        /// Page size and margins in points; PrintSource.SetPage writes these before Report reads
        /// them.
        /// </summary>
        public Rectangle PrintPageSize { get; set; } = PageSize.A4;
        public float MarginLeft { get; set; } = 5;
        public float MarginRight { get; set; } = 5;
        public float MarginTop { get; set; } = 5;
        public float MarginBottom { get; set; } = 5;

        public Font FontStyle { get => _fontStyle; set => _fontStyle = value; }

        /// <summary>
        /// Report replaces this with a table of one column per source column.
        /// </summary>
        PdfPTable _pdfTable = new(1);
        private Font _fontStyle = FontFactory.GetFont("Tahoma", 8, Font.BOLD);
        private MemoryStream _ms = new ();
        /// <summary>
        /// _rowNo is the index in ReportBody's combined list (header plus rows) of the next row to
        /// add; Report resets it to 0.
        /// </summary>
        private int _maxColumn, _rowNo;
        private PdfWriter _opdfWriter;
        private Document _doc;
        private PdfPCell _pdfCell;

        PrintSource _pSrc;

        /// <summary>
        /// Each call builds a new stream, document and table, so one PrintDoc can render several
        /// times.
        /// </summary>
        public byte[] Report(PrintSource Source)
        {
            _pSrc = Source;
            _ms = new();
            _rowNo = 0;
            // docFooter's blocks (two rows of 12pt) take room in the top and bottom margins.
            float blockRoom = _pSrc.PrintPageNo || _pSrc.PrintGenerateDate ? 25 : 0;

            // Example: margins of 5 with PrintPageNo set give top and bottom margins of 30, and
            // left and right stay 5.
            _doc = new Document(PrintPageSize, MarginLeft, MarginRight, MarginTop + blockRoom, MarginBottom + blockRoom);
            // The writer is bound to _ms, and the page event is attached before Open so the first
            // page also gets its blocks.
            _opdfWriter = PdfWriter.GetInstance(_doc, _ms);
            if (_pSrc.PrintPageNo || _pSrc.PrintGenerateDate) _opdfWriter.PageEvent = new docFooter();
            _doc.Open();

            _maxColumn = _pSrc.Columns.Count;
            // Widths are relative. Columns of width 100, 100 and 200 get 25%, 25% and 50% of the
            // table width.
            _pdfTable = new PdfPTable(_maxColumn);

            var w = new float[_maxColumn];
            for (int i=0;i<_pSrc.Columns.Count;i++)
            {
                w[i] = _pSrc.Columns[i].Width;
            }
            _pdfTable.SetWidths(w);

            ReportBody();
            // The table is added whole, and iText splits it across pages; with HeaderRows set, the
            // first row repeats at the top of each page.
            _doc.Add(_pdfTable);
            _doc.Close();

            // MemoryStream.ToArray still returns the data after the stream has been closed.
            byte[] bytes = _ms.ToArray();

            return bytes;
        }

        /// <summary>
        /// Decodes base64 into an image; text that is not valid base64 makes Convert throw a
        /// FormatException.
        /// </summary>
        private PdfPTable AddLogo(string base64String)
        {
            return AddLogo(Image.GetInstance(System.Convert.FromBase64String(base64String)));
        }

        /// <summary>
        /// Wraps the image in a one-column borderless table so it can sit inside another cell.
        /// </summary>
        private PdfPTable AddLogo(Image img)
        {
            int colspan = 1;
            PdfPTable pTbl = new PdfPTable(colspan);

            _pdfCell = new PdfPCell(img) {
                             Colspan = colspan,
                             HorizontalAlignment = Element.ALIGN_LEFT,
                             Border = 0,
                             ExtraParagraphSpace =0
                           };
            pTbl.AddCell(_pdfCell);                     
                
            pTbl.CompleteRow();

            return pTbl;
        }

        private void ReportBody()
        {
            // This font is set here but cells use their own FontStyle; a cell with none takes the
            // source's Font.
            _fontStyle = FontFactory.GetFont("Tahoma", 14, Font.BOLD);

            // The captions from AddColumn come first, as a header row repeated on each page.
            var rows = new List<PrintRow>(_pSrc.Rows);
            // pCells stays null until AddColumn is first called, so a source with no AddColumn
            // calls prints no header row.
            if (_pSrc._headerRow.pCells != null)
            {
                rows.Insert(0, _pSrc._headerRow);
                _pdfTable.HeaderRows = 1;
            }
            for (int i = _rowNo; i < rows.Count; i++)
            {
                // AddRow stores each list as given, so every row needs a non-null pCells here.
                foreach (pCell c in rows[i].pCells)
                {
                    if (c.ValueType==pValueType.Image)
                    {
                        // An empty image value takes its place as an empty cell of its span.
                        _pdfCell = new PdfPCell(c.Value.Length > 0 ? new PdfPCell(AddLogo(c.Value)) : new PdfPCell(new Phrase(""))){
                                                      // Image cells take only span and border from the
                                                      // pCell.
                                                      Colspan = c.ColSpan,
                                                         Border = c.Border};
                        _pdfTable.AddCell(_pdfCell);
                        
                    } else
                    {
                        // The enum casts line up with iText's constants: hAlignment 0, 1 and 2 are
                        // ALIGN_LEFT, CENTER and RIGHT, and vAlignment 4, 5 and 6 are ALIGN_TOP,
                        // MIDDLE and BOTTOM.
                        _pdfCell = new PdfPCell(new Phrase(c.Value, c.FontStyle ?? _pSrc.Font)) {
                                                       Colspan = c.ColSpan,
                                                           Rowspan = c.RowSpan,
                                                      HorizontalAlignment = (int)c.HAlignment,
                                                         VerticalAlignment = (int)c.VAlignment,
                                                           BackgroundColor = c.BackColor,
                                                      ExtraParagraphSpace = 0 };
                        _pdfTable.AddCell(_pdfCell);
                    }
                }
                // CompleteRow fills any columns the row's cells left empty with default cells, so
                // a short row does not run into the next one.
                _pdfTable.CompleteRow();
                _rowNo++;
            }

        }
    }
}
