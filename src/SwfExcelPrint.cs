/*
 * Fills an Excel template with a list of records and sends the workbook to the browser as base64
 * for printing. Row 1 and column 1 of the template's first sheet hold markers: $COPY and $NEXT
 * split the sheet into repeated column and row blocks, $SKIP marks detail rows that take one
 * record each, and #Name# placeholders are replaced by property values of T. A pristine copy of
 * the template sheet is kept in a helper sheet, so each new block is stamped from unfilled
 * placeholders. Records are grouped by the nextKey property, and a key change starts a new block.
 * Progress is published through the static RunningPer while the loop runs.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using OfficeOpenXml;
using System.Reflection;
using peldeTec.Controls;
using System.Collections.Generic;

namespace peldeTec
{

    public static class SwfExcelPrint
    {
        /// <summary>
        /// Static, so every print running in the process reads and writes the same progress value;
        /// it is 0 while loading, the record percentage in the loop, 90 once the workbook is built
        /// and 100 after the browser call is started.
        /// </summary>
        private static int _runningPer = 0;
        public static int RunningPer { get => _runningPer; set => _runningPer = value; }

        /// <summary>
        /// The template is read from wwwroot/excel_prints under templateName. nextKey names the
        /// property whose change of value starts a new block, DoWith is padded into the file name,
        /// and PgBreakAfter is how many vertical blocks share a page.
        /// </summary>
        public static void PrintExcel<T>(IJSRuntime js, string templateName, List<T> aRows, string nextKey = "ID", string DoWith = "0000", short PgBreakAfter = 1)
        {

            // Stays empty if building fails; the catch then returns before anything is sent.
            byte[] bytes = Array.Empty<byte>();
            using (ExcelPackage cXL = new ExcelPackage())
            {
                _runningPer = 0;
                string cPth = "wwwroot/excel_prints/" + templateName;
                // Each print copies the template to a temp file of its own.
                string cTempPth = "wwwroot/excel_prints/temp_" + Guid.NewGuid().ToString("N") + "_" + templateName;
                // Copy Files for Temp Sheet
                // The template is copied to a temp file first and the copy is loaded, so the
                // original template is not modified.
                File.Copy(cPth, cTempPth);


                // The using closes the read stream before File.Delete removes the temp copy.
                using (var stream = File.OpenRead(cTempPth))
                {
                    cXL.Load(stream);
                }
                File.Delete(cTempPth);


                var sheet = cXL.Workbook.Worksheets[0];
                // The first sheet is both template and output, so CopyValues keeps the untouched
                // template; later blocks get fresh placeholders from it after the first block has
                // been filled in place, and it is deleted before saving.
                var SheetCOPY = cXL.Workbook.Worksheets.Add("CopyValues");
                int maxColumn = sheet.Dimension.End.Column;
                int maxRow = sheet.Dimension.End.Row;
                sheet.Cells[1, 1, maxRow, maxColumn].Copy(SheetCOPY.Cells[1, 1, maxRow, maxColumn]);

                // Each entry is a {start, end} column range of one block; the first block starts
                // at column 2 because column 1 holds the row markers.
                List<int[]> aColSize = new List<int[]>();
                // Same for row blocks; row 1 holds the column markers, so the first block starts
                // at row 2.
                List<int[]> aRowSize = new List<int[]>();
                aColSize.Add(new int[2] { 2, 0 });
                aRowSize.Add(new int[2] { 2, 0 });
                // A marker in row 1 closes the open block at the column before it and opens a new
                // one at the marker column, so a $COPY in column 6 gives {2,5} and {6,0}.
                for (int i = 1; i <= maxColumn; i++)
                {
                    if (sheet.Cells[1, i, 1, i].Value != null)
                    {
                        if (sheet.Cells[1, i, 1, i].Value.ToString().Equals("$COPY") || sheet.Cells[1, i, 1, i].Value.ToString().StartsWith("$NEXT"))
                        {
                            aColSize[aColSize.Count - 1][1] = (i - 1);
                            aColSize.Add(new int[2] { (i), 0 });
                        }
                    }
                }
                for (int i = 1; i <= maxRow; i++)
                {
                    if (sheet.Cells[i, 1, i, 1].Value != null)
                    {
                        if (sheet.Cells[i, 1, i, 1].Value.ToString().Equals("$COPY") || sheet.Cells[i, 1, i, 1].Value.ToString().StartsWith("$NEXT"))
                        {
                            // maxRow is also set here, so after the scan it is the row before the
                            // last marker and serves as the block height: a marker in row 10 gives
                            // 9, the count of rows 2 to 10 including the marker row, and
                            // loopStartRow later moves by 9. With no row markers it stays the
                            // sheet's last row.
                            aRowSize[aRowSize.Count - 1][1] = maxRow = (i - 1);
                            aRowSize.Add(new int[2] { (i), 0 });
                        }
                    }
                }
                // The last block ends at the first block's end times the block count minus one:
                // {2,5} with two blocks gives 5*2-1 = 9, so the second block covers columns 6 to
                // 9. A single block reaches maxColumn.
                aColSize[aColSize.Count - 1][1] = aColSize.Count > 1 ? (aColSize[0][1] * (aColSize.Count) - 1) : maxColumn;
                aRowSize[aRowSize.Count - 1][1] = aRowSize.Count > 1 ? (aRowSize[0][1] * (aRowSize.Count) - 1) : maxRow;

                // bNextRecord ends the current block, IsLastRecord means the key value changed so
                // the group ended, and isLastPageConsumed means all records are used and stops the
                // outer loop.
                bool bNextRecord = false;
                bool IsLastRecord = false;
                bool isLastPageConsumed = false;
                // Key value of the group being printed, seeded from the first record.
                string currentRec = "";
                PropertyInfo[] properties = typeof(T).GetProperties();
                // First throws when T has no property named nextKey; this runs before the try, so
                // the exception goes to the caller.
                PropertyInfo cProperties = properties.Where(x => x.Name == nextKey).First();
                if (cProperties != null && aRows.Count > 0)
                    currentRec = cProperties.GetValue(aRows[0]).ToString();
                // Output row where the current vertical block starts; each pass of the outer loop
                // fills one block there.
                int loopStartRow = aRowSize[0][0];
                int recCount = 0;
                // Look-ahead index used to read the key of the record after the current one.
                int exclI = 0;
                // Blocks printed since the last page break.
                int PageCounter = 1;
                try
                {


                    while (aRows.Count > recCount)
                    {
                        // Integer percentage of records handled, so 50 of 200 gives 25.
                        _runningPer = (recCount * 100) / aRows.Count;
                        if (recCount > 0 && loopStartRow > 0)
                        {
                            // Blocks after the first are stamped from CopyValues starting at
                            // column 1, so the $SKIP and $NEXT markers in column 1 are copied too;
                            // the row walk below reads them there.
                            SheetCOPY.Cells[2, 1, aRowSize[0][1] + 1, aColSize[0][1]].Copy(sheet.Cells[loopStartRow, aColSize[0][0] - 1, loopStartRow + maxRow + 1, aColSize[0][1]]);

                            // Copies each template row height to the matching stamped row: with
                            // loopStartRow 11, template row 2 sets the height of row 11.
                            for (int r = aRowSize[0][0]; r < aRowSize[0][1]; r++)
                            {
                                int rNo = loopStartRow + (r - 2);
                                sheet.Row(rNo).Height = sheet.Row(r).Height;
                            }
                            // With PageCounter starting at 1 and PgBreakAfter 2, block 2 only
                            // counts up and block 3 gets a break, so two blocks share each page;
                            // PgBreakAfter 1 breaks before every block after the first. The break
                            // goes on the row just above the new block.
                            if (PageCounter >= PgBreakAfter)
                            {
                                sheet.Row(loopStartRow - 1).PageBreak = true;
                                PageCounter = 1;
                            }
                            else
                            {
                                PageCounter++;
                            }
                        }

                        // Walks the column blocks from left to right; each $NEXT column block
                        // takes a record of its own.
                        for (int colLoopCnt = 0; colLoopCnt < aColSize.Count; colLoopCnt++)
                        {
                            // A $COPY block repeats the first one and takes no record of its own.
                            if (sheet.Cells[1, aColSize[colLoopCnt][0]].Value.toString().Equals("$COPY")) break;
                            if (sheet.Cells[1, aColSize[colLoopCnt][0]].Value != null && sheet.Cells[1, aColSize[colLoopCnt][0]].Value.toString().Equals("$NEXT"))
                            {
                                // A $NEXT column block is filled from CopyValues starting at
                                // column 2, without the marker column.
                                SheetCOPY.Cells[2, 2, aRowSize[0][1] + 1, aColSize[0][1]].Copy(sheet.Cells[loopStartRow, aColSize[colLoopCnt][0], loopStartRow + maxRow + 1, aColSize[colLoopCnt][1] * (colLoopCnt + 1) - 1]);
                            }
                            bNextRecord = IsLastRecord = false;
                            T oDataRow = aRows[recCount];
                            // Walks the block's rows until the block ends; the walk repeats only
                            // when neither bNextRecord nor isLastPageConsumed was set, such as a
                            // block with no $NEXT row and records left.
                            while (!bNextRecord)
                            {

                                for (int r = loopStartRow; r <= (loopStartRow + aRowSize[0][1]); r++)
                                {
                                    // A $SKIP row left over after the group has ended stays blank.
                                    bool blankRow = bNextRecord && sheet.Cells[r, 1].Value.toString().Equals("$SKIP");
                                    // Each $SKIP row takes the record at recCount and looks one
                                    // record ahead at exclI, clamped to the last index, to see
                                    // whether the key changes. With keys A, A, B the first $SKIP
                                    // row prints record 0 and sees A, so recCount becomes 1; the
                                    // second prints record 1 and sees B, so the group ends with
                                    // currentRec B and recCount 2.
                                    if (bNextRecord == false && (aRows).Count > recCount && sheet.Cells[r, 1].Value.toString().Equals("$SKIP"))
                                    {
                                        oDataRow = aRows[recCount];
                                        exclI++;
                                        if ((aRows).Count <= exclI) { exclI = (aRows).Count - 1; }
                                        IsLastRecord = currentRec != ((properties.Where(x => x.Name == nextKey).First()).GetValue(aRows[exclI]).toString());
                                        if (IsLastRecord)
                                        {
                                            currentRec = ((properties.Where(x => x.Name == nextKey).First()).GetValue(aRows[exclI])).toString();
                                            recCount++;
                                            bNextRecord = true;
                                        }
                                        else
                                        {
                                            recCount++;
                                            // Past the last record, the run is marked finished and
                                            // recCount is clamped so aRows[recCount] stays valid.
                                            if ((aRows).Count <= recCount)
                                            {
                                                isLastPageConsumed = true;
                                                bNextRecord = true;
                                                recCount = (aRows).Count - 1;
                                            }
                                        }


                                        // When the group goes on and the next row is also $SKIP,
                                        // this row is copied down before its placeholders are
                                        // filled below, so the next row again holds placeholders
                                        // for the next record; copying after filling would repeat
                                        // this record's values.
                                        if (bNextRecord == false && sheet.Cells[r + 1, 1].Value.toString().Equals("$SKIP"))
                                        {
                                            sheet.Cells[r, aColSize[colLoopCnt][0], r, aColSize[colLoopCnt][1]].Copy(sheet.Cells[r + 1, aColSize[colLoopCnt][0], r + 1, aColSize[colLoopCnt][1]]);
                                        }
                                    }

                                    // A $NEXT row closes the block. If the block filled up while
                                    // the group and the records continue, Continue... is written
                                    // two columns before the last, and the group carries on in the
                                    // next block.
                                    if (sheet.Cells[r, 1].Value.toString().Equals("$NEXT"))
                                    {
                                        bNextRecord = true;

                                        if (isLastPageConsumed || IsLastRecord)
                                        { break; }
                                        sheet.Cells[r, maxColumn - 2].Value = "Continue...";
                                        break;
                                    }
                                    else
                                    {
                                        for (int c = aColSize[colLoopCnt][0]; c <= aColSize[colLoopCnt][1]; c++)
                                        {

                                            if ((sheet.Cells[r, c].Value) != null && sheet.Cells[r, c].Value.toString().Contains("#"))
                                            {
                                                string cText = sheet.Cells[r, c].Value.ToString();


                                                bool isNumFld = false;
                                                // Each pass replaces the first #...# pair, both
                                                // hashes included: in "Qty #QTY# pcs" cFld is
                                                // "#QTY#", and QTY's value replaces every occurrence
                                                // of it, while an unknown name becomes "?". For a
                                                // lone '#', IndexOf returns -1, so the second index
                                                // becomes 0, the test fails and the loop stops with
                                                // the '#' left in the text.
                                                while (cText.Contains('#'))
                                                {
                                                    int IndexOf1sthash = cText.IndexOf('#');
                                                    int IndexOf2ndhash = cText.IndexOf('#', IndexOf1sthash + 1) + 1;
                                                    if (IndexOf2ndhash > IndexOf1sthash)
                                                    {
                                                        string cFld = cText.Substring(IndexOf1sthash, IndexOf2ndhash - IndexOf1sthash);
                                                        PropertyInfo pRes = (properties.Where(x => x.Name == cFld.Trim('#')).FirstOrDefault());

                                                        if (pRes != null)
                                                        {
                                                            cText = cText.Replace(cFld, blankRow ? "" : pRes.GetValue(oDataRow).toString());
                                                        }
                                                        else
                                                        {
                                                            cText = cText.Replace(cFld, "?");
                                                        }
                                                    }
                                                    else
                                                    {
                                                        break;
                                                    }
                                                }
                                                // Text that the isNumber extension accepts, as it is
                                                // or with '/' and '-' removed, goes through
                                                // toLungNum and is stored as a decimal when it
                                                // parses, so Excel holds a number; anything else
                                                // stays text.
                                                if (cText.isNumber() || cText.Replace("/", "").Replace("-", "").isNumber())
                                                {
                                                    isNumFld = true;
                                                }

                                                if (isNumFld)
                                                {

                                                    cText = cText.toLungNum();
                                                    decimal nTmp;
                                                    if (decimal.TryParse(cText, out nTmp))
                                                        sheet.Cells[r, c].Value = nTmp;
                                                    else
                                                        sheet.Cells[r, c].Value = (cText);

                                                }
                                                else
                                                {
                                                    sheet.Cells[r, c].Value = (cText);
                                                }
                                            }
                                        }
                                    }
                                }
                                if ((aRows).Count <= recCount)
                                {
                                    // Error will be thrown on Below line, so need to come up here
                                    isLastPageConsumed = true;
                                    recCount = (aRows).Count - 1;
                                }
                                if (bNextRecord || isLastPageConsumed)
                                {
                                    //////// Copy Skip Row's format
                                    for (int ncols = 1; ncols < aColSize.Count; ncols++)
                                    {
                                        // Each $COPY column block receives a copy of the filled
                                        // first block, from column 2 to the first block's end, so
                                        // it mirrors the same record values.
                                        if (sheet.Cells[1, aColSize[ncols][0]].Value.toString().Equals("$COPY"))
                                        {
                                            sheet.Cells[loopStartRow, 2, loopStartRow + maxRow, aColSize[0][1]]
                                                .Copy(sheet.Cells[loopStartRow, aColSize[ncols][0], loopStartRow + maxRow, aColSize[ncols][1] * (ncols + 1) - 1]);
                                        }
                                    }
                                    break;
                                }

                            }
                            // Stops the column walk when the block filled without its group
                            // ending, so the group continues in the next vertical block, or when
                            // the records ran out; after a group ends, the next column block
                            // starts the next group.
                            if ((!IsLastRecord) && bNextRecord || isLastPageConsumed)
                            { break; }
                        }


                        // Start row 2 with maxRow 9 gives 11.
                        loopStartRow += maxRow; // next loop row nos Increments
                        if (isLastPageConsumed)
                        {
                            break;
                        }

                    }

                    //Delete Sheets
                    cXL.Workbook.Worksheets.Delete("CopyValues");
                    // After the helper sheet is removed, the marker column and row are hidden so
                    // they do not print.
                    cXL.Workbook.Worksheets[0].Column(1).Hidden = true;
                    cXL.Workbook.Worksheets[0].Row(1).Hidden = true;
                    bytes = cXL.GetAsByteArray();
                }



                catch (Exception ex)
                {
                    // Errors are shown in a browser alert and not rethrown; nothing is sent, and the
                    // progress stays short of 100.
                    _ = js.InvokeVoidAsync("alert", "PrintExcel:" + ex.Message);
                    return;
                }
                _runningPer = 90;

            }

            // Shorter values are right-padded with zeros to four characters, so "7" becomes
            // "7000"; longer ones stay whole.
            if (DoWith.Length < 4)
            {
                DoWith = (DoWith + "0000").Substring(0, 4);
            }
            // The name is SWF, the four DoWith characters, TS, the local time as yyMMdd_HHmmss and
            // XLS.xlsx.
            string fileName = $"SWF{DoWith}TS{DateTime.Now.ToString("yyMMdd_HHmmss")}XLS.xlsx";
            // The returned task is discarded, so the call is not awaited and a failure of the
            // browser function is not seen here.
            _ = js.InvokeVoidAsync("excelForPrint", fileName, Convert.ToBase64String(bytes));

            _runningPer = 100;
        }
    }
}
