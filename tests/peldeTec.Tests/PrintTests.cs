/*
 * Checks the export and print helpers by reading back what they hand to the browser: each test
 * takes the base64 argument of a recorded JavaScript call and opens it again as a workbook, text
 * or PDF. ExcelImportExportTests imports xlsx and CSV rows into typed lists, mapped either by a
 * setting saved in Db or by a given list. ExcelTemplateTests fills saved templates, and
 * PdfPrintTests parses text positions from PDF content streams. GridMenuTests works the sales
 * grid's menu on the example page.
 */
using System.Text;
using Blazored.Toast.Configuration;
using Blazored.Toast.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Components.Forms;
using OfficeOpenXml;
using peldeTec.Controls;
using peldeTec.Controls.Printing;
using peldeTec.Model;
using peldeTec.Pages;
using Sale = peldeTec.Pages.Example.Sale;

namespace peldeTec.Tests
{
    public class ExcelImportExportTests : AppContext
    {
        /// <summary>
        /// One property for each type the import converts: int, string, short, decimal, DateTime
        /// and bool.
        /// </summary>
        public class Row
        {
            public int ID { get; set; }
            public string NAME { get; set; }
            public short QTY { get; set; }
            public decimal PRICE { get; set; }
            public DateTime DAY { get; set; }
            public bool PAID { get; set; }
        }

        /// <summary>
        /// Maps each model property to its header text and its column letter; ID has no entry, so
        /// imports leave it at 0.
        /// </summary>
        private static List<M_XL_SETTING_DET> Mapping() => new()
        {
            new() { COL_NAME = "NAME", XL_COL_NAME = "Name", XL_COL_INDEX = "A" },
            new() { COL_NAME = "QTY", XL_COL_NAME = "Qty", XL_COL_INDEX = "B" },
            new() { COL_NAME = "PRICE", XL_COL_NAME = "Price", XL_COL_INDEX = "C" },
            new() { COL_NAME = "DAY", XL_COL_NAME = "Day", XL_COL_INDEX = "D" },
            new() { COL_NAME = "PAID", XL_COL_NAME = "Paid", XL_COL_INDEX = "E" }
        };

        /// <summary>
        /// Writes each inner array as one sheet row: rows[r][c] goes to the 1-based cell (r + 1, c
        /// + 1), so rows[0][0] lands in A1. The returned stream wraps the saved bytes and starts at
        /// position 0.
        /// </summary>
        private static MemoryStream Workbook(params object[][] rows)
        {
            using var package = new ExcelPackage();
            var sheet = package.Workbook.Worksheets.Add("S");
            for (int r = 0; r < rows.Length; r++)
                for (int c = 0; c < rows[r].Length; c++) sheet.Cells[r + 1, c + 1].Value = rows[r][c];
            return new MemoryStream(package.GetAsByteArray());
        }

        /// <summary>
        /// Both imported rows must arrive in order; PAID true comes from "true" or "1" and false
        /// from "0".
        /// </summary>
        private static void AssertImported(List<Row> rows)
        {
            Assert.Equal(2, rows.Count);
            Assert.Equal("Saw", rows[0].NAME);
            Assert.Equal((short)3, rows[0].QTY);
            Assert.Equal(2.5m, rows[0].PRICE);
            Assert.Equal(new DateTime(2026, 5, 1), rows[0].DAY);
            Assert.True(rows[0].PAID);
            Assert.False(rows[1].PAID);
        }

