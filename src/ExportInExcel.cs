/*
 * Fills a copy of an Excel template from wwwroot/excel_prints with one row per list item, reading
 * each value from T's properties by reflection, and sends the workbook to the browser. The
 * template is loaded through a uniquely named temporary copy, so it is never written to. The
 * result goes as base64 to the JavaScript function excelForPrint.
 */
using Microsoft.JSInterop;
using OfficeOpenXml;
using peldeTec.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace peldeTec;

public class ExportInExcel
{
    public void FillExcelSheet<T>(IJSRuntime js, string excelFileName, string sheetName, List<T> aRows, Model.M_XL_SETTING? xlSetup, List<Model.M_XL_SETTING_DET>? xlSetupDet)
    {
        byte[] xlRet = [];

        using (var package = new ExcelPackage()) {
            string srcFile = "wwwroot/excel_prints/" + excelFileName;
            string tempFile = "wwwroot/excel_prints/temp_" + Guid.NewGuid().ToString("N") + "_" + excelFileName;
            File.Copy(srcFile, tempFile);

            using (var fileStream = File.OpenRead(tempFile)) {
                package.Load(fileStream);
            }
            File.Delete(tempFile);

            var worksheet = package.Workbook.Worksheets[sheetName];

            PropertyInfo[] props = typeof(T).GetProperties();
            // Without xlSetup, data starts at row 2, column 1.
            int nRow = 2;
            int nCol = 1;
            if (xlSetup != null) {
                nRow = xlSetup.ROW_START;
                nCol = xlSetup.COL_START;
            }

            for (int r = 0; r < aRows.Count; r++) {
                foreach (var prop in props) {
                    var cVal = prop.GetValue(aRows[r]).toString();
                    if (xlSetupDet == null) {
                        // Without a column map, properties fill consecutive columns in
                        // GetProperties order; for example, COL_START 3 puts the first property in
                        // column 3 and the second in column 4.
                        worksheet.Cells[nRow, nCol + Array.IndexOf(props, prop)].Value = cVal;
                    }
                    else {
                        // With a map, only properties whose name matches a COL_NAME are written,
                        // each to its XL_COL_INDEX; all other properties are skipped.
                        var xlSetupCol = xlSetupDet.Find(x => x.COL_NAME.equals(prop.Name));
                        if (xlSetupCol != null) {
                            nCol = xlSetupCol.XL_COL_INDEX.toInteger();
                            worksheet.Cells[nRow, nCol].Value = cVal;
                        }
                    }
                }
                nRow++;
            }

            xlRet = package.GetAsByteArray();
        }

        string cFileName = excelFileName + "_" + System.DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".xlsx";
        // The call is not awaited, and the download name adds a timestamp and .xlsx to the
        // template name.
        _ = js.InvokeVoidAsync("excelForPrint", cFileName, Convert.ToBase64String(xlRet));

    }



}
