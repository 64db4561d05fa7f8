/*
 * Builds Excel and PDF report files as byte arrays from a list of headers and rows of cells. Both
 * export methods first pass the table through NormalizeTableData, so every cell they lay out is a
 * CellData with text and row and column spans. ExportToExcel writes three title rows, a header row
 * and the data with EPPlus, merging spanned ranges itself, while ExportToPdf builds an A4 QuestPDF
 * document whose table places the spanned cells. The number of headers sets the column count in
 * both outputs.
 */
using OfficeOpenXml;
using OfficeOpenXml.Style;
using QuestPDF.Fluent;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace peldeTec
{
    public class ExportImportService
    {
        /// <summary>
        /// Input to both exports: Rows may hold CellData, strings or any other objects, which
        /// NormalizeTableData turns into CellData.
        /// </summary>
        public class TableData
        {
            public List<string> Headers { get; set; } = new();
            public List<List<object>> Rows { get; set; } = new();
        }

        /// <summary>
        /// One table cell; RowSpan and ColSpan count the rows and columns it covers, starting at 1
        /// for a plain cell.
        /// </summary>
        public class CellData
        {
            public string Value { get; set; } = string.Empty;
            public uint RowSpan { get; set; } = 1;
            public uint ColSpan { get; set; } = 1;
        }

        /// <summary>
        /// Returns a new TableData that shares the Headers list with the input and holds each row
        /// rebuilt so that every cell is a CellData.
        /// </summary>
        private static TableData NormalizeTableData(TableData input)
        {
            var result = new TableData
            {
                Headers = input.Headers
            };

            foreach (var row in input.Rows)
            {
                var normalizedRow = new List<object>();

                foreach (var cell in row)
                {
                    switch (cell)
                    {
                        // An existing CellData is kept as the same object, so its spans pass
                        // through unchanged.
                        case CellData cd:
                            normalizedRow.Add(cd);
                            break;

                        case string s:
                            normalizedRow.Add(new CellData
                            {
                                Value = s
                            });
                            break;

                        // Other values use their ToString text and a null cell becomes an empty
                        // string, all with spans of 1.
                        default:
                            normalizedRow.Add(new CellData
                            {
                                Value = cell?.ToString() ?? string.Empty
                            });
                            break;
                    }
                }

                result.Rows.Add(normalizedRow);
            }

            return result;
        }

        public static byte[] ExportToExcel(string reportTitle, TableData tableData)
        {
            tableData = NormalizeTableData(tableData);
            using var package = new ExcelPackage();
            // Spaces in the title become underscores to form the worksheet name.
            var ws = package.Workbook.Worksheets.Add(reportTitle.Replace(" ", "_"));

            string companyName = "Northwind Gems Company";
            string generatedOn = $"Generated On: {DateTime.Now:dd-MMM-yyyy HH:mm}";
            int colCount = tableData.Headers.Count;

            // Rows 1 to 3 hold the company name, title and date, the headers go in row 4 and the
            // data starts in row 5.
            int row = 1;

            // Company Name
            ws.Cells[row, 1].Value = companyName;
            // Each title row is merged across all header columns so the centred text spans the
            // table width.
            ws.Cells[row, 1, row, colCount].Merge = true;
            ws.Cells[row, 1].Style.Font.Bold = true;
            ws.Cells[row, 1].Style.Font.Size = 15;
            ws.Cells[row, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            row++;

            // Report Title
            ws.Cells[row, 1].Value = reportTitle;
            ws.Cells[row, 1, row, colCount].Merge = true;
            ws.Cells[row, 1].Style.Font.Bold = true;
            ws.Cells[row, 1].Style.Font.Size = 12;
            ws.Cells[row, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            row++;

            // Generated Date
            ws.Cells[row, 1].Value = generatedOn;
            ws.Cells[row, 1, row, colCount].Merge = true;
            ws.Cells[row, 1].Style.Font.Italic = true;
            ws.Cells[row, 1].Style.Font.Size = 10;
            ws.Cells[row, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
            row++;

            // Table Headers
            for (int i = 0; i < colCount; i++)
            {
                ws.Cells[row, i + 1].Value = tableData.Headers[i];
                ws.Cells[row, i + 1].Style.Font.Bold = true;
                ws.Cells[row, i + 1].Style.Fill.PatternType = ExcelFillStyle.Solid;
                ws.Cells[row, i + 1].Style.Fill.BackgroundColor.SetColor(Color.FromArgb(240, 240, 240));
                ws.Cells[row, i + 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            }
            row++;

            // Table Data
            foreach (var rowData in tableData.Rows)
            {
                // Columns restart at 1 for each data row, and the merge check below skips cells
                // covered by a RowSpan from a row above.
                int col = 1;
                // Each cell takes the next column that no earlier span covers.
                foreach (CellData cell in rowData)
                {
                    while (ws.Cells[row, col].Merge) col++;
                    ws.Cells[row, col].Value = cell.Value;

                    // handle spans
                    if (cell.RowSpan > 1 || cell.ColSpan > 1)
                    {
                        // A cell at row 5, column 1 with RowSpan 2 merges rows 5 to 6 of column 1,
                        // so in the next row the first cell is moved to column 2.
                        ws.Cells[row, col, row + (int)cell.RowSpan - 1, col + (int)cell.ColSpan - 1].Merge = true;
                    }

                    // Moving by ColSpan steps past the columns this cell's merge now covers; a
                    // cell with ColSpan 3 at column 2 puts the next cell at column 5.
                    col += (int)cell.ColSpan;
                }
                row++;
            }

            // Borders
            using (var range = ws.Cells[1, 1, row - 1, colCount])
            {
                // The thin borders cover every cell from row 1 to the last data row across the
                // header columns, including the merged title rows.
                range.Style.Border.Top.Style = ExcelBorderStyle.Thin;
                range.Style.Border.Left.Style = ExcelBorderStyle.Thin;
                range.Style.Border.Right.Style = ExcelBorderStyle.Thin;
                range.Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
            }

            // Column widths are fitted to the used range after all values are written.
            ws.Cells[ws.Dimension.Address].AutoFitColumns();

            return package.GetAsByteArray();
        }
        /// <summary>
        /// Sets QuestPDF's global license before building, then lays out one page template whose
        /// content table flows across as many A4 pages as the rows need.
        /// </summary>
        public static byte[] ExportToPdf(string reportTitle, TableData tableData)
        {
            tableData = NormalizeTableData(tableData);
            // Must set license for QuestPDF
            QuestPDF.Settings.License = QuestPDF.Infrastructure.LicenseType.Community;

            // The PDF date uses a numeric month, while the Excel export uses an abbreviated month
            // name.
            string companyName = "Northwind Systems";
            string generatedOn = $"Generated On: {DateTime.Now:dd-MM-yyyy HH:mm}";

            // -------- PDF DOCUMENT --------
            var pdf = QuestPDF.Fluent.Document.Create(container =>
            {
                container.Page(page =>
                {
                    page.Size(QuestPDF.Helpers.PageSizes.A4);
                    page.Margin(40);
                    page.DefaultTextStyle(x => x.FontSize(10));

                    // ----- HEADER -----
                    page.Header().Column(col =>
                    {
                        col.Item().AlignCenter()
                            .Text(companyName)
                            .Bold().FontSize(16)
                            .FontColor(QuestPDF.Helpers.Colors.Blue.Medium);

                        col.Item().AlignCenter()
                            .Text(reportTitle)
                            .Bold().FontSize(13)
                            .FontColor(QuestPDF.Helpers.Colors.Black);

                        col.Item().AlignRight()
                            .Text(generatedOn)
                            .Italic()
                            .FontSize(9)
                            .FontColor(QuestPDF.Helpers.Colors.Grey.Medium);

                        col.Item().PaddingTop(5)
                            .LineHorizontal(1)
                            .LineColor(QuestPDF.Helpers.Colors.Grey.Lighten1);
                    });

                    // ----- TABLE -----
                    page.Content().PaddingVertical(15).Table(table =>
                    {
                        // Define columns
                        table.ColumnsDefinition(columns =>
                        {
                            // One column of equal relative width per header, so the A4 width is
                            // split evenly.
                            foreach (var _ in tableData.Headers)
                                columns.RelativeColumn();
                        });

                        // Header
                        table.Header(header =>
                        {
                            // Cells in the table header are repeated by QuestPDF at the top of
                            // each page the table reaches.
                            foreach (var headerItem in tableData.Headers)
                            {
                                header.Cell()
                                    .Background(QuestPDF.Helpers.Colors.Grey.Lighten2)
                                    .Border(0.5f)
                                    .BorderColor(QuestPDF.Helpers.Colors.Grey.Lighten1)
                                    .Padding(6)
                                    .AlignCenter()
                                    .AlignMiddle()
                                    .Text(headerItem)
                                    .Bold()
                                    .FontColor(QuestPDF.Helpers.Colors.Black);
                            }
                        });

                        // Rows
                        bool isEven = false;
                        // Cells are added in order without positions, and QuestPDF places each one
                        // in the next free slot, so slots covered by earlier spans are skipped.
                        foreach (var rowData in tableData.Rows)
                        {
                            // The flag turns true before the first row, so rows 1, 3, 5 get the
                            // light grey fill and rows 2, 4 stay white.
                            isEven = !isEven;
                            foreach (CellData cell in rowData)
                            {
                                table.Cell()
                                    .RowSpan(cell.RowSpan)
                                    .ColumnSpan(cell.ColSpan)
                                    .Background(isEven ? QuestPDF.Helpers.Colors.Grey.Lighten5 : QuestPDF.Helpers.Colors.White)
                                    .Border(0.5f)
                                    .BorderColor(QuestPDF.Helpers.Colors.Grey.Lighten2)
                                    .Padding(6)
                                    .AlignCenter()
                                    .AlignMiddle()
                                    .Text(cell.Value)
                                    .FontColor(QuestPDF.Helpers.Colors.Black);
                            }
                        }
                    });

                    // ----- FOOTER -----
                    page.Footer().AlignRight().Text(txt =>
                    {
                        // The footer text reads "Page 2 of 5", with both numbers filled in by
                        // QuestPDF when the document is generated.
                        txt.Span("Page ");
                        txt.CurrentPageNumber();
                        txt.Span(" of ");
                        txt.TotalPages();
                    });
                });
            });

            // -------- RETURN PDF AS BYTES --------
            return pdf.GeneratePdf();
        }

    }
}
