/*
 * Maps spreadsheet rows from xlsx or csv files onto new objects of T, and writes a list of T as
 * CSV for download in the browser. The column mapping comes from the database by the setting name
 * given to the constructor, or from a list the caller passes when no name is set. Each mapping
 * entry matches a sheet column by header text and names the property to fill. The imports keep the
 * loaded mapping in fields, so a later call on the same instance reuses it when its own lookup
 * finds nothing new.
 */
using Microsoft.JSInterop;
using System.Reflection;
using System.Text;

using OfficeOpenXml;
using peldeTec.Model;
using System.IO;
using OfficeOpenXml.Style;
using System.Collections.Generic;
using peldeTec.Controls;

namespace peldeTec
{
    
    public class swfExcel
    {
        /// <summary>
        /// Last mapping loaded; each import or export call sets these fields, and the imports read
        /// them.
        /// </summary>
        private M_XL_SETTING _xlSettings;
        private List<M_XL_SETTING_DET> _xlSettingsDET;
        private ISqlDB _db;
        private string _XL_SETTING_NAME;
        public swfExcel(ISqlDB db,string XL_SETTING_NAME)
        {
            _db = db;
            this._XL_SETTING_NAME = XL_SETTING_NAME;
        }
        /// <summary>
        /// Reads the file into aList through ImportData_csv for a .csv file, otherwise through
        /// ImportData_xlsx, with the mapping of the setting name given to the constructor.
        /// </summary>
        public async Task ImportData<T>(string fileName, List<T> aList)
        {
            // The file stays open until the chosen import finishes, because the using ends with
            // the method.
            using var file = File.OpenRead(fileName);
            if (Path.GetExtension(fileName).Equals(".csv", StringComparison.OrdinalIgnoreCase))
                await ImportData_csv(file, aList);
            else
                await ImportData_xlsx(file, aList);
        }
        /// <summary>
        /// Maps the first worksheet of an xlsx stream into new T instances, one per row after the
        /// header rows (headers are read from row 1).
        /// The mapping comes from the named setting when a name is set, otherwise from colSettings.
        /// With no mapping, or a workbook with no sheets, it returns without adding rows.
        /// </summary>
        public async Task ImportData_xlsx<T>(Stream file, List<T> aList, int nTotRowOfHeader = 1, List<M_XL_SETTING_DET> colSettings = null)
        {
            // A set name always wins, and colSettings is then ignored, even when the database
            // returns nothing.
            if (!_XL_SETTING_NAME.isEmpty())
            {
                var res = await _db.GetXL_Settings(_XL_SETTING_NAME);
                if (res != null && res.Count > 0)
                {
                    _xlSettings = res[0];
                    _xlSettingsDET = await _db.GetXL_SettingDet(_xlSettings.ID);
                    // The stored header row count replaces the argument.
                    nTotRowOfHeader = res[0].HEADER_ROW;

                }
            }
            else if (colSettings != null)
            {
                _xlSettingsDET = colSettings;
            }
            if (_xlSettingsDET == null || _xlSettingsDET.Count < 1) { return; }
            // With a null aList the rows go into a list made here, which the caller does not
            // receive.
            if (aList == null) { aList = new List<T>(); }
            using (var excelPackage = new ExcelPackage(file))
            {
                if (excelPackage.Workbook.Worksheets.Count < 1) { return; }
                var worksheet_SET = excelPackage.Workbook.Worksheets[0];
                int lastColumn_SET = worksheet_SET.Dimension.End.Column;
                int lastRow_SET = worksheet_SET.Dimension.End.Row;
                List<string> xColumns = new List<string>();
                // Headers are always read from row 1, whatever the header count: with HEADER_ROW 2
                // the names come from row 1 and data starts at row 3. Empty header cells are left
                // out.
                for (int nCol = 1; nCol <= lastColumn_SET; nCol++)
                {
                    if (!worksheet_SET.Cells[1, nCol].Value.toString().isEmpty())
                    {
                        xColumns.Add(worksheet_SET.Cells[1, nCol].Value.toString());
                    }
                }
                //Get col details
                Dictionary<string, M_XL_SETTING_DET> colConversion = new Dictionary<string, M_XL_SETTING_DET>();
                foreach (var item in xColumns)
                {
                    // Names match after trimming, ignoring case.
                    var setting = _xlSettingsDET.Find(x =>
                            x.XL_COL_NAME.Trim().Equals(item.Trim(), StringComparison.OrdinalIgnoreCase));

                    if (setting != null)
                    {
                        // Dictionary.Add throws ArgumentException when row 1 repeats a header text
                        // that has a mapping.
                        colConversion.Add(item, setting);
                    }
                }
                // No header matched a mapping, so no rows are added.
                if (colConversion.Count < 1) { return; }

                for (int nRow = nTotRowOfHeader + 1; nRow <= lastRow_SET; nRow++)
                {
                    // Activator.CreateInstance needs T to have a public parameterless constructor.
                    T aRow = (T)Activator.CreateInstance(typeof(T));

                    for (int nCol = 1; nCol <= lastColumn_SET; nCol++)
                    {
                        // The untrimmed header text is the key, as stored in colConversion.
                        var cConvCel = worksheet_SET.Cells[1, nCol].Value.toString();
                        if (colConversion.ContainsKey(cConvCel))
                        {
                            var convCell = colConversion[cConvCel];
                            if (convCell.COL_NAME != null && !convCell.COL_NAME.isEmpty())
                            {
                                //Assign To property
                                var propType = typeof(T).GetProperty(convCell.COL_NAME).PropertyType;
                                // .Text is the cell's displayed, formatted text, so dates and
                                // numbers are parsed from what Excel shows.
                                var cText = worksheet_SET.Cells[nRow, nCol].Text;
                                if (cText != null)
                                {
                                    // The chain covers DateTime, int, short, byte and bool, and
                                    // decimal, double and float through a decimal. The short and
                                    // byte casts wrap in an unchecked context, so 300 stored into
                                    // a byte becomes 44. Any other property type receives the cell
                                    // text as a string, which SetValue rejects for a property that
                                    // cannot hold a string, such as long.
                                    if (propType.Equals(typeof(DateTime)))
                                        typeof(T).GetProperty(convCell.COL_NAME).SetValue(aRow, cText.toDateTime());
                                    else if (propType.Equals(typeof(int)))
                                        typeof(T).GetProperty(convCell.COL_NAME).SetValue(aRow, cText.toInteger());
                                    else if (propType.Equals(typeof(short)))
                                        typeof(T).GetProperty(convCell.COL_NAME).SetValue(aRow, (short)cText.toInteger());
                                    else if (propType.Equals(typeof(byte)))
                                        typeof(T).GetProperty(convCell.COL_NAME).SetValue(aRow, (byte)cText.toInteger());
                                    else if (propType.Equals(typeof(bool)))
                                        typeof(T).GetProperty(convCell.COL_NAME).SetValue(aRow, cText.toBoolean());
                                    else if (propType.Equals(typeof(decimal)) || propType.Equals(typeof(double)) || propType.Equals(typeof(float)))
                                        typeof(T).GetProperty(convCell.COL_NAME).SetValue(aRow, Convert.ChangeType(cText.toDecimal(), propType));
                                    else
                                        typeof(T).GetProperty(convCell.COL_NAME).SetValue(aRow, cText.toString());
                                }
                            }
                        }
                    }
                    // A row is added for every sheet row after the headers, even one whose mapped
                    // cells are all empty.
                    aList.Add(aRow);

                }
            }
        }
        /// <summary>
        /// Loads the CSV text into a temporary worksheet with EPPlus LoadFromText, split on commas,
        /// then maps it as ImportData_xlsx does. Here names match trimmed but case-sensitive, and a
        /// mapping can also match by XL_COL_INDEX against the column letter. With nTotRowOfHeader 0
        /// the columns are keyed by letter only and data starts at row 1.
        /// </summary>
        public async Task ImportData_csv<T>(Stream file, List<T> aList, int nTotRowOfHeader = 1, List<M_XL_SETTING_DET> colSettings = null)
        {
            char csvDelimiter = ',';
            if (!_XL_SETTING_NAME.isEmpty())
            {
                var res = await _db.GetXL_Settings(_XL_SETTING_NAME);
                if (res != null && res.Count > 0)
                {
                    _xlSettings = res[0];
                    _xlSettingsDET = await _db.GetXL_SettingDet(_xlSettings.ID);
                    nTotRowOfHeader = res[0].HEADER_ROW;

                }
            }
            else if (colSettings != null)
            {
                _xlSettingsDET = colSettings;
            }
            if (_xlSettingsDET == null || _xlSettingsDET.Count < 1) { return; }
            if (aList == null) { aList = new List<T>(); }
                    using (var excelPackage = new ExcelPackage())
                {
                    ExcelWorksheet worksheet_SET = excelPackage.Workbook.Worksheets.Add("Sheet1");
                    ExcelTextFormat format = new ExcelTextFormat();
                    format.Delimiter = csvDelimiter;
                    // Load text into the worksheet
                    string csvText = StreamToString(file);
                    // The whole stream is read as UTF-8 text first, and StreamToString also
                    // disposes the stream.
                    worksheet_SET.Cells[1, 1].LoadFromText(csvText, format);

                    if (excelPackage.Workbook.Worksheets.Count < 1) { return; }
                int lastColumn_SET = worksheet_SET.Dimension.End.Column;
                int lastRow_SET = worksheet_SET.Dimension.End.Row;
                char chrCol = 'A';
                List<string> xColumns = new List<string>();
                List<char> xLetters = new List<char>();
                for (int nCol = 1; nCol <= lastColumn_SET; nCol++)
                {
                    if (nTotRowOfHeader < 1)
                        xColumns.Add(chrCol.ToString());
                    else
                    {
                        if (!worksheet_SET.Cells[1, nCol].Value.toString().isEmpty())
                        {
                            xColumns.Add(worksheet_SET.Cells[1, nCol].Value.toString());
                        }
                    }
                    // xLetters keeps the letter of each column that added a name, in step with
                    // xColumns: headers in A and C with B empty give two names and the letters A
                    // and C.
                    if (xColumns.Count > xLetters.Count) xLetters.Add(chrCol);
                    chrCol++;

                }
                //Get col details
                Dictionary<string, M_XL_SETTING_DET> colConversion = new Dictionary<string, M_XL_SETTING_DET>();
                foreach (var item in xColumns)
                {
                    // The letter is the one of the column that the header stands in.
                    chrCol = xLetters[xColumns.IndexOf(item)];
                    // Search using XL_COL_NAME or XL_COL_INDEX
                    var setting = _xlSettingsDET.Where(x =>
                            x.XL_COL_NAME.Trim() == item.Trim() || x.XL_COL_INDEX.toString() == chrCol.ToString()).FirstOrDefault();

                    if (setting != null)
                    {
                        // Duplicate mapped header names throw here, as in the xlsx import.
                        colConversion.Add(item, setting);
                    }

                }

                for (int nRow = nTotRowOfHeader + 1; nRow <= lastRow_SET; nRow++)
                {
                    T aRow = (T)Activator.CreateInstance(typeof(T));
                    chrCol = 'A';
                    for (int nCol = 1; nCol <= lastColumn_SET; nCol++)
                    {
                        // The key is the column letter when there are no header rows, otherwise
                        // the row 1 text, matching how colConversion was keyed.
                        var cConvCel = chrCol.toString();
                        if (nTotRowOfHeader > 0)
                        {
                            cConvCel = worksheet_SET.Cells[1, nCol].Value.toString();
                        }
                        if (colConversion.ContainsKey(cConvCel))
                        {
                            var convCell = colConversion[cConvCel];
                            if (convCell.COL_NAME != null && !convCell.COL_NAME.isEmpty())
                            {
                                //Assign To property
                                var propType = typeof(T).GetProperty(convCell.COL_NAME).PropertyType;
                                // .Value holds what LoadFromText stored, not formatted text, and
                                // the conversions below run on that object.
                                var cText = worksheet_SET.Cells[nRow, nCol].Value;
                                if (cText != null)
                                {
                                    if (propType.Equals(typeof(DateTime)))
                                        typeof(T).GetProperty(convCell.COL_NAME).SetValue(aRow, cText.toDateTime());
                                    else if (propType.Equals(typeof(int)))
                                        typeof(T).GetProperty(convCell.COL_NAME).SetValue(aRow, cText.toInteger());
                                    else if (propType.Equals(typeof(short)))
                                        typeof(T).GetProperty(convCell.COL_NAME).SetValue(aRow, (short)cText.toInteger());
                                    else if (propType.Equals(typeof(byte)))
                                        typeof(T).GetProperty(convCell.COL_NAME).SetValue(aRow, (byte)cText.toInteger());
                                    else if (propType.Equals(typeof(bool)))
                                        typeof(T).GetProperty(convCell.COL_NAME).SetValue(aRow, cText.toBoolean());
                                    else if (propType.Equals(typeof(decimal)) || propType.Equals(typeof(double)) || propType.Equals(typeof(float)))
                                        typeof(T).GetProperty(convCell.COL_NAME).SetValue(aRow, Convert.ChangeType(cText.toDecimal(), propType));
                                    else
                                        typeof(T).GetProperty(convCell.COL_NAME).SetValue(aRow, cText.toString());
                                }
                            }
                        }
                        chrCol++;
                    }
                    aList.Add(aRow);

                }
            }
        }
        /// <summary>
        /// Rewinding needs a seekable stream; the text is read as UTF-8, and disposing the reader
        /// also closes the stream.
        /// </summary>
        public static string StreamToString(Stream stream)
        {
            // Ensure the stream position is at the beginning
            stream.Position = 0;
            using var reader = new StreamReader(stream, Encoding.UTF8);
            return reader.ReadToEnd();
        }
        /// <summary>
        /// Writes every public property of T as one CSV row per record and sends it to the browser
        /// as base64. The caller awaits it and sees any exception.
        /// </summary>
        public async Task ExportData<T>(List<T> aList, string fileName, IJSRuntime JS)
        {
            if (!_XL_SETTING_NAME.isEmpty())
            {
                var res = await _db.GetXL_Settings(_XL_SETTING_NAME);
                if (res != null && res.Count > 0)
                {
                    _xlSettings = res[0];
                    _xlSettingsDET = await _db.GetXL_SettingDet(_xlSettings.ID);
                }
            }

            StringBuilder csv = new StringBuilder();
            var properties = typeof(T).GetProperties();
            // Write headers
            string cHeaders = "";
            // Header cells are bare property names, while the values below are quoted.
            foreach (var prop in properties)
            {
                cHeaders += $"{prop.Name},";
            }
            csv.AppendLine(cHeaders.TrimEnd(','));

            // Write data
            foreach (var row in aList)
            {
                cHeaders = "";
                foreach (var prop in properties)
                {
                    // Each value is quoted and an inner quote doubled, so a comma stays in its field.
                    cHeaders += $"\"{typeof(T).GetProperty(prop.Name).GetValue(row).toString().Replace("\"", "\"\"")}\",";
                }
                // Every field ends with a quote, so TrimEnd removes only the final separator.
                csv.AppendLine(cHeaders.TrimEnd(','));
            }

            // The CSV is encoded as UTF-8, then base64, and passed with fileName to the browser's
            // DownloadPDF function.
            string base64String = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(csv.ToString()));
            await JS.InvokeVoidAsync("DownloadPDF", fileName, base64String);

        }

    }
}