        [Fact]
        public async Task XlsxRowsMapByTheSavedSettingAndConvertEachType()
        {
            // The detail rows link to setting id 1, the id this insert is expected to get, and
            // store no column letters, so the import has to match by header.
            await Db.UpdateSqlAsync("INSERT INTO M_XL_SETTING(XL_SETTING_NAME, HEADER_ROW) VALUES('Stock', 1)");
            foreach (var det in Mapping())
                await Db.UpdateSqlAsync("INSERT INTO M_XL_SETTING_DET(XL_SET_ID, COL_NAME, XL_COL_NAME) VALUES(1, @COL_NAME, @XL_COL_NAME)", det);
            var rows = new List<Row>();
            // The header has " name " with spaces and "QTY" in capitals, yet both must match Name
            // and Qty, and the unmapped Other column is ignored. The double 2.5 has to become
            // decimal 2.5 and the text 2026-05-01 a DateTime.
            await new swfExcel(Db, "Stock").ImportData_xlsx(Workbook(
                new object[] { " name ", "QTY", "Price", "Day", "Paid", "Other" },
                new object[] { "Saw", 3, 2.5, "2026-05-01", "true", "x" },
                new object[] { "Nail", 40, 0.1, "2026-05-02", "0", "y" }), rows);
            AssertImported(rows);

            // The xlsx and CSV files share a base name in the temp folder; ImportData is expected
            // to read each by its extension with the same saved setting.
            string xlsx = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx"), csv = Path.ChangeExtension(xlsx, ".csv");
            File.WriteAllBytes(xlsx, Workbook(new object[] { "Name", "Qty", "Price", "Day", "Paid" }, new object[] { "Saw", 3, 2.5, "2026-05-01", "1" }, new object[] { "Nail", 40, 0.1, "2026-05-02", "0" }).ToArray());
            File.WriteAllText(csv, "Name,Qty,Price,Day,Paid\r\nSaw,3,2.5,2026-05-01,1\r\nNail,40,0.1,2026-05-02,0");
            foreach (var file in new[] { xlsx, csv })
            {
                rows.Clear();
                await new swfExcel(Db, "Stock").ImportData(file, rows);
                AssertImported(rows);
                File.Delete(file);
            }
        }

        public class Measure
        {
            public string NAME { get; set; }
            public double LENGTH { get; set; }
            public float WEIGHT { get; set; }
        }

        [Fact]
        public async Task DoubleAndFloatColumnsAreFilledAfterTheHeaderRows()
        {
            // This mapping has headers but no column letters.
            var mapping = new List<M_XL_SETTING_DET> { new() { COL_NAME = "NAME", XL_COL_NAME = "Name" }, new() { COL_NAME = "LENGTH", XL_COL_NAME = "Length" }, new() { COL_NAME = "WEIGHT", XL_COL_NAME = "Weight" } };
            var rows = new List<Measure>();
            // The workbook has two header rows, the names and a row of units, so data starts at
            // row 3; the CSV below has only the names row and passes 1.
            await new swfExcel(Db, "").ImportData_xlsx(Workbook(new object[] { "Name", "Length", "Weight" }, new object[] { "", "m", "kg" }, new object[] { "Rod", 2.5, 1.5 }), rows, 2, mapping);
            Assert.Equal(new[] { "Rod 2.5 1.5" }, rows.Select(r => $"{r.NAME} {r.LENGTH} {r.WEIGHT}"));
            rows.Clear();
            await new swfExcel(Db, "").ImportData_csv(new MemoryStream(Encoding.UTF8.GetBytes("Name,Length,Weight\r\nRod,2.5,1.5")), rows, 1, mapping);
            Assert.Equal(new[] { "Rod 2.5 1.5" }, rows.Select(r => $"{r.NAME} {r.LENGTH} {r.WEIGHT}"));
        }

        [Fact]
        public async Task CsvRowsMapByHeaderOrByColumnLetter()
        {
            var rows = new List<Row>();
            string csv = "Name,Qty,Price,Day,Paid\r\nSaw,3,2.5,2026-05-01,1\r\nNail,40,0.1,2026-05-02,0";
            await new swfExcel(Db, "").ImportData_csv(new MemoryStream(Encoding.UTF8.GetBytes(csv)), rows, 1, Mapping());
            AssertImported(rows);

            rows.Clear();
            string noHeader = "Saw,3,2.5,2026-05-01,1\r\nNail,40,0.1,2026-05-02,0";
            // With 0 header rows there is nothing to match by name, so the column letters A to E
            // in Mapping place the values.
            await new swfExcel(Db, "").ImportData_csv(new MemoryStream(Encoding.UTF8.GetBytes(noHeader)), rows, 0, Mapping());
            AssertImported(rows);
        }

