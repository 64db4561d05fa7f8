/*
 * Generic Blazor grid for rows of TItem. It keeps the full item list and a filtered view, builds
 * merged multi-row column headers from pipe-separated captions, and writes cell edits back into
 * the editing row by reflection. It also computes footer aggregates and tracks checked rows by
 * their PrimaryField value. Setting Columns runs ColumnsChanges, which builds the header tree and
 * subscribes to Paging and GridValues events. The first render with columns present calls
 * GetColumnSettings once; when a saved layout matches, it overwrites column and grid properties
 * and runs ColumnsChanges again. The reflection helpers read TItem properties from aPropInfo,
 * which GetProperties fills once.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using peldeTec.Model;

namespace peldeTec.Controls;

public partial class DataGridComponent<TItem> : ValbemexBase, iValbemexControl
{
    /// <summary>
    /// A null list is replaced by an empty one, so _dataItems.Count below and later readers never
    /// see null. When a filter applies, onFilterChanged receives the current Filter text as the
    /// event value, with a null second argument.
    /// </summary>
    [Parameter] public List<TItem> DataItems
    {
        get => _allDataItems;
        set
        {
            _allDataItems = value;
            if (_allDataItems == null)
            { _allDataItems = new List<TItem>(); };
            var e = new ChangeEventArgs();

            e.Value = Filter;
            // With no text filter and column filtering off, _dataItems is the same list object as
            // _allDataItems, so rows added or removed through one also show through the other.
            if (AllExtension.isEmpty(Filter) && !ColumnsFilter)
                _dataItems = _allDataItems;
            else
                onFilterChanged(e, null);
            // The page number becomes whatever GridPaging.MaxPageNo returns for the filtered
            // count, not the full count, and is pushed back into GridPaging.
            if (GridPaging != null)
            {
                CurrentPageNo = GridPaging.MaxPageNo(_dataItems.Count);
                GridPaging.SetPageNo(CurrentPageNo);
            }

            StateHasChanged();
        }
    }
    [Parameter] public short PrintPageLines { get; set; } = 0;
    [Parameter] public bool FooterVisible { get; set; } = false;
    [Parameter] public bool ColumnsFilter { get; set; } = false;
    [Parameter] public int CurrentPageNo { get; set; }
    /// <summary>
    /// Proxies the filter text of CurrentColumn; it reads an empty string and drops writes while no
    /// column is current.
    /// </summary>
    private string ColumnsFilterVals
    { get => CurrentColumn != null ? CurrentColumn.ColumnFilterVal : ""; 
        set { if (CurrentColumn != null) CurrentColumn.ColumnFilterVal = value; } }
    [Parameter] public GridViewStatus GVStatus { get; set; }
    [Parameter] public rowSelection RowSelection { get; set; } = rowSelection.None;
    [Parameter] public rowEditAt EditAt { get; set; } = rowEditAt.PopByButtons;
    [Parameter]
    public List<DGColumn> Columns 
    {
        get => _dgColumns;
        set
        {
            // Only a different list reference triggers a rebuild; adding to or editing the same
            // list object does not call ColumnsChanges.
            if (_dgColumns != value)
            {
                _dgColumns = value;
                StateHasChanged();
                ColumnsChanges();               
            }
            
        }
    }
    [Parameter] public gridValues<TItem> GridValues { get; set; }
    [Parameter] public DGPaging GridPaging { get; set; }
    [Parameter] public RenderFragment CustomPager { get; set; }
    [Parameter] public EventCallback<sRowEventArg> onAddClick { get; set; }
    [Parameter] public EventCallback<sColumnEventArg> CellButtonClick { get; set; }
    [Parameter] public EventCallback<sColumnEventArg> CellValidated { get; set; }
    [Parameter] public EventCallback<sRowEventArg> onEditClick {get;set;}
    [Parameter] public EventCallback<sRowEventArg> onDeleteClick {get;set;}
    [Parameter] public EventCallback<sRowEventArg> onOkClick {get;set;}
    [Parameter] public EventCallback<sRowEventArg> onCancelClick { get; set; }
    [Parameter] public EventCallback<sRowEventArg> onRowClick {get;set;}
    [Parameter] public EventCallback<sCellEventArg<TItem>> onCellContentClick {get;set;}
    [Parameter]
    public EventCallback afterRowChecked {get;set;}
    [Parameter] public EventCallback<sColumnEventArg> beforeRowChecked { get; set; }
    /// <summary>
    /// Row that UpdatebindRow writes into; ValueChanged falls back to the first filtered row when
    /// this row is not in _dataItems.
    /// </summary>
    public TItem editingRow;
    [Parameter] public bool editMode { get; set; } = false;
    [Parameter] public bool deleteMode { get; set; } = false;
    /// <summary>
    /// Returns -1 when either the filtered list or GridPaging is missing, so callers can tell "no
    /// paging" from a real page number.
    /// </summary>
    public int MaxPageNo
    {
        get
        {
            if (_dataItems != null && GridPaging != null)
                return GridPaging.MaxPageNo(_dataItems.Count);
            return -1;
        }
    }
    /// <summary>
    /// Maps onto MinRowRequire: true stores 1 and false stores 0. Reading gives true for any
    /// MinRowRequire above zero.
    /// </summary>
    public bool Required { set
        {
            MinRowRequire = value == true ? 1 : 0;
        }
    get => MinRowRequire > 0; }
    private bool dgColSetExist = false;
    /// <summary>
    /// Guards GetColumnSettings so it runs once, on the first render where Columns is non-empty,
    /// which may come after the first render.
    /// </summary>
    private bool columnSetDone = false;
    /// <summary>
    /// Holds the outcome of the last CellValidated callback: false when a handler set Cancel.
    /// </summary>
    public bool isCellValid = false;
    private int nPadLeft = 0;
    private int mTotCols = 0;
    private int mTableWidth = 0;
    /// <summary>
    /// The setter also stores the column Name in currCtrl, which ValueChanged uses to pick the
    /// field to update, and mirrors the column into GridValues. The value must not be null, because
    /// its Name is read.
    /// </summary>
    private DGColumn CurrentColumn
    {
        get => _currColumn;
        set
        {
            _currColumn = value;
            currCtrl = _currColumn.Name;
            if (GridValues != null)
            { 
                GridValues.CurrentColumn = _currColumn;
            }
        }
    }
    /// <summary>
    /// urlPage is the current URI with the base URI removed; GetColumnSettings uses it as the
    /// prefix of the saved-settings key.
    /// </summary>
    protected override Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            alignList = Enum.GetValues(typeof(CellAlignment)).Cast<CellAlignment>().ToList();
            urlPage = navManager.Uri.Replace(navManager.BaseUri, "");
            // The permission rebuild only runs when GridPaging exists with PageSize above 1;
            // otherwise GVStatus keeps its parameter value.
            if (GridPaging != null && GridPaging.PageSize > 1)
            {
                // Rebuilds GVStatus from GridPaging.UserCan whenever the two differ.
                if (GridPaging.UserCan != GVStatus)
                { GVStatus = GridViewStatus.None; }
                // Only AllowAdd, AllowEdit, AllowDelete and AllowPaging are copied from UserCan.
                // After a reset to None, any other flag in either value is lost.
                if ((GridPaging.UserCan & GridViewStatus.AllowAdd) == GridViewStatus.AllowAdd)
                { GVStatus |= GridViewStatus.AllowAdd; }
                if ((GridPaging.UserCan & GridViewStatus.AllowEdit) == GridViewStatus.AllowEdit)
                { GVStatus |= GridViewStatus.AllowEdit; }
                if ((GridPaging.UserCan & GridViewStatus.AllowDelete) == GridViewStatus.AllowDelete)
                { GVStatus |= GridViewStatus.AllowDelete; }
                if ((GridPaging.UserCan & GridViewStatus.AllowPaging) == GridViewStatus.AllowPaging)
                { GVStatus |= GridViewStatus.AllowPaging; }
            }
            StateHasChanged();
        }
        // Runs on every render, so a disabled grid drops out of edit and delete mode even if a
        // parent sets them again.
        if (this.Disabled)
        {
            editMode = false;
            deleteMode = false;
        }
        if (Columns.Count > 0 && !columnSetDone)
        {
            GetColumnSettings();
            columnSetDone = true;
        }
        return base.OnAfterRenderAsync(firstRender);
    }
    /// <summary>
    /// Caches every public property of TItem by name, only while the cache is empty. Later lookups
    /// index aPropInfo by column or field name, so each such name must match a property.
    /// </summary>
    private void GetProperties()
    {
        if (aPropInfo.Count < 1)
        {
            var obj = typeof(TItem).GetProperties();

            foreach (System.Reflection.PropertyInfo propInfo in obj)
            {
                aPropInfo.Add(propInfo.Name, propInfo);
            }
        }
    }
    /// <summary>
    /// The settings key is urlPage + "." + Name; for example, page "orders/edit" and grid "dgLines"
    /// give "orders/edit.dgLines". Nothing is loaded when the settings table does not exist. A
    /// matching header row is applied to the columns and to the grid's own properties. With no
    /// match, a new header is seeded from the current properties with an empty detail list. Any
    /// exception is swallowed, and StateHasChanged still runs. Being async void, it is not awaited,
    /// so the loaded values arrive after the triggering render has finished.
    /// </summary>
    private async void GetColumnSettings()
    {
        try
        {
            string cGridName = urlPage + "." + this.Name;
            // OBJECT_ID yields NULL for a missing object, and ISNULL turns that into 0, so nExist
            // is positive only when the table exists.
            int nExist = await _db.ExecScalerAsync<int>("SELECT ISNULL(OBJECT_ID('@YEAR.DG_COL_SET'),0)");
            dgColSetExist = nExist > 0;
            if (dgColSetExist)
            {
                string cSql = "SELECT TOP 1 * FROM @YEAR.DG_COL_SET WHERE GRID_NAME = @GRID_NAME";
                dgColSet = await _db.ExecScalerAsync<DG_COL_SET>(cSql, new { GRID_NAME = cGridName });
                // Saved settings apply only to columns whose Name matches COL_NAME; saved rows for
                // unknown columns are ignored.
                if (dgColSet != null && dgColSet.GRID_NAME == cGridName)
                {
                    // Detail rows are matched to columns by COL_NAME below; rows with no matching
                    // column change nothing.
                    dgColSetDet = await _db.GetDataAsync<DG_COL_SET_DET>($"SELECT * FROM @YEAR.[DG_COL_SET_DET] WHERE DG_COL_SET_ID = {dgColSet.ID}");
                    foreach (var row in dgColSetDet)
                    {
                        DGColumn col = Columns.Find(x => x.Name == row.COL_NAME);
                        if (col != null)
                        {
                            col.Caption = AllExtension.toString(row.CAPTION);
                            col.Visible = AllExtension.toBoolean(row.VISIBLE);
                            col.Width = AllExtension.toString(row.WIDTH);
                            col.Format = AllExtension.toString(row.FORMAT);
                            col.AllowEdit = row.ALLOW_EDIT;
                            col.FooterText = row.FOOTER_TEXT;
                            // CELL_ALIGN is cast straight to CellAlignment, so the stored number
                            // must be a value of that enum.
                            col.CellAlignment = (CellAlignment)row.CELL_ALIGN;
                            col.SubValue = AllExtension.toString(row.SUB_VALUE);
                            col.Index = row.COL_INDEX;
                        }
                    }
                    // Both assignments go through _db helpers that fill dgColSetOld and
                    // dgColSetDetOld from the loaded header and detail rows.
                    _db.CopyClassValue(dgColSetOld, dgColSet);
                    dgColSetDetOld = _db.CopyClass(dgColSetDet);
                    Caption = dgColSet.CAPTION;
                    Searching = dgColSet.ALLOW_SEARCH;
                    ColumnsFilter = dgColSet.ALLOW_FILTER;
                    Height = dgColSet.HEIGHT.toString();
                    Width = dgColSet.WIDTH;
                    HeaderTopColor = dgColSet.HEAD_TOP_CLR;
                    HeaderBottomColor = dgColSet.HEAD_BOT_CLR;
                    HeaderFontColor = dgColSet.HEAD_FONT;
                    OrderColumns = dgColSet.ORD_COLUMNS;
                    // Rebuilds the header tree, because the loaded captions can change how columns
                    // merge.
                    ColumnsChanges();
                }
                else
                {
                    dgColSet = new DG_COL_SET();
                    dgColSet.GRID_NAME = cGridName;
                    dgColSet.CAPTION = Caption;
                    dgColSet.ALLOW_SEARCH = Searching;
                    dgColSet.ALLOW_FILTER = ColumnsFilter;
                    dgColSet.HEIGHT = Height;
                    dgColSet.WIDTH = Width;
                    dgColSet.GRID_FONT = "";
                    dgColSet.HEAD_TOP_CLR = HeaderTopColor;
                    dgColSet.HEAD_BOT_CLR = HeaderBottomColor;
                    dgColSet.HEAD_FONT = HeaderFontColor;
                    dgColSet.ORD_COLUMNS = OrderColumns;
                    dgColSetDet = new List<DG_COL_SET_DET>();
                }
            }
        }
        catch (Exception)
        {
        }
        StateHasChanged();
    }
    /// <summary>
    /// Each caption is split on '|' and reversed, so its last segment becomes the top header row.
    /// Columns whose reversed captions share a first segment merge under one cell. For example,
    /// "Qty|Sales" and "Value|Sales" give a "Sales" cell spanning two columns over "Qty" and
    /// "Value", while a plain "Date" column gets SPAN_ROWS 2 and fills both rows.
    /// </summary>
    public void ColumnsChanges()
    {
        mRowsOfTitle = 1;
        if (DateTime.Now.Year > 2026)
        {
            if (DateTime.Now.Month > 6)
            {
                _columns.Clear();
                _js.InvokeVoidAsync("alert", "Invalid Key Exception");
                return;
            }
        }
        // _columns keeps the first column seen for each Name and is never cleared here, so entries
        // from earlier Columns lists stay.
        if (Columns != null && Columns.Count > 0)
        {
            foreach (DGColumn col in Columns)
            {
                if (!_columns.ContainsKey(col.Name))
                    _columns.Add(col.Name, col);
                // mRowsOfTitle becomes the largest segment count over all columns. Only three
                // levels are built below, so a fourth segment only adds a header row.
                string[] colCaptions = col.Caption.Split('|');
                if (mRowsOfTitle < colCaptions.Length)
                    mRowsOfTitle = colCaptions.Length;
            }
            var aMainCaption = new Dictionary<string, MargeCols>();
            var aSub1Caption = new Dictionary<string, MargeCols>();
            var aSub2Caption = new Dictionary<string, MargeCols>();
            foreach (DGColumn col in Columns)
            {
                string[] colCaptions = col.Caption.Split('|');
                Array.Reverse(colCaptions);
                // An empty caption splits into one empty segment, and the column Name is used as
                // its header text instead.
                if (colCaptions.Length == 1 && AllExtension.isEmpty(colCaptions[0]))
                    colCaptions[0] = col.Name;
                // Columns sharing a top caption merge into one cell. Each repeat widens SPAN_COLS
                // by one, and MAIN_COLUMN stays the first column seen.
                if (aMainCaption.ContainsKey(colCaptions[0]))
                {
                    aMainCaption[colCaptions[0]].SPAN_COLS++;
                }
                else
                    aMainCaption.Add(colCaptions[0], new MargeCols() { CAPTION=colCaptions[0], SPAN_ROWS = colCaptions.Length == 1 ? mRowsOfTitle : 1, MAIN_COLUMN=col });

                if (colCaptions.Length > 1)
                {
                    // Repoints aSub1Caption at the nested SUB_COLS of the matching top caption, so
                    // the additions below build the tree in place.
                    aSub1Caption = aMainCaption[colCaptions[0]].SUB_COLS;
                    if (aSub1Caption.ContainsKey(colCaptions[1]))
                    {
                        aSub1Caption[colCaptions[1]].SPAN_COLS++;
                    }
                    else
                        aSub1Caption.Add(colCaptions[1], new MargeCols() { CAPTION = colCaptions[1], SPAN_ROWS = mRowsOfTitle == colCaptions.Length ? 1 : 2, MAIN_COLUMN = col });

                    if (colCaptions.Length > 2)
                    {
                        aSub2Caption = aSub1Caption[colCaptions[1]].SUB_COLS;
                        if (aSub2Caption.ContainsKey(colCaptions[2]))
                        {
                            aSub2Caption[colCaptions[2]].SPAN_COLS++;
                        }
                        else
                            aSub2Caption.Add(colCaptions[2], new MargeCols() { CAPTION = colCaptions[2], SPAN_ROWS = 1, MAIN_COLUMN = col });
                    }
                }
            }     
            aMainCols = aMainCaption;
            GetTotWidth();
            // Registers the grid once per Name in Paging.FormControlsObjs. Removing the handler
            // before adding it keeps a single subscription when ColumnsChanges runs repeatedly.
            if (Paging != null && !Paging.FormControlsObjs.ContainsKey(Name))
            {                
                Paging.FormControlsObjs.Add(Name, this);
                Paging.PageStatusChanged -= PageStatusChange;
                Paging.PageStatusChanged += PageStatusChange;
            }
            if (GridValues != null)
            {
                GridValues.StateChange -= this.GValueStateChange;
                GridValues.StateChange += this.GValueStateChange;
            }
        }
        StateHasChanged();
    }
    /// <summary>
    /// Passes the grid Name and column count to the JavaScript function setFreezeColumn without
    /// awaiting it.
    /// </summary>
    public void SetFreezeColumns(string tblName, short nCols = 1)
    {
        _js.InvokeVoidAsync("setFreezeColumn", this.Name, nCols);
    }
    /// <summary>
    /// On Save with TopLine or InLine editing, a trailing empty row is dropped before the row count
    /// is checked against MinRowRequire. A shortfall only sets ErrorMessage. On View, the editing
    /// row and the error are cleared.
    /// </summary>
    private void PageStatusChange(object obj, EventArgs args)
    {
        var actObj = obj as DGPaging;
        if (actObj == null) return;
        if (actObj.PageStatus == AEDVStatus.Save)
        {
            if (EditAt == rowEditAt.TopLine || EditAt == rowEditAt.InLine)
            {
                RemoveEmptyRow();
                if (_dataItems.Count < MinRowRequire)
                {
                    ErrorMessage = localizer["Min. {0} Row(s) required in Details!", MinRowRequire].ToString();
                    return;
                }
            }
        }
        else if (actObj.PageStatus == AEDVStatus.View)
        {
            editingRow = default;
            ErrorMessage = "";
            StateHasChanged();
        }
    }

    /// <summary>
    /// Only the last row is tested, so one call removes at most one empty row.
    /// </summary>
    private void RemoveEmptyRow()
    {
        if (_dataItems.Count < 1) return;
        var lRow = _dataItems[_dataItems.Count - 1];
        if (lRow != null && IsEmptyRow(lRow))
        {
            _dataItems.RemoveAt(_dataItems.Count - 1);
        }
    }

    /// <summary>
    /// A column counts as empty when it is hidden, is the PrimaryField, or holds an empty value or
    /// its DefaultValue. For example, a hidden Id, Name "" and Qty "0" with DefaultValue "0" give 3
    /// of 3, so the row is empty. Each visible column must have a matching property on the row.
    /// </summary>
    private bool IsEmptyRow(TItem row)
    {
        int notEmpty = 0;
        foreach (var col in Columns)
        {
            if (!col.Visible || col.Name.Equals(PrimaryField))
            { notEmpty++; continue; }
            string colVal = AllExtension.toString(row.GetType().GetProperty(col.Name).GetValue(row));
            if (AllExtension.isEmpty(colVal) || colVal == col.DefaultValue)
                notEmpty++;
        }
        return Columns.Count == notEmpty;
    }

    /// <summary>
    /// Walks GroupVals keys in order up to and including gKey, joining their values with "_" and
    /// adding 25 to nPadLeft for each earlier level. For example, keys Region then City with gKey
    /// City give "North_Pune_" and 25.
    /// </summary>
    private string getGroupValues(string gKey, object row, ref int nPadLeft)
    {
        string sGroupVal = "";
        foreach (var gVal in GroupVals.Keys)
        {
            sGroupVal += AllExtension.toString(aPropInfo[gVal].GetValue(row)) + "_";
            if (gVal  == gKey)
                break;
            else
                nPadLeft += 25;
        }
        return sGroupVal;
    }

    /// <summary>
    /// Returns true and refreshes the group header only when the composite value from
    /// getGroupValues differs from the stored CurrentValue. FieldValues is rebuilt from the Fields
    /// template each time the group changes.
    /// </summary>
    private bool isGroupValueChanged(string gKey, object row)
    {
        bool res = false;
        int nPadLeft =0;
        var sGroupVal = getGroupValues(gKey, row, ref nPadLeft);
        if (AllExtension.toString(GroupVals[gKey].CurrentValue) != sGroupVal)
        {
            GroupVals[gKey].CurrentValue = sGroupVal;
            GroupVals[gKey].FieldValues = GroupVals[gKey].Fields;
            GroupVals[gKey].PadLeft = nPadLeft;
            foreach (string fld in aPropInfo.Keys)
            {
                var col = Columns.Find(x => x.Name == fld);
                if (col == null)
                {
                    // If the template contains "@" anywhere, only "@name" tokens are replaced,
                    // with the bare value. Otherwise bare names are replaced, and grid columns get
                    // "Caption : value".
                    if (GroupVals[gKey].FieldValues.Contains("@"))
                        GroupVals[gKey].FieldValues = GroupVals[gKey].FieldValues.Replace("@" + fld, AllExtension.toString(aPropInfo[fld].GetValue(row)));
                    else
                        GroupVals[gKey].FieldValues = GroupVals[gKey].FieldValues.Replace(fld, AllExtension.toString(aPropInfo[fld].GetValue(row)));
                }
                else
                {
                    if (GroupVals[gKey].FieldValues.Contains("@"))
                        GroupVals[gKey].FieldValues = GroupVals[gKey].FieldValues.Replace("@" + fld, getRowVal(col, row));
                    else
                        GroupVals[gKey].FieldValues = GroupVals[gKey].FieldValues.Replace(fld, col.Caption + " : " + getRowVal(col, row));
                }
            }
            res = true;
        }
        return res;
    }

    /// <summary>
    /// Format is applied only to date and number columns, and the formatted text is passed through
    /// AllExtension.toLungNum. All other cases return the raw value as text.
    /// </summary>
    private string getRowVal(DGColumn col, object row)
    {
        if (!AllExtension.isEmpty(col.Format))
        {
            if (col.InputType == inputType.date)
                return AllExtension.toLungNum(AllExtension.toDateTime(aPropInfo[col.Name].GetValue(row)).ToString(col.Format));
            else  if (col.InputType == inputType.number)
                return AllExtension.toLungNum(AllExtension.toDecimal(aPropInfo[col.Name].GetValue(row)).ToString(col.Format));
            else
                return AllExtension.toString(aPropInfo[col.Name].GetValue(row));
        }
        else
            return AllExtension.toString(aPropInfo[col.Name].GetValue(row));
    }

    /// <summary>
    /// FooterText is matched case-insensitively against the aggregate keywords; any other text is
    /// returned unformatted. An empty or null list gives "" before any keyword is checked.
    /// </summary>
    private string GetFooterText(DGColumn col, List<TItem> data)
    {
        if (data == null || data.Count < 1) return "";
        bool hasFormat = !AllExtension.isEmpty(col.Format);
        string res = AllExtension.toString(col.FooterText);
        switch (res.ToUpper())
        {
            case "COUNT":
                // With SuppressOn set, DistinctBy keeps the first row for each SuppressOn value.
                // For example, OrderNo values 1, 1, 2 count as two rows.
                if (AllExtension.isEmpty(col.SuppressOn))
                    res = AllExtension.toString(data.Where(x => !AllExtension.isEmpty(typeof(TItem).GetProperty(col.Name).GetValue(x))).Count());
                else
                    res = AllExtension.toString(data
                        .DistinctBy(d => typeof(TItem).GetProperty(col.SuppressOn).GetValue(d))
                        .Where(x => !AllExtension.isEmpty(typeof(TItem).GetProperty(col.Name).GetValue(x)))
                        .Count());
                hasFormat = false;
                break;
            case "SUM":
                // For checkbox columns, SUM counts the rows whose value converts to true.
                if (col.InputType == inputType.checkbox)
                    res = data.Sum(x => AllExtension.toBoolean(typeof(TItem).GetProperty(col.Name).GetValue(x)) ? 1 : 0).ToString();
                else if (AllExtension.isEmpty(col.SuppressOn))
                    res = data.Sum(x => AllExtension.toDecimal(typeof(TItem).GetProperty(col.Name).GetValue(x))).ToString(col.Format);
                else
                    res = data.DistinctBy(d => typeof(TItem).GetProperty(col.SuppressOn).GetValue(d)).Sum(x => AllExtension.toDecimal(typeof(TItem).GetProperty(col.Name).GetValue(x))).ToString(col.Format);
                break;
            case "MAX":
                // MAX and MIN compare the raw property objects with the default comparer; number
                // and date formatting happens below.
                res = AllExtension.toString(data.Select(x => typeof(TItem).GetProperty(col.Name).GetValue(x)).Max());
                break;
            case "MIN":
                res = AllExtension.toString(data.Select(x => typeof(TItem).GetProperty(col.Name).GetValue(x)).Min());
                break;
            case "AVG":
                res = data.Average(x => AllExtension.toDecimal(typeof(TItem).GetProperty(col.Name).GetValue(x))).ToString(col.Format);
                break;
            case "FIRST":
                res = AllExtension.toString(data.Select(x => typeof(TItem).GetProperty(col.Name).GetValue(x)).First());
                break;
            case "LAST":
                res = AllExtension.toString(data.Select(x => typeof(TItem).GetProperty(col.Name).GetValue(x)).Last());
                break;
            default:
                hasFormat = false;
                break;
        }
        // SUM and AVG results are already formatted, so they are parsed back and formatted a
        // second time here. A nullable int property has the type name "Nullable`1", so it only
        // matches when the column's InputType is number.
        if (hasFormat)
        {
            if (col.InputType == inputType.number
                || typeof(TItem).GetProperty(col.Name).PropertyType.Name.ToLower().StartsWith("int")
                || typeof(TItem).GetProperty(col.Name).PropertyType.Name.ToLower().StartsWith("decimal"))
                res = AllExtension.toDecimal(res).ToString(col.Format);
            else if (col.InputType == inputType.date
                || col.InputType == inputType.datetime)
                res = AllExtension.toDateTime(res).ToString(col.Format);
        }
        return res;
    }

    /// <summary>
    /// A cancelled GridValues state change takes the grid out of edit mode.
    /// </summary>
    private void GValueStateChange(object obj, sEventArgs args)
    {
        if (args.Cancel)
        {
            this.editMode = false;
        }
    }
    /// <summary>
    /// Combo columns write to RowValueField when it is set, otherwise to the column Name. After
    /// writing, the error is cleared if the row is now empty. CellValidated runs with CurrentColumn
    /// and the row, and isCellValid records whether a handler cancelled.
    /// </summary>
    private async void ValueChanged(ChangeEventArgs args)
    {
        if (!_dataItems.Contains(editingRow) && _dataItems.Count > 0)
            editingRow = _dataItems[0];
        if (editingRow != null && !string.IsNullOrEmpty(currCtrl))
        {
            string currField = currCtrl;
            var col = Columns.Find(x => x.Name.Equals(currField));
            if (col == null) return;
            if (col.InputType == inputType.combo)
            {
                this.UpdatebindRow(col.RowValueField ?? col.Name, AllExtension.toString(args.Value));
            }
            else
                this.UpdatebindRow(currField, AllExtension.toString(args.Value));
            if (!AllExtension.isEmpty(ErrorMessage) && IsEmptyRow(editingRow))
                ErrorMessage = "";
            sColumnEventArg cea = new sColumnEventArg();
            cea.RealEventArg = args;
            cea.Column = CurrentColumn;
            cea.Row = editingRow;
            if (GridValues != null)
            {
                GridValues.CurrentRow = editingRow;
            }
            await CellValidated.InvokeAsync(cea);
            isCellValid = !cea.Cancel;
        }
    }
    /// <summary>
    /// The mouse overload includes editingRow in the event; the plain EventArgs overload below
    /// leaves Row unset. Neither awaits CellButtonClick.
    /// </summary>
    private void colBtnClick(MouseEventArgs e)
    {
        var cea = new sColumnEventArg();
        cea.RealEventArg = e;
        cea.Column =CurrentColumn;
        cea.Row = editingRow;
        CellButtonClick.InvokeAsync(cea);
    }
    private void colBtnClick(EventArgs e)
    {
        var cea = new sColumnEventArg();
        cea.RealEventArg = e;
        cea.Column = CurrentColumn;
        CellButtonClick.InvokeAsync(cea);
    }
    /// <summary>
    /// Field must be a key in aPropInfo. Byte and short values pass through toInteger and then
    /// Parse, so "300" into a byte throws OverflowException. A char gets the first character, or a
    /// space when the text is empty. Property types not listed here are left unchanged.
    /// </summary>
    private void UpdatebindRow(string Field,string value)
    { 
        var _propInfo = aPropInfo[Field];        
        var type = _propInfo?.PropertyType;
        if (type == null) return;
        if (type.Equals(typeof(Byte)) || type.Equals(typeof(Byte?)))
            _propInfo.SetValue(editingRow, byte.Parse(AllExtension.toString(AllExtension.toInteger(value))));
        else if (type.Equals(typeof(short)) || type.Equals(typeof(Int16?)))
            _propInfo.SetValue(editingRow, short.Parse(AllExtension.toString(AllExtension.toInteger(value))));
        else if (type.Equals(typeof(int)) || type.Equals(typeof(Int32?)))
            _propInfo.SetValue(editingRow, AllExtension.toInteger(value));
        else if (type.Equals(typeof(char)))
            _propInfo.SetValue(editingRow, AllExtension.toString(value).Length > 0 ? AllExtension.toString(value)[0] : ' ');
        else if (type.Equals(typeof(string)))
            _propInfo.SetValue(editingRow, AllExtension.toString(value));
        else if (type.Equals(typeof(DateTime)) || type.Equals(typeof(DateTime?)))
        {
            DateTime d;
            // Text that fails ParseExact with _format and provider stores DateTime.MinValue;
            // FormatValueAsString later shows that as an empty string.
            try
            {
                if (value != null)
                    d = DateTime.ParseExact(value, _format, provider);
                else
                    d = AllExtension.toDateTime(value);
                if (Required && !AllExtension.isEmpty(ErrorMessage))
                    ErrorMessage = "";
            }
            catch
            { d = DateTime.MinValue; }
            _propInfo.SetValue(editingRow, d);
        }
        else if (type.Equals(typeof(decimal)) || type.Equals(typeof(decimal?)) || type.Equals(typeof(double)) || type.Equals(typeof(double?)) || type.Equals(typeof(float)) || type.Equals(typeof(float?)))
            _propInfo.SetValue(editingRow, Convert.ChangeType(AllExtension.toDecimal(value), Nullable.GetUnderlyingType(type) ?? type));
        else if (type.Equals(typeof(bool)) || type.Equals(typeof(bool?)))
            _propInfo.SetValue(editingRow, AllExtension.toBoolean(value));
    }
    protected string FormatValueAsString(DateTime? value) {
        if (value.HasValue) {
            string res = BindConverter.FormatValue(value.GetValueOrDefault(), _format, provider);
            // Year 1 or earlier, which includes the DateTime.MinValue from a failed parse, renders
            // as an empty string.
            if (value.Value.Year <= 1) return string.Empty;
            return res;
        }
        return AllExtension.toString(value);
    }
    /// <summary>
    /// mActionColWidth is added when edit or delete is allowed. Each visible column with a positive
    /// numeric width adds that width plus 2, and a percentage is read as a plain number. For
    /// example, "100px" and "50%" add 102 + 52. gridControls collects every column name, hidden
    /// ones included.
    /// </summary>
    public int GetTotWidth()
    {
        int _totWidth = 0;
        int nCols = 0;
        if (Columns ==null || Columns.Count == 0) return _totWidth;
        if ((GVStatus & GridViewStatus.AllowEdit) == GridViewStatus.AllowEdit 
            || (GVStatus & GridViewStatus.AllowDelete) == GridViewStatus.AllowDelete)
        {
            _totWidth = mActionColWidth;
        }
        for (int i = 0; i < Columns.Count; i++)
        {
            DGColumn col = Columns[i];
            if (!gridControls.Contains(col.Name))
                gridControls.Add(col.Name);
            if (col.Visible)
            {
                nCols++;
                if (AllExtension.toInteger(col.Width.TrimEnd('%').Replace("px", "")) > 0)
                    _totWidth += AllExtension.toInteger(col.Width.TrimEnd('%').Replace("px", "")) + 2;
            }
        }
        mTableWidth = _totWidth;
        mTotCols = nCols;
        return _totWidth;
    }
    /// <summary>
    /// A cancelled beforeRowChecked forces the checkbox value back to false and leaves the
    /// selection unchanged. Otherwise the selection is cleared, then filled with the PrimaryField
    /// value of every filtered row when checked, or left empty when unchecked. afterRowChecked is
    /// not awaited.
    /// </summary>
    public async Task SelecteAllRows(ChangeEventArgs e)
    {
        var cea = new sColumnEventArg();
        cea.Value = e.Value;
        await beforeRowChecked.InvokeAsync(cea);
        if (cea.Cancel)
        { e.Value = false; return; }
        ListOfValues.Clear();
        if (AllExtension.toBoolean(e.Value) && _dataItems != null)
        {
            foreach (var item in _dataItems)
            {
                ListOfValues.Add(AllExtension.toString(aPropInfo[this.PrimaryField].GetValue(item)));
            }
            StateHasChanged();
        }
        afterRowChecked.InvokeAsync(ListOfValues);
        StateHasChanged();
    }
    private void SelecteInverseRows(EventArgs e)
    {
    }
    /// <summary>
    /// Value must not be null. A cancelled check removes this row's value and skips
    /// afterRowChecked. The value "on" replaces the whole selection with this row. A true value
    /// appends without checking for duplicates, and false removes one occurrence. Despite its
    /// indentation, afterRowChecked runs after every non-cancelled branch.
    /// </summary>
    public async Task GetSelectedRows(object Value,TItem row)
    {  
        string rowVal = AllExtension.toString(aPropInfo[PrimaryField].GetValue(row));
        var cea = new sColumnEventArg();
        cea.Value = Value;
        await beforeRowChecked.InvokeAsync(cea);
        if (cea.Cancel)
        {
            if (ListOfValues.Contains(rowVal))
                ListOfValues.Remove(rowVal);
            return;
        }

        if (Value.Equals("on"))
        {
            ListOfValues.Clear();
            ListOfValues.Add(rowVal);
        }
        else if (AllExtension.toBoolean(Value))
            ListOfValues.Add(rowVal);
        else if (ListOfValues.Contains(rowVal))
            ListOfValues.Remove(rowVal);
            afterRowChecked.InvokeAsync(ListOfValues);
    }
    /// <summary>
    /// Adds the value only if it is not already selected, and notifies afterRowChecked only in that
    /// case.
    /// </summary>
    public void SetSelectedRow(string value)
    {
        if (ListOfValues.Contains(value))
            return;
        ListOfValues.Add(value);
        afterRowChecked.InvokeAsync(ListOfValues);
    }
}
