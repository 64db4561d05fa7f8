/*
 * Supplies the grid's menu actions, the keyboard focus flow for editing, and the column-layout
 * dialog. SetCellFocus moves focus through JS interop to the next visible, editable column. When a
 * row runs out of such columns, it commits the top-line edit row and moves to the next row, or
 * adds one. Menu actions toggle the column filter, print, export to Excel or PDF through browser
 * scripts, and import an .xlsx upload into DataItems. OnColumnSettingChanged edits the grid
 * columns directly and records their names in updateColumns; OkColSetupModel later saves those
 * columns to the DG_COL_SET tables, and ResetColSetupModel deletes them. The flags lShowMenu,
 * lColumnSetup and lExl_Prnt switch the menu, the dialog and the print/export state.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Blazored.Toast.Services;
using Microsoft.JSInterop;
using System.Reflection;
using peldeTec.Model;

namespace peldeTec.Controls
{
    public partial class DataGridComponent<TItem> : ValbemexBase, iValbemexControl
    {
        /// <summary>
        /// Services used below: browser scripts go through _js, saved column layouts through _db,
        /// and user messages through tSrv and localizer.
        /// </summary>
        [Inject] private NavigationManager navManager { get; set; } = default!;
        [Inject] private IToastService tSrv { get; set; } = default!;
        [Inject] IJSRuntime _js { get; set; } = default!;
        [Inject] ISqlDB _db { get; set; } = default!;
        [Inject]
        private IStringLocalizer<peldeTec.Resources.Resource> localizer { get; set; } = default!;

        private List<TItem> _dataItems = new List<TItem>();
        private List<TItem> _allDataItems = new List<TItem>();

        [Parameter] public string Title { get; set; } = "";
        [Parameter] public string DataLoading { get; set; } = "";
        [Parameter]
        public Dictionary<string, string> GroupColumns { get; set; } = new Dictionary<string, string>();

        [Parameter] public List<string> GroupAfterEject { get; set; } = new List<string>();
        [Parameter] public string PrimaryField { get; set; } = "ID";
        [Parameter] public bool ViewHeader { get; set; } = true;
        [Parameter] public bool ViewFooter { get; set; } = true;
        [Parameter] public bool Searching { get; set; } = true;
        [Parameter] public bool Ordering { get; set; } = true;
        [Parameter] public string Width { get; set; } = "";
        [Parameter] public string Height { get; set; } = "";
        [Parameter] public int MinRowRequire { get; set; } = 1;
        [Parameter] public string OrderColumns { get; set; } = string.Empty;
        [Parameter] public string HeaderTopColor { get; set; } = "#b0c4de";
        [Parameter] public string HeaderBottomColor { get; set; } = "#bcd4e6";
        [Parameter] public string HeaderFontColor { get; set; } = "black";
        [CascadingParameter(Name = "ListOfVal")] public List<string> ListOfValues { get; set; } = new List<string>();

        private List<DGColumn> _dgColumns { get; set; } = new List<DGColumn>();

        public string Filter { get; set; } = string.Empty;
        private string _format { get; set; } = "yyyy-MM-dd";
        private int mActionColWidth = 70;
        /// <summary>
        /// Invariant culture, so formatting and parsing with it do not vary with the server's
        /// regional settings.
        /// </summary>
        private System.Globalization.CultureInfo provider = System.Globalization.CultureInfo.InvariantCulture;
        private int nRowId = -1;
        private int mRowsOfTitle = 1;
        private string urlPage = "";
        private string currCtrl = string.Empty;
        private string rowStyle = string.Empty;
        private string[] cellStyle = new string[0];
        private string[] valueStyle = new string[0];
        private List<string> updateColumns { get; set; } = new List<string>();
        private List<string> gridControls { get; set; } = new List<string>();

        private Dictionary<string, DGColumn> _columns = new Dictionary<string, DGColumn>();
        private Dictionary<string, clsGroup> GroupVals = new Dictionary<string, clsGroup>();
        private Dictionary<string, MargeCols> aMainCols = new Dictionary<string, MargeCols>();
        private Dictionary<string, PropertyInfo> aPropInfo = new Dictionary<string, PropertyInfo>();
        /// <summary>
        /// ShowModel sets this flag and CloseModel clears it; every menu action calls CloseModel.
        /// </summary>
        private bool lShowMenu = false;
        /// <summary>
        /// True only while a print or export is in progress; it is set and re-rendered before the
        /// browser script runs.
        /// </summary>
        private bool lExl_Prnt = false;
        /// <summary>
        /// Opens the column setup dialog; OK and close both clear it.
        /// </summary>
        private bool lColumnSetup = false;
        /// <summary>
        /// Re-entry guard for the row-advance step in SetCellFocus, which calls itself for the next
        /// row.
        /// </summary>
        private bool lfocFlag = false;
        private List<CellAlignment> alignList = new List<CellAlignment>();
        /// <summary>
        /// Menu position computed by ShowModel from the pointer's screen position.
        /// </summary>
        private int listLeft;
        private int listTop;
        private int listWidth = 250;
        /// <summary>
        /// Saved layout header and its detail rows; the Old copies are passed to UpdateAutoAsync
        /// alongside the current ones.
        /// </summary>
        private DG_COL_SET dgColSet = new DG_COL_SET();
        private DG_COL_SET dgColSetOld = new DG_COL_SET();
        private List<DG_COL_SET_DET> dgColSetDet = new List<DG_COL_SET_DET>();
        private List<DG_COL_SET_DET> dgColSetDetOld = new List<DG_COL_SET_DET>();
        private DGColumn _currColumn = new DGColumn();
        private string lockEditColumn = "";

        /// <summary>
        /// Declared async void, so callers cannot await it; each JS call failure is swallowed so
        /// focus handling never throws.
        /// </summary>
        private async void SetCellFocus(string colName)
        {
            bool lFindNext = false;
            DGColumn col = Columns.Find(x => x.Name.Equals(colName))!;
            // An unknown name is treated as a plain element id; the lookup counts as done even if
            // the script call fails.
            if (col == null)
            {
                try
                {
                    await _js.InvokeVoidAsync("setFocus", colName);
                }
                catch
                {
                }
                lFindNext = true;
            }
            else
            {
                if (col.AllowEdit && col.Visible)
                {
                    try
                    {
                        await _js.InvokeVoidAsync("setGridControlFocus", col.Name);
                    }
                    catch
                    {
                    }
                    lFindNext = true;
                }
                else
                {
                    // Scans only columns after the current one and tries only the first visible,
                    // editable one; if that script call throws, lFindNext stays false and the
                    // row-advance step runs.
                    for (int nIdx = Columns.IndexOf(col) + 1; nIdx < Columns.Count; nIdx++)
                    {
                        if (Columns[nIdx].AllowEdit && Columns[nIdx].Visible)
                        {
                            try
                            {
                                await _js.InvokeVoidAsync("setGridControlFocus", Columns[nIdx].Name);
                                lFindNext = true;
                            }
                            catch
                            {
                            }
                            break;
                        }
                    }
                }
            }
            // No column was left to focus, which means the end of the row was reached.
            if (!lFindNext)
            {
                if (!lfocFlag)
                {
                    lfocFlag = true;
                    if (EditAt == rowEditAt.TopLine && editingRow != null)
                    {
                        // Commits the row being edited before focus leaves it.
                        OkClick(editingRow);
                    }
                    if (EditAt == rowEditAt.TopLine)
                    {
                        // IndexOf returns -1 for a row not in the list, giving 0. With 3 rows and
                        // the edit row at index 2, nIdx is 3, and because 3 <= 3 a new row is
                        // added.
                        int nIdx = DataItems.IndexOf(editingRow) + 1;
                        // Waits 100 ms before reading DataItems, after the commit above.
                        await Task.Delay(100);
                        if (DataItems.Count <= nIdx)
                        {
                            AddClick();
                        }
                        else
                        {
                            editingRow = DataItems[nIdx];
                            // Moves to the first grid control of the next row, which needs
                            // gridControls to hold at least one name.
                            SetCellFocus(gridControls[0]);
                        }
                    }
                    lfocFlag = false;
                }
            }
        }

        /// <summary>
        /// Maps the nine-way CellAlignment to a CSS value: a vertical-align value when Vertical is
        /// set, otherwise a text-align value. RightBottom gives "bottom" and "right"; any value not
        /// listed gives "middle" or "left".
        /// </summary>
        private string GetAlign(CellAlignment align, bool Vertical = false)
        {
            if (Vertical)
            {
                if (align == CellAlignment.LeftTop | align == CellAlignment.CenterTop | align == CellAlignment.RightTop)
                {
                    return "top";
                }
                else if (align == CellAlignment.LeftBottom | align == CellAlignment.CenterBottom | align == CellAlignment.RightBottom)
                {
                    return "bottom";
                }
                return "middle";
            }
            if (align == CellAlignment.CenterTop | align == CellAlignment.CenterMiddle | align == CellAlignment.CenterBottom)
            {
                return "center";
            }
            else if (align == CellAlignment.RightTop | align == CellAlignment.RightMiddle | align == CellAlignment.RightBottom)
            {
                return "right";
            }
            return "left";
        }

        /// <summary>
        /// Same forward scan as SetCellFocus, without focusing. It returns "" when curCol is
        /// unknown or no later column is visible and editable, and it never returns curCol itself.
        /// </summary>
        private string GetNextFocusableCol(string curCol)
        {
            string rtnValue = "";
            DGColumn col = Columns.Find(x => x.Name.Equals(curCol))!;
            if (col != null)
            {
                for (int nIdx = Columns.IndexOf(col) + 1; nIdx < Columns.Count; nIdx++)
                {
                    if (Columns[nIdx].AllowEdit && Columns[nIdx].Visible)
                    {
                        rtnValue = Columns[nIdx].Name;
                        break;
                    }
                }
            }
            return rtnValue;
        }

        private void ColumnFilterClick()
        {
            ColumnsFilter = !ColumnsFilter;
            CloseModel();
        }

        /// <summary>
        /// The 5 ms delay lets the render requested by StateHasChanged happen before the script
        /// reads the table identified by Name.
        /// </summary>
        private async void PrintClick()
        {
            lExl_Prnt = true;
            StateHasChanged();
            await Task.Delay(5);
            CloseModel();
            await _js.InvokeVoidAsync("printData", Name);
            lExl_Prnt = false;
            StateHasChanged();
        }

        /// <summary>
        /// Same flag-and-render sequence as PrintClick, handing the table to the "exceller" script.
        /// </summary>
        public async void ExcelExportClick()
        {
            lExl_Prnt = true;
            StateHasChanged();
            await Task.Delay(5);
            CloseModel();
            await _js.InvokeVoidAsync("exceller", Name);
            lExl_Prnt = false;
            StateHasChanged();
        }

        /// <summary>
        /// The title falls back from Title to Caption to Name. The script returns the rendered
        /// table, the PDF is built on the server, and the bytes go back as base64; "Sales Report"
        /// downloads as "Sales_Report.pdf".
        /// </summary>
        public async Task ExportToPdf()
        {
            lExl_Prnt = true;
            StateHasChanged();
            await Task.Delay(5);
            CloseModel();
            string cTitle = Title;
            if (AllExtension.isEmpty(cTitle)) cTitle = Caption;
            if (AllExtension.isEmpty(cTitle)) cTitle = Name;
            var tableData = await _js.InvokeAsync<ExportImportService.TableData>("getTableData", Name);
            byte[] pdfBytes = ExportImportService.ExportToPdf(cTitle, tableData);
            string dataStr = Convert.ToBase64String(pdfBytes);
            await _js.InvokeVoidAsync(
            "downloadFile",
                cTitle.Replace(" ", "_") + ".pdf",
                "application/pdf", dataStr);
            lExl_Prnt = false;
            StateHasChanged();
        }

        /// <summary>
        /// Does nothing when the grid has no columns. Each column maps to a sheet column in grid
        /// order, with 1-based XL_SET_ID values and captions whose "|" becomes "_", so "Qty|Box"
        /// maps to "Qty_Box".
        /// </summary>
        private async void ExcelImportClick(InputFileChangeEventArgs e)
        {
            if (Columns.Count > 0)
            {
                List<M_XL_SETTING_DET> colSettings = new List<M_XL_SETTING_DET>();
                bool lHasCombo = false;
                foreach (DGColumn col in Columns)
                {
                    if (!lHasCombo && col.InputType == inputType.combo)
                        lHasCombo = true;
                    M_XL_SETTING_DET row = new M_XL_SETTING_DET();
                    row.XL_SET_ID = (short)(colSettings.Count + 1);
                    row.COL_NAME = col.Name;
                    row.XL_COL_NAME = col.Caption.Replace("|", "_");
                    row.IS_ACTIVE = true;
                    colSettings.Add(row);
                }
                List<TItem> xls_Data = new List<TItem>();
                await using MemoryStream ms = new MemoryStream();
                // The browser file keeps the default maximum read size, so a larger file is refused
                // with a message instead of being buffered in memory.
                try
                {
                    await using Stream fs = e.File.OpenReadStream();
                    await fs.CopyToAsync(ms);
                }
                catch (IOException ex)
                {
                    // A read failure shows its message and stops the import, leaving DataItems
                    // unchanged.
                    tSrv.ShowError(ex.Message);
                    return;
                }
                swfExcel excel = new swfExcel(_db, "");
                await excel.ImportData_xlsx(ms, xls_Data, 1, colSettings);
                // Both branches append the imported rows to the end of DataItems, keeping the
                // existing rows.
                if (lHasCombo)
                {
                    foreach (TItem row in xls_Data)
                        DataItems.Add(row);
                }
                else
                    DataItems.AddRange(xls_Data);
                CloseModel();
                StateHasChanged();
            }
        }

        private void ColumnSettingClick()
        {
            CloseModel();
            lColumnSetup = true;
        }

        /// <summary>
        /// Places the menu left of and above the pointer: ScreenX 900 gives listLeft 650 with
        /// listWidth 250, and ScreenY 400 gives listTop 340.
        /// </summary>
        private void ShowModel(MouseEventArgs e)
        {
            listLeft = (int)(e.ScreenX - listWidth);
            listTop = (int)(e.ScreenY - 60);
            lShowMenu = true;
        }

        private void CloseModel()
        {
            lShowMenu = false;
        }

        /// <summary>
        /// nPropNo selects the property to set, and the change goes straight onto the live column.
        /// No case uses 1, and an unmatched number changes nothing but still marks the column. Case
        /// 7 needs an exact CellAlignment name, or Enum.Parse throws.
        /// </summary>
        private void OnColumnSettingChanged(string colName, short nPropNo, ChangeEventArgs e)
        {
            DGColumn col = Columns.Find(x => x.Name == colName)!;
            if (col != null)
            {
                switch (nPropNo)
                {
                    case 0:
                        col.Visible = AllExtension.toBoolean(e.Value);
                        break;
                    case 2:
                        col.Caption = AllExtension.toString(e.Value);
                        break;
                    case 3:
                        col.Width = AllExtension.toString(e.Value);
                        break;
                    case 4:
                        col.Format = AllExtension.toString(e.Value);
                        break;
                    case 5:
                        col.AllowEdit = AllExtension.toBoolean(e.Value);
                        break;
                    case 6:
                        col.FooterText = AllExtension.toString(e.Value);
                        break;
                    case 7:
                        col.CellAlignment = (CellAlignment)Enum.Parse(typeof(CellAlignment), AllExtension.toString(e.Value));
                        break;
                    case 8:
                        col.SubValue = AllExtension.toString(e.Value);
                        break;
                    case 9:
                        col.Index = AllExtension.toInteger(e.Value);
                        break;
                }
                // Each name is recorded once; only these columns are written by OkColSetupModel.
                if (!updateColumns.Contains(colName))
                    updateColumns.Add(colName);
            }
        }

        /// <summary>
        /// Writes the changed columns into the saved layout rows, then saves the header and its
        /// detail rows, added when the grid has no saved layout yet. Nothing runs unless the
        /// settings table exists, and the dialog always closes.
        /// </summary>
        private async void OkColSetupModel()
        {
            if (Columns.Count > 0 && dgColSetExist)
            {
                foreach (DGColumn col in Columns)
                {
                    if (updateColumns.Contains(col.Name))
                    {
                        // A column with no saved detail row gets a new one; otherwise every stored
                        // property is overwritten from the column.
                        DG_COL_SET_DET dgcoldet = dgColSetDet.Find(x => x.COL_NAME == col.Name);
                        if (dgcoldet == null)
                        {
                            dgColSetDet.Add(new DG_COL_SET_DET
                            {
                                COL_NAME = col.Name,
                                COL_INDEX = col.Index,
                                CAPTION = col.Caption,
                                DATA_BIND = col.DataBind,
                                WIDTH = col.Width,
                                SUB_VALUE = col.SubValue,
                                TOOL_TIPS = col.ToolTips,
                                INPUT_TYPE = (int)col.InputType,
                                FORMAT = col.Format,
                                FOOTER_TEXT = col.FooterText,
                                VISIBLE = col.Visible,
                                MAX_LENGTH = col.MaxLength,
                                CELL_ALIGN = (int)col.CellAlignment,
                                ALLOW_EDIT = col.AllowEdit,
                                REQUIRED = col.Required,
                                SUPPRESS_ZERO = col.SuppressZero,
                                SUPPRESS_ON = col.SuppressOn,
                                DEFAULT_VALUE = col.DefaultValue,
                                VALUE_MEMBER = col.ValueMember,
                                DISP_MEMBER = col.DisplayMember
                            });
                        }
                        else
                        {
                            dgcoldet.COL_NAME = col.Name;
                            dgcoldet.COL_INDEX = col.Index;
                            dgcoldet.CAPTION = col.Caption;
                            dgcoldet.DATA_BIND = col.DataBind;
                            dgcoldet.WIDTH = col.Width;
                            dgcoldet.SUB_VALUE = col.SubValue;
                            dgcoldet.TOOL_TIPS = col.ToolTips;
                            dgcoldet.INPUT_TYPE = (int)col.InputType;
                            dgcoldet.FORMAT = col.Format;
                            dgcoldet.FOOTER_TEXT = col.FooterText;
                            dgcoldet.VISIBLE = col.Visible;
                            dgcoldet.MAX_LENGTH = col.MaxLength;
                            dgcoldet.CELL_ALIGN = (int)col.CellAlignment;
                            dgcoldet.ALLOW_EDIT = col.AllowEdit;
                            dgcoldet.REQUIRED = col.Required;
                            dgcoldet.SUPPRESS_ZERO = col.SuppressZero;
                            dgcoldet.SUPPRESS_ON = col.SuppressOn;
                            dgcoldet.DEFAULT_VALUE = col.DefaultValue;
                            dgcoldet.VALUE_MEMBER = col.ValueMember;
                            dgcoldet.DISP_MEMBER = col.DisplayMember;
                        }
                    }
                }
                // One status covers both tables: Add while the header has no ID, Edit once it has
                // one.
                AEDVStatus nEntSts = AEDVStatus.Add;
                if (dgColSet.ID > 0) nEntSts = AEDVStatus.Edit;
                await _db.UpdateAutoAsync("@YEAR.[DG_COL_SET]", nEntSts, dgColSet, dgColSetOld);
                if (dgColSet.ID < 1)
                {
                    // A new header's ID is read back as the table's current identity value so the
                    // detail rows can point to it.
                    dgColSet.ID = await _db.ExecScalerAsync<int>("SELECT IDENT_CURRENT('@YEAR.[DG_COL_SET]')");
                }
                foreach (DG_COL_SET_DET col in dgColSetDet)
                {
                    // Only unlinked detail rows take the header ID; rows loaded from a saved
                    // layout keep theirs.
                    if (col.DG_COL_SET_ID < 1)
                    {
                        col.DG_COL_SET_ID = dgColSet.ID;
                    }
                }
                await _db.UpdateAutoAsync("@YEAR.[DG_COL_SET_DET]", nEntSts, dgColSetDet, dgColSetDetOld);
                tSrv.ShowSuccess(localizer["Columns {0} Successfully.", nEntSts.ToString()]);
                // Reloads the saved layout after writing it.
                GetColumnSettings();
            }
            lColumnSetup = false;
        }

        private async void ResetColSetupModel()
        {
            if (Columns.Count > 0 && dgColSetExist)
            {
                // Uses the browser's confirm dialog and deletes nothing unless the user accepts.
                bool result = await _js.InvokeAsync<bool>("confirm", "Do you want to clear all settings?");
                if (result)
                {
                    // The saved layout is keyed by page and grid name, for example urlPage
                    // "orders" and Name "grdLines" give "orders.grdLines".
                    string pages = urlPage + "." + Name;
                    // Detail rows are deleted through a subquery on the header before the header
                    // rows themselves are deleted.
                    string sqlStr = "DELETE FROM @YEAR.[DG_COL_SET_DET] WHERE DG_COL_SET_ID IN (SELECT X.ID FROM @YEAR.[DG_COL_SET] X WHERE X.GRID_NAME = " + AllExtension.toSql(pages, "C", true) + "); ";
                    sqlStr += " DELETE FROM @YEAR.[DG_COL_SET] WHERE GRID_NAME = " + AllExtension.toSql(pages, "C", true) + ";";
                    await _db.UpdateSqlAsync(sqlStr);
                    tSrv.ShowError("Done");
                    GetColumnSettings();
                }
            }
        }

        /// <summary>
        /// Closes without saving. Changes already made by OnColumnSettingChanged stay on the
        /// columns, and updateColumns keeps its names.
        /// </summary>
        private void CloseColSetupModel()
        {
            lColumnSetup = false;
        }

        /// <summary>
        /// Per-group string and position values; instances are kept in GroupVals under a string
        /// key.
        /// </summary>
        private class clsGroup
        {
            public string Keys { get; set; }
            public string Fields { get; set; }
            public string FieldValues { get; set; }
            public string CurrentValue { get; set; }
            public string PreviousValue { get; set; }
            public string FooterValue { get; set; }
            public int PadLeft { get; set; }
            public int GrpRowNo { get; set; }
        }
    }
}