        [Fact]
        public async Task WithoutAMappingOrAMatchingHeaderNothingIsImported()
        {
            var rows = new List<Row>();
            // No saved setting is named Missing, so nothing maps and no row is added.
            await new swfExcel(Db, "Missing").ImportData_xlsx(Workbook(new object[] { "Name" }, new object[] { "Saw" }), rows);
            Assert.Empty(rows);
            // With one header row, the headers Foo and Bar match no mapped name, and the column
            // letters in Mapping are not used in their place.
            await new swfExcel(Db, "").ImportData_xlsx(Workbook(new object[] { "Foo", "Bar" }, new object[] { "Saw", 3 }), rows, 1, Mapping());
            Assert.Empty(rows);
        }

        [Fact]
        public void ExportDataDownloadsTheListAsCsv()
        {
            // The name holds a comma and quotes to test CSV quoting; DAY keeps its default.
            var rows = new List<Row> { new() { ID = 1, NAME = "Nail, \"small\"", QTY = 3, PRICE = 2.5m, PAID = true } };
            new swfExcel(Db, "").ExportData(rows, "stock.csv", JSInterop.JSRuntime);
            var call = JSInterop.Invocations["DownloadPDF"].Single();
            Assert.Equal("stock.csv", call.Arguments[0]);
            // The CSV comes back as base64 in the second argument of the DownloadPDF call and is
            // split into lines on Environment.NewLine.
            var lines = Encoding.UTF8.GetString(Convert.FromBase64String((string)call.Arguments[1])).Split(Environment.NewLine);
            // The header is the property names in declaration order, unquoted.
            Assert.Equal("ID,NAME,QTY,PRICE,DAY,PAID", lines[0]);
            // Each value is quoted and inner quotes are doubled, so Nail, "small" becomes "Nail,
            // ""small""". DAY's text isn't compared, so only the start and end of the line are
            // checked.
            Assert.StartsWith("\"1\",\"Nail, \"\"small\"\"\",\"3\",\"2.5\",", lines[1]);
            Assert.EndsWith(",\"True\"", lines[1]);
        }
    }

    public class ExcelTemplateTests : AppContext
    {
        /// <summary>
        /// Positional record whose property order, ID, NAME, ITEM, QTY, is the column order the
        /// template fill uses when no mapping is given.
        /// </summary>
        public record Line(int ID, string NAME, string ITEM, int QTY);

        /// <summary>
        /// Saves a workbook under wwwroot/excel_prints, relative to the working directory, where
        /// the tests expect the exporters to find it by file name.
        /// </summary>
        private static void Template(string name, Action<ExcelWorksheet> fill)
        {
            Directory.CreateDirectory("wwwroot/excel_prints");
            using var package = new ExcelPackage();
            fill(package.Workbook.Worksheets.Add("Sheet1"));
            package.SaveAs(new FileInfo("wwwroot/excel_prints/" + name));
        }

        /// <summary>
        /// Opens the workbook sent in the last excelForPrint call, whose second argument is the
        /// file as base64, and returns its first sheet.
        /// </summary>
        private ExcelWorksheet Downloaded()
        {
            var call = JSInterop.Invocations["excelForPrint"].Last();
            var package = new ExcelPackage(new MemoryStream(Convert.FromBase64String((string)call.Arguments[1])));
            return package.Workbook.Worksheets[0];
        }

        /// <summary>
        /// Joins the text of columns B to E (Range(2, 4) gives 2, 3, 4, 5) of one row with "|" and
        /// trims trailing separators: a blank row gives "", and Drill, 1 with two blanks gives
        /// "Drill|1".
        /// </summary>
        private static string Text(ExcelWorksheet sheet, int row) =>
            string.Join("|", Enumerable.Range(2, 4).Select(c => sheet.Cells[row, c].Text)).TrimEnd('|');

