/*
 * Gathers what a table report needs: page setup, columns, rows, a default font and flags for page
 * numbers and date. GeneratePDF hands the object to its own PrintDoc and passes the resulting PDF,
 * base64-encoded, to the browser function DownloadPDF. AddColumn records each column and a
 * matching grey header cell, and AddRow appends data rows. The page settings live on the held
 * PrintDoc, so SetPage affects every later GeneratePDF.
 */
using iTextSharp.text;
using Microsoft.JSInterop;
using System.Collections.Generic;

namespace peldeTec.Controls.Printing
{    
    public class PrintSource
    {
        /// <summary>
        /// Holds the page size and margins between calls; SetPage writes them here.
        /// </summary>
        private PrintDoc print = new ();
        /// <summary>
        /// Landscape turns the page size.
        /// </summary>
        public void SetPage(Rectangle PrintPageSize, float MarginLeft = 5, float MarginRight =5, float MarginTop=5, float MarginBottom=5, bool Landscape=false)
        {
            // Rotate swaps width and height, so A4 at 595 by 842 points becomes 842 by 595.
            print.PrintPageSize = Landscape ? PrintPageSize.Rotate() : PrintPageSize;
            print.MarginLeft = MarginLeft;
            print.MarginRight = MarginRight;
            print.MarginTop = MarginTop;
            print.MarginBottom = MarginBottom;
        }
        public bool PrintGenerateDate { get; set; }
        /// <summary>
        /// Setting either flag makes Report widen the top and bottom margins by 25 and attach the
        /// page blocks.
        /// </summary>
        public bool PrintPageNo { get; set; }

        /// <summary>
        /// The column count fixes the table's column count; the Width values are relative shares.
        /// </summary>
        public List<pColumn> Columns { get; set; } = new List<pColumn>();
        public List<PrintRow> Rows { get; set; } = new List<PrintRow>();

        /// <summary>
        /// Fallback font for text cells whose FontStyle is null.
        /// </summary>
        public Font Font { get; set; } = FontFactory.GetFont("Tahoma", 9, Font.BOLD);
        public int Border { get; set; } = 1;

        /// <summary>
        /// Report runs synchronously; the InvokeAsync task is not awaited, so the method returns
        /// before the browser call completes.
        /// </summary>
        public void GeneratePDF(IJSRuntime js, string fileName= "valbemexPrint.pdf")
        {
            js.InvokeAsync<PrintSource>("DownloadPDF",fileName, System.Convert.ToBase64String(print.Report(this)));
        }

        /// <summary>
        /// Internal so PrintDoc can read it; pCells is created on the first AddColumn.
        /// </summary>
        internal PrintRow _headerRow= new PrintRow();

        /// <summary>
        /// Keeps a grey header cell for each column, which Report draws above the rows.
        /// </summary>
        public void AddColumn(string value = "", int width = 100, hAlignment HAlign = hAlignment.Left, vAlignment VAlign = vAlignment.Middle, int colSpan = 1, int border = 0)
        {
           Columns.Add(new pColumn() { Value = value, Width = width, HAlignment = HAlign, VAlignment = VAlign, ColSpan = colSpan, Border = border, 
                                         ValueType = pValueType.Text, BackColor=BaseColor.White });
           
            if (_headerRow.pCells==null) _headerRow.pCells = new List<pCell>();
            _headerRow.pCells.Add(new pCell() {Value = value, Width = width, HAlignment = HAlign, VAlignment = VAlign, ColSpan = colSpan, Border = border,
                                        ValueType = pValueType.Text, BackColor=BaseColor.Gray  });
        }
        /// <summary>
        /// The list is stored by reference, so later changes to it show in the next PDF.
        /// </summary>
        public void AddRow(List<pCell> cells)
        {
            PrintRow row = new PrintRow
            {
                pCells = cells
            };
            Rows.Add(row);
        }
    }
    public class PrintRow
    {
        public List<pCell> pCells { get; set; }
    }
    /// <summary>
    /// Shared shape for columns and cells: text, relative width, alignment, spans, value kind,
    /// border, colours and font.
    /// </summary>
    public class pColumn
    {
        public string Value { get; set; } = "";
        public int Width { get; set; } = 100;
        public hAlignment HAlignment { get; set; }
        public vAlignment VAlignment { get; set; } = vAlignment.Middle;
        public int ColSpan { get; set; } = 1;
        public int RowSpan { get; set; } = 1;
        public pValueType ValueType { get; set; }
        public int Border { get; set; }
        public BaseColor BackColor { get; set; } = BaseColor.White;
        public BaseColor FontColor { get; set; } = BaseColor.Black;
        public Font FontStyle { get; set; }
    }
    /// <summary>
    /// Adds no members; a cell has the same properties as a column.
    /// </summary>
    public class pCell : pColumn
    {

    }

}
