/*
 * Reads back the Excel and PDF bytes that ExportToExcel and ExportToPdf return, using EPPlus and
 * iTextSharp, and drives the Example grid's PDF export end to end through bUnit's JS interop. The
 * shared table mixes a cell spanning two columns, plain values and a null, so merges, layout and
 * empty cells are all exercised. Excel positions follow a fixed layout: three merged rows on top,
 * the header on row 4 and data from row 5.
 */
using System.Text;
using System.Text.RegularExpressions;
using iTextSharp.text.pdf;
using OfficeOpenXml;
using peldeTec.Pages;
using static peldeTec.ExportImportService;

namespace peldeTec.Tests
{
    public class ExportTests : AppContext
    {
        /// <summary>
        /// The first data row is "Both" over No and Item plus "x" under Price; each row after it
        /// holds i, "Item i" and an empty Price.
        /// </summary>
        private static TableData Table(int rows)
        {
            var table = new TableData { Headers = new() { "No", "Item", "Price" } };
            table.Rows.Add(new List<object> { new CellData { Value = "Both", ColSpan = 2 }, "x" });
            for (int i = 1; i <= rows; i++) table.Rows.Add(new List<object> { i, "Item " + i, null });
            return table;
        }

        /// <summary>
        /// The text that a PDF page shows, from the string literals of its content.
        /// </summary>
        private static string PageText(byte[] pdf, int page)
        {
            // Latin-1 keeps each byte as one character; the text inside every parenthesised string
            // is then joined with escapes kept as written, so texts drawn apart run together, as
            // in "NoItemPrice".
            string content = Encoding.Latin1.GetString(new PdfReader(pdf).GetPageContent(page));
            return string.Concat(Regex.Matches(content, @"\(((?:\\.|[^\\)])*)\)").Select(m => m.Groups[1].Value));
        }

        [Fact]
        public void ExcelHasTheTitleRowsHeaderAndRowsWithSpansMerged()
        {
            using var package = new ExcelPackage(new MemoryStream(ExportToExcel("Sales Report", Table(2))));
            var sheet = package.Workbook.Worksheets[0];
            // Spaces in the title become underscores in the sheet name.
            Assert.Equal("Sales_Report", sheet.Name);
            Assert.Equal("Sales Report", sheet.Cells[2, 1].Text);
            Assert.StartsWith("Generated On:", sheet.Cells[3, 1].Text);
            Assert.Equal("Price", sheet.Cells[4, 3].Text);
            // The three top rows merge across all three columns and the spanning cell covers
            // A5:B5, so x lands in C5; item 1 is on row 6 and item 2 on row 7, where the null
            // Price shows as empty text yet still gets a border.
            Assert.Equal(new[] { "A1:C1", "A2:C2", "A3:C3", "A5:B5" }, sheet.MergedCells.ToList());
            Assert.Equal("Both", sheet.Cells[5, 1].Text);
            Assert.Equal("x", sheet.Cells[5, 3].Text);
            Assert.Equal(new[] { "2", "Item 2", "" }, new[] { sheet.Cells[7, 1].Text, sheet.Cells[7, 2].Text, sheet.Cells[7, 3].Text });
            Assert.Equal(OfficeOpenXml.Style.ExcelBorderStyle.Thin, sheet.Cells[7, 3].Style.Border.Bottom.Style);
        }

        [Fact]
        public void ExcelCellsUnderARowSpanMoveRight()
        {
            var table = new TableData { Headers = new() { "A", "B", "C" } };
            table.Rows.Add(new List<object> { new CellData { Value = "Down", RowSpan = 2 }, "a", "b" });
            table.Rows.Add(new List<object> { "c", "d" });
            using var package = new ExcelPackage(new MemoryStream(ExportToExcel("T", table)));
            var sheet = package.Workbook.Worksheets[0];
            // A6, under the row span, stays empty, and the second row's c and d move right to B6
            // and C6.
            Assert.Contains("A5:A6", sheet.MergedCells.ToList());
            Assert.Equal(new[] { "", "c", "d" }, new[] { sheet.Cells[6, 1].Text, sheet.Cells[6, 2].Text, sheet.Cells[6, 3].Text });
        }

        [Fact]
        public void PdfRepeatsTheHeaderOnEachPageAndNumbersThePages()
        {
            // Sixty rows plus the spanning row overflow one A4 page, so the second page repeats
            // the title and header, and each page carries "Page n of 2".
            byte[] pdf = ExportToPdf("Sales Report", Table(60));
            var reader = new PdfReader(pdf);
            Assert.Equal(2, reader.NumberOfPages);
            Assert.Equal(iTextSharp.text.PageSize.A4.Width, reader.GetPageSize(1).Width);
            string first = PageText(pdf, 1), second = PageText(pdf, 2);
            Assert.Contains("Page 1 of 2", first);
            Assert.Contains("Page 2 of 2", second);
            Assert.Contains("Sales Report", second);
            Assert.Contains("NoItemPrice", second);
            Assert.Contains("Both", first);
            Assert.Contains("Item 60", second);
        }

        [Fact]
        public void PdfOfOnePageCountsOnePage()
        {
            // The page total is known on the single page as well.
            byte[] pdf = ExportToPdf("Short", Table(1));
            Assert.Equal(1, new PdfReader(pdf).NumberOfPages);
            Assert.Contains("Page 1 of 1", PageText(pdf, 1));
        }

        [Fact]
        public void GridPdfExportDrawsEveryRowAndDownloadsThem()
        {
            // The getTableData call is left unanswered so the grid can be checked in the middle of
            // the export.
            var tableData = JSInterop.Setup<TableData>("getTableData", "grdSales");
            var page = Render<Example>();
            page.Find("#grdSales i.bi-three-dots-vertical").Click();
            page.FindAll("button").First(b => b.TextContent.Contains("PDF Export")).Click();
            // While waiting, the grid draws all its rows, 12 rather than the 2 it shows otherwise.
            page.WaitForAssertion(() => Assert.Equal(12, page.FindAll("#grdSales > tbody > tr.clickable").Count));
            Assert.Contains("Y", page.FindAll("#grdSales > tbody > tr.clickable")[1].TextContent);
            // Answering the call lets the export finish; the PDF is built from this answer rather
            // than the drawn rows, hence Item 11, and the grid returns to 2 rows with its menu
            // closed.
            tableData.SetResult(new TableData { Headers = new() { "No", "Item" }, Rows = new() { new() { "11", "Item 11" } } });
            page.WaitForState(() => JSInterop.Invocations["downloadFile"].Count > 0);
            Assert.Equal(2, page.FindAll("#grdSales > tbody > tr.clickable").Count);
            Assert.DoesNotContain(page.FindAll("button"), b => b.TextContent.Contains("PDF Export"));
            var download = JSInterop.Invocations["downloadFile"][0];
            // downloadFile receives "Sales.pdf", the MIME type and the PDF as base64 text.
            Assert.Equal("Sales.pdf", download.Arguments[0]);
            Assert.Equal("application/pdf", download.Arguments[1]);
            byte[] pdf = Convert.FromBase64String((string)download.Arguments[2]);
            Assert.Contains("Item 11", PageText(pdf, 1));
        }
    }
}