        [Fact]
        public void FillExcelSheetWritesRowsIntoACopyOfTheTemplate()
        {
            Template("fill.xlsx", s => s.Cells["A1"].Value = "Title");
            var lines = new List<Line> { new(1, "Ann", "Saw", 2), new(2, "Bob", "Nail", 5) };
            // Without setting or mapping, rows are written from row 2, column A, in property
            // order, below the template's own title in A1.
            new ExportInExcel().FillExcelSheet(JSInterop.JSRuntime, "fill.xlsx", "Sheet1", lines, null, null);
            var sheet = Downloaded();
            Assert.Equal("Title", sheet.Cells["A1"].Text);
            Assert.Equal(new[] { "1", "Ann", "Saw", "2" }, Enumerable.Range(1, 4).Select(c => sheet.Cells[2, c].Text));
            Assert.Equal("Bob", sheet.Cells[3, 2].Text);
            // The downloaded file name starts with the template name and an underscore.
            Assert.StartsWith("fill.xlsx_", (string)JSInterop.Invocations["excelForPrint"].Last().Arguments[0]);

            // ROW_START 5 moves the rows down, and the mapping sends NAME to column 1 and ITEM to
            // column 3; ID and QTY are unmapped and not written.
            var setting = new M_XL_SETTING { ROW_START = 5, COL_START = 1 };
            var mapping = new List<M_XL_SETTING_DET> { new() { COL_NAME = "ITEM", XL_COL_INDEX = "3" }, new() { COL_NAME = "NAME", XL_COL_INDEX = "1" } };
            new ExportInExcel().FillExcelSheet(JSInterop.JSRuntime, "fill.xlsx", "Sheet1", lines, setting, mapping);
            sheet = Downloaded();
            Assert.Equal(new[] { "Ann", "", "Saw", "" }, Enumerable.Range(1, 4).Select(c => sheet.Cells[5, c].Text));
            Assert.Equal("Bob", sheet.Cells[6, 1].Text);
        }

        [Fact]
        public void PrintExcelFillsABlockPerRecordGroupWithCopiesAndPageBreaks()
        {
            // Template for grouped printing: D1 holds $COPY, row 2 the header placeholders, rows 3
            // and 4 two detail rows marked $SKIP in column A, and row 5 $NEXT, making a block of
            // rows 2 to 5. #NONE# names no property.
            Template("inv.xlsx", s =>
            {
                s.Cells["D1"].Value = "$COPY";
                s.Cells["B2"].Value = "Invoice #ID#"; s.Cells["C2"].Value = "#NAME# #NONE#";
                s.Cells["A3"].Value = "$SKIP"; s.Cells["B3"].Value = "#ITEM#"; s.Cells["C3"].Value = "#QTY#";
                s.Cells["A4"].Value = "$SKIP"; s.Cells["B4"].Value = "#ITEM#"; s.Cells["C4"].Value = "#QTY#";
                s.Cells["A5"].Value = "$NEXT";
            });
            // Grouped by ID, group 1 has two lines and groups 2 and 3 have one each.
            var lines = new List<Line> { new(1, "Ann", "Saw", 2), new(1, "Ann", "Nail", 50), new(2, "Bob", "Drill", 1), new(3, "Cy", "Tape", 4) };
            // With 2 as the last argument each block is expected to appear twice side by side,
            // columns B and C repeated in D and E, and the unknown #NONE# to print as ?.
            SwfExcelPrint.PrintExcel(JSInterop.JSRuntime, "inv.xlsx", lines, "ID", "7", 2);
            Assert.StartsWith("SWF7000TS", (string)JSInterop.Invocations["excelForPrint"].Last().Arguments[0]);
            var sheet = Downloaded();
            // Blocks are four rows tall: group 1 fills rows 2 to 4, group 2 starts at row 6 and
            // group 3 at row 10.
            Assert.Equal("Invoice 1|Ann ?|Invoice 1|Ann ?", Text(sheet, 2));
            Assert.Equal("Saw|2|Saw|2", Text(sheet, 3));
            Assert.Equal("Nail|50|Nail|50", Text(sheet, 4));
            Assert.Equal("Invoice 2|Bob ?|Invoice 2|Bob ?", Text(sheet, 6));
            Assert.Equal("Drill|1|Drill|1", Text(sheet, 7));
            // Group 2 has one line, so its second detail row, row 8, stays blank.
            Assert.Equal("", Text(sheet, 8));
            Assert.Equal("Invoice 3|Cy ?|Invoice 3|Cy ?", Text(sheet, 10));
            // The only page break is at row 9, after the second block. The marker column A and the
            // $COPY row 1 end hidden, and no extra sheet is left.
            Assert.Equal(new[] { 9 }, Enumerable.Range(1, 14).Where(r => sheet.Row(r).PageBreak));
            Assert.True(sheet.Column(1).Hidden);
            Assert.True(sheet.Row(1).Hidden);
            Assert.Single(sheet.Workbook.Worksheets);
        }

        [Fact]
        public void PrintExcelContinuesAGroupLongerThanItsBlock()
        {
            Template("long.xlsx", s =>
            {
                // One detail row per block, so a group with two lines has to run on into a second
                // block.
                s.Cells["B2"].Value = "#NAME#"; s.Cells["E2"].Value = "p";
                s.Cells["A3"].Value = "$SKIP"; s.Cells["B3"].Value = "#ITEM#";
                s.Cells["A4"].Value = "$NEXT";
            });
            var lines = new List<Line> { new(1, "Ann", "Saw", 2), new(1, "Ann", "Nail", 50) };
            SwfExcelPrint.PrintExcel(JSInterop.JSRuntime, "long.xlsx", lines, "ID");
            var sheet = Downloaded();
            // Ann and Saw fill the first block, row 4 is its $NEXT row, and the next block repeats
            // Ann with Nail.
            Assert.Equal(new[] { "Ann", "Saw", "", "Ann", "Nail" }, Enumerable.Range(2, 5).Select(r => sheet.Cells[r, 2].Text));
            // The $NEXT row of the overflowing block shows Continue... in column C and carries a
            // page break.
            Assert.Equal("Continue...", sheet.Cells[4, 3].Text);
            Assert.True(sheet.Row(4).PageBreak);
        }
    }

    public class PdfPrintTests : AppContext
    {
        /// <summary>
        /// The texts that a PDF page draws, each with the x and y of its text matrix.
        /// </summary>
        private static List<(string Text, float X, float Y)> Texts(byte[] pdf, int page) =>
            System.Text.RegularExpressions.Regex.Matches(Encoding.Latin1.GetString(new iTextSharp.text.pdf.PdfReader(pdf).GetPageContent(page)),
                @"1 0 0 1 (\S+) (\S+) Tm\s*/\S+ \S+ Tf\s*\(((?:\\.|[^\\)])*)\)Tj")
            .Select(m => (m.Groups[3].Value, float.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture), float.Parse(m.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture))).ToList();

        /// <summary>
        /// Decodes the PDF sent in the DownloadPDF invocation at index call, counted from 0.
        /// </summary>
        private byte[] Downloaded(int call = 0) => Convert.FromBase64String((string)JSInterop.Invocations["DownloadPDF"][call].Arguments[1]);

        [Fact]
        public void PrintSourceDrawsItsCaptionsAndRowsAndCellsWithoutAFontTakeTheSourceFont()
        {
            // An A5 page with margins, two titled columns of width 200 and 100, and three rows:
            // plain cells, one cell spanning both columns with its own Courier font, and an image
            // cell with no value beside Nail.
            var source = new PrintSource { PrintPageNo = true };
            source.SetPage(iTextSharp.text.PageSize.A5, 10, 10, 30, 30);
            source.AddColumn("Item", 200);
            source.AddColumn("Qty", 100, hAlignment.Right);
            source.AddRow(new List<pCell> { new() { Value = "Saw" }, new() { Value = "2", HAlignment = hAlignment.Right } });
            source.AddRow(new List<pCell> { new() { Value = "Both", ColSpan = 2, FontStyle = iTextSharp.text.FontFactory.GetFont("Courier", 12) } });
            source.AddRow(new List<pCell> { new() { ValueType = pValueType.Image, Value = "" }, new() { Value = "Nail" } });
            source.GeneratePDF(JSInterop.JSRuntime, "stock.pdf");
            Assert.Equal("stock.pdf", JSInterop.Invocations["DownloadPDF"].Single().Arguments[0]);
            var reader = new iTextSharp.text.pdf.PdfReader(Downloaded());
            Assert.Equal(iTextSharp.text.PageSize.A5.Width, reader.GetPageSize(1).Width);
            // Texts are keyed by their string with the first occurrence kept, so repeated texts
            // don't break the lookup.
            var texts = Texts(Downloaded(), 1).GroupBy(t => t.Text).ToDictionary(g => g.Key, g => g.First());
            Assert.Contains("Both", texts.Keys);
            Assert.Contains("Page no : 1", texts.Keys);
            // PDF y grows upward, so the column caption must sit above the first row. The same x
            // puts Saw under Item, and the same y puts both captions on one line.
            Assert.True(texts["Item"].Y > texts["Saw"].Y);
            Assert.Equal(texts["Item"].X, texts["Saw"].X);
            Assert.Equal(texts["Qty"].Y, texts["Item"].Y);
            // Nail is expected in the second column, more than 100 points right of Saw, even with
            // an empty image cell before it.
            Assert.True(texts["Nail"].X > texts["Saw"].X + 100);

            // Generating again from the same source must give the same texts, so generation
            // neither adds to nor uses up the rows; texts starting with Generate are left out of
            // the comparison.
            source.GeneratePDF(JSInterop.JSRuntime, "stock.pdf");
            Assert.Equal(Texts(Downloaded(), 1).Select(t => t.Text).Where(t => !t.StartsWith("Generate")), Texts(Downloaded(1), 1).Select(t => t.Text).Where(t => !t.StartsWith("Generate")));
        }

        [Fact]
        public void PageNumberBlocksSitInTheMarginsAndLandscapeTurnsThePage()
        {
            var source = new PrintSource { PrintPageNo = true };
            // Landscape turns A4, so the rotated page width equals A4's height.
            source.SetPage(iTextSharp.text.PageSize.A4, Landscape: true);
            source.AddColumn("Item", 200);
            // Eighty rows spread the table over several pages, and each page is checked below.
            for (int i = 1; i <= 80; i++) source.AddRow(new List<pCell> { new() { Value = "Widget " + i } });
            source.GeneratePDF(JSInterop.JSRuntime);
            var reader = new iTextSharp.text.pdf.PdfReader(Downloaded());
            Assert.Equal(iTextSharp.text.PageSize.A4.Height, reader.GetPageSizeWithRotation(1).Width);
            for (int page = 1; page <= reader.NumberOfPages; page++)
            {
                var texts = Texts(Downloaded(), page);
                // Page number and Generate texts form the blocks; y above 300 is taken as the
                // header block and y below 300 as the footer block.
                var blocks = texts.Where(t => t.Text.StartsWith("Page no") || t.Text.StartsWith("Generate")).Select(t => t.Y).ToList();
                var body = texts.Where(t => t.Text.StartsWith("Widget") || t.Text == "Item").Select(t => t.Y).ToList();
                // The header must clear the highest table text by more than 11 points, and the
                // footer must sit more than 10 points below the lowest.
                Assert.True(blocks.Where(y => y > 300).Min() - body.Max() > 11, "header block over the table on page " + page);
                Assert.True(body.Min() - blocks.Where(y => y < 300).Max() > 10, "footer block over the table on page " + page);
                // Drawn before the table, the footer's white background leaves the table's bottom border whole.
                Assert.True(texts.FindIndex(t => t.Y < 300) < texts.FindIndex(t => t.Text.StartsWith("Widget")), "footer block drawn over the table on page " + page);
            }
        }

        [Fact]
        public void ValbemexPrintSendsItsPagesToThePrintDialog()
        {
            // Tables are built one at a time. AddTable opens a table with relative column widths,
            // cells fill it left to right, and GetTable returns the open table before
            // CompleteTable closes it and work returns to the enclosing table. A closed inner
            // table is then placed as a pdfTable cell.
            var print = new valbemexPrint();
            print.AddTable(new[] { 1, 1 });
            print.AddCellValue("Outer", CellAlignment.CenterMiddle, Colspn: 2, Border: enmBorder.All);
            print.AddTable(new[] { 1 }, 50);
            print.AddCellValue("Inner");
            var inner = print.GetTable();
            print.CompleteTable();
            print.AddCellValue(inner, ValueType: pValueType.pdfTable, Colspn: 2);
            print.AddTable(new[] { 1 }, 50);
            print.AddCellValue("Second");
            var second = print.GetTable();
            print.CompleteTable();
            print.AddCellValue(second, ValueType: pValueType.pdfTable, Colspn: 2);
            print.AddCellValue("After");
            print.AddCellValue("Beside");
            // GetTable(0) is the outermost table, and AddPage puts it on a page of its own.
            print.AddPage(print.GetTable(0));
            print.AddTable(new[] { 1, 1 });
            print.AddCellValue("Left");
            print.AddCellValue("Right");
            // On the second page the empty image cell still takes the left column, so Under falls
            // right. The number 5 then goes left, the null date takes the right cell, and Last
            // goes left.
            print.AddCellValue("", ValueType: pValueType.Image);
            print.AddCellValue("Under");
            print.AddCellValue(5, ValueType: pValueType.Number);
            print.AddCellValue(null, ValueType: pValueType.DateTime);
            print.AddCellValue("Last");
            print.AddCellValue("End");
            print.AddPage(print.GetTable(0));
            // Start sends the document to the PrintPDF call as swift.pdf rather than to
            // DownloadPDF.
            print.Start(JSInterop.JSRuntime);
            var call = JSInterop.Invocations["PrintPDF"].Single();
            Assert.Equal("swift.pdf", call.Arguments[0]);
            byte[] pdf = Convert.FromBase64String((string)call.Arguments[1]);
            Assert.Equal(2, new iTextSharp.text.pdf.PdfReader(pdf).NumberOfPages);
            // ToDictionary needs every text on the page to be unique; the expected keys list the
            // nested tables' texts in draw order inside the outer one.
            var first = Texts(pdf, 1).ToDictionary(t => t.Text);
            Assert.Equal(new[] { "Outer", "Inner", "Second", "After", "Beside" }, first.Keys);
            Assert.Equal(first["After"].Y, first["Beside"].Y);
            var cells = Texts(pdf, 2).ToDictionary(t => t.Text);
            Assert.Equal(cells["Right"].X, cells["Under"].X);
            Assert.Equal(cells["Left"].X, cells["5"].X);
            Assert.Equal(cells["Left"].X, cells["Last"].X);
        }
    }

    public class GridMenuTests : AppContext
    {
        /// <summary>
        /// Renders the example page and opens the sales grid's menu through its three-dots icon.
        /// </summary>
        private IRenderedComponent<Example> OpenMenu()
        {
            var page = Render<Example>();
            page.Find("#grdSales i.bi-three-dots-vertical").Click();
            return page;
        }

        /// <summary>
        /// Clicks the first button whose text contains the given words.
        /// </summary>
        private static void Click(IRenderedComponent<Example> page, string text) => page.FindAll("button").First(b => b.TextContent.Contains(text)).Click();

        [Fact]
        public void ExcelExportAndPrintHandTheWholeGridToTheBrowser()
        {
            var page = OpenMenu();
            // Registers the exceller call with the grid's id and completes it, so the export's
            // JavaScript call returns.
            JSInterop.SetupVoid("exceller", "grdSales").SetVoidResult();
            Click(page, "Excel Export");
            page.WaitForAssertion(() => Assert.Single(JSInterop.Invocations["exceller"]));
            // The menu is opened again before Print, which is expected to pass the grid id to
            // printData.
            page.Find("#grdSales i.bi-three-dots-vertical").Click();
            Click(page, "Print");
            page.WaitForAssertion(() => Assert.Equal("grdSales", JSInterop.Invocations["printData"].Single().Arguments[0]));
        }

        [Fact]
        public void ExcelImportAddsTheRowsWhoseHeadersAreTheCaptions()
        {
            using var package = new ExcelPackage();
            var sheet = package.Workbook.Worksheets.Add("S");
            // The headers Item and Price_Sale are the grid's captions, so the row is expected to
            // be added with 11.5 shown as 11.50.
            sheet.Cells["A1"].Value = "Item"; sheet.Cells["B1"].Value = "Price_Sale";
            sheet.Cells["A2"].Value = "Imported"; sheet.Cells["B2"].Value = 11.5;
            var page = OpenMenu();
            page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(package.GetAsByteArray(), "sales.xlsx"));
            page.WaitForAssertion(() => Assert.Contains("Imported", page.Find("#grdSales").TextContent));
            Assert.Contains("11.50", page.Find("#grdSales").TextContent);

            // Listens on the concrete ToastService to record the level of each toast shown.
            var shown = new List<ToastLevel>();
            ((ToastService)Services.GetRequiredService<IToastService>()).OnShow += (level, message, settings) => shown.Add(level);
            page.Find("#grdSales i.bi-three-dots-vertical").Click();
            // A 600000-byte file of zeros is expected to bring up one error toast and no other
            // toast.
            page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(new byte[600000], "big.xlsx"));
            page.WaitForAssertion(() => Assert.Equal(new[] { ToastLevel.Error }, shown));
        }
    }
}
