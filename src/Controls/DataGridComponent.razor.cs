/*
 * Filters, sorts, pages and edits the rows of a generic Blazor data grid in place, reading and
 * writing cells by reflection through aPropInfo, which is keyed by column name. Two lists are
 * shared: _allDataItems holds every row, and _dataItems holds the rows left after filtering and
 * sorting, so adds and deletes touch both. Row commands move the grid through editingRow, editMode
 * and deleteMode: Add, Edit or Delete set them, OkClick commits and clears them, and each raises a
 * callback whose handler may set Cancel. Keyboard handlers move focus across gridControls and
 * FormControls by name and open or close combo dropdowns through JavaScript interop calls.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace peldeTec.Controls
{
    public partial class DataGridComponent<TItem>: ValbemexBase, iValbemexControl
    {
        /// <summary>
        /// Checks one row against both the global Filter and the per-column filters. A Filter match
        /// in any visible column returns true at once; otherwise the row passes only when every
        /// column that has a ColumnFilterVal matches. With ColumnsFilter off, nCompareCount starts
        /// at -1, so the final equality cannot hold and only a Filter match shows the row. Example:
        /// two columns have filter values; if both match the result is 2 == 2, true, and if one
        /// matches it is 1 == 2, false.
        /// </summary>
        public bool IsVisible(TItem row)
        {
            if (string.IsNullOrEmpty(Filter) && !ColumnsFilter) return true;
            int nFilterCount = 0, nCompareCount = 0;
            if (!ColumnsFilter) nCompareCount = -1;

            foreach (var col in Columns)
            {
                if (!col.Visible || !aPropInfo.ContainsKey(col.Name)) continue;
                // Cell text comes from the reflected property. A column with a SubValue appends
                // that second property after a space, so filters see both values as one string.
                string val = aPropInfo[col.Name].GetValue(row).toString();
                if (!col.SubValue.isEmpty()) val += " " + aPropInfo[col.SubValue].GetValue(row).toString();
                if (Filter.Length > 0 && val.contains(Filter, ',')) return true;
                if (ColumnsFilter)
                {
                    if (col.ColumnFilterVal != null && col.ColumnFilterVal.Length > 0) nCompareCount += 1;
                    if (col.ColumnFilterVal != null && col.ColumnFilterVal.Length > 0 &&
                        val.contains(col.ColumnFilterVal, ',')) nFilterCount += 1;
                }
            }
            return nFilterCount == nCompareCount;
        }

        /// <summary>
        /// Rebuilds _dataItems from _allDataItems. Any call other than a global search change,
        /// including e == null to reapply the filters, narrows the list column by column, so a row
        /// must match every column filter.
        /// </summary>
        private void onFilterChanged(ChangeEventArgs? e, DGColumn column = null)
        {
            if (e != null && column == null && Columns.Count > 0)
            {
                var lstData = new List<TItem>();
                foreach (var col in Columns)
                {
                    if (!col.Visible || !aPropInfo.ContainsKey(col.Name)) continue;
                    // A column without a lookup DataSource, or without a DisplayMember, is matched
                    // on its own cell text through GetFilterState.
                    if (col.DataSource == null || col.DisplayMember.toString().Length < 1)
                    {
                        // Each column searches the full list; a row shows when any column matches.
                        lstData.AddRange(_allDataItems.FindAll(x => GetFilterState(aPropInfo[col.Name].GetValue(x).toString(), e.Value.toString(), col.InputType)));
                    }
                    else if (col.DataSource != null)
                    {
                        // For lookup columns the typed text is matched against the DisplayMember
                        // of the source rows. A data row is kept when its cell equals the
                        // ValueMember of any matching source row. Properties are read from the
                        // first source row's type, so all source rows are expected to share it.
                        var rows = col.DataSource.Cast<object>().ToList();
                        if (rows != null && rows.Count > 0)
                        {
                            PropertyInfo propVal = rows[0].GetType().GetProperty(col.ValueMember), propText = rows[0].GetType().GetProperty(col.DisplayMember);
                            var oSrc = rows.FindAll(x => propText.GetValue(x).contains(e.Value, ','));
                            lstData.AddRange(_allDataItems.FindAll(x => oSrc.Exists(s => propVal.GetValue(s).equals(aPropInfo[col.Name].GetValue(x)))));
                        }
                    }
                }
                // lstData can hold a row once for each column it matched. Filtering _allDataItems
                // by that list removes the duplicates and keeps the original row order.
                _dataItems = _allDataItems.FindAll(lstData.Contains);
            }
            else
            {
                var lstData = _allDataItems;
                foreach (var col in Columns)
                {
                    // The changed column's new value is stored before the loop reads it, so the
                    // other columns keep their earlier filter values and all of them apply
                    // together.
                    if (e != null && column != null && col == column) col.ColumnFilterVal = e.Value.toString();
                    if (!col.Visible || !aPropInfo.ContainsKey(col.Name) || col.ColumnFilterVal.isEmpty()) continue;
                    if (col.DataSource == null || col.ValueMember.toString().Length < 1)
                    {
                        // Each pass filters the output of the one before, so column filters
                        // combine with AND.
                        lstData = lstData.FindAll(x => GetFilterState(aPropInfo[col.Name].GetValue(x).toString(), col.ColumnFilterVal, col.InputType));
                    }
                    else
                    {
                        var rows = col.DataSource.Cast<object>().ToList();
                        if (rows != null && rows.Count > 0)
                        {
                            PropertyInfo propVal = rows[0].GetType().GetProperty(col.ValueMember), propText = rows[0].GetType().GetProperty(col.DisplayMember);
                            var oSrc = rows.FindAll(x => propText.GetValue(x).contains(col.ColumnFilterVal, ','));
                            lstData = lstData.FindAll(x => oSrc.Exists(s => propVal.GetValue(s).equals(aPropInfo[col.Name].GetValue(x))));
                        }
                    }
                }
                _dataItems = lstData;
            }
            // The page number is recomputed from the filtered row count through GridPaging and
            // then pushed back to it, so the pager follows the new count.
            if (GridPaging != null)
            {
                CurrentPageNo = GridPaging.MaxPageNo(_dataItems.Count);
                GridPaging.SetPageNo(CurrentPageNo);
                StateHasChanged();
            }
        }
        /// <summary>
        /// Matches one cell against one filter entry. A leading '=', '!', '&lt;' or '&gt;' is an
        /// operator and is stripped. Number columns then compare as decimals, and date or datetime
        /// columns compare as dates when the rest of the entry parses as a date. Example on a
        /// number column: filter '&lt;10' with cell '7' compares 7 &lt; 10, true. An empty filter
        /// matches everything.
        /// </summary>
        private bool GetFilterState(string Val, string compareVal, inputType iType)
        {
            if (compareVal.Length < 1) return true;
            switch (compareVal[0])
            {
                case '=': compareVal = compareVal.Substring(1);
                    if (iType == inputType.number) return Val.toDecimal() == compareVal.toDecimal();
                    else if (DateTime.TryParse(compareVal, out _) && (iType == inputType.date || iType == inputType.datetime))
                    { return Val.toDateTime() == compareVal.toDateTime(); }
                    // '=' and '!' on a text column, or with a value that does not parse as a date,
                    // fall back to the equals extension.
                    return Val.equals(compareVal);
                case '!': compareVal = compareVal.Substring(1);
                    if (iType == inputType.number) return (Val.toDecimal() != compareVal.toDecimal());
                    else if (DateTime.TryParse(compareVal, out _) && (iType == inputType.date || iType == inputType.datetime))
                    { return Val.toDateTime() != compareVal.toDateTime(); }
                    return !Val.equals(compareVal);
                case '<': compareVal = compareVal.Substring(1);
                    if (iType == inputType.number) return Val.toDecimal() < compareVal.toDecimal();
                    else if (DateTime.TryParse(compareVal, out _) && (iType == inputType.date || iType == inputType.datetime))
                    { return Val.toDateTime() < compareVal.toDateTime(); }
                    // '<' and '>' have no text form. The switch breaks and the stripped value goes
                    // to the plain contains test below, so '>ab' on a text column searches for
                    // 'ab'.
                    break;
                case '>': compareVal = compareVal.Substring(1);
                    if (iType == inputType.number) return Val.toDecimal() > compareVal.toDecimal();
                    else if (DateTime.TryParse(compareVal, out _) && (iType == inputType.date || iType == inputType.datetime))
                    { return Val.toDateTime() > compareVal.toDateTime(); }
                    break;
            }
            // With no operator, the whole entry is searched for with the contains extension.
            return Val.contains(compareVal, ',');
        }

        /// <summary>
        /// The check also fails when the grid has rows and IsEmptyRow reports the first row as
        /// empty, even if the row count meets MinRowRequire.
        /// </summary>
        public bool CheckValidation()
        {
            // The check sets ErrorMessage, which is cleared when the rows pass, and returns false
            // while it is set.
            if (MinRowRequire > _dataItems.Count || (_dataItems.Count > 0 && IsEmptyRow(_dataItems[0])))
            {
                ErrorMessage = $"{localizer["Min. {0} Row(s) required in Details!", MinRowRequire]}";
            }
            else ErrorMessage = string.Empty;
            return AllExtension.isEmpty(ErrorMessage);
        }

        /// <summary>
        /// Adds a row after checking the current one. When editingRow is still in the list, the
        /// Caption of every visible Required column whose value is null or empty is collected, and
        /// the add stops with one error listing them, such as 'Qty,Price'. Only InLine and TopLine
        /// editing create a row here; other modes only raise onAddClick with no row. Because the
        /// method is async void, callers cannot await it.
        /// </summary>
        public async void AddClick()
        {
            if (Disabled || (GVStatus & GridViewStatus.AllowAdd) != GridViewStatus.AllowAdd) return;
            if (editingRow != null && _dataItems.Count > 0 && _dataItems.IndexOf(editingRow) >= 0)
            {
                string cMessage = "";
                foreach (var col in Columns)
                {
                    if (col.Required && col.Visible)
                    {
                        object val = aPropInfo[col.Name].GetValue(editingRow);
                        if (val == null || val.isEmpty())
                        {
                            cMessage += col.Caption + ",";
                        }
                    }
                }
                if (cMessage.Length > 0)
                {
                    tSrv.ShowError($"{localizer["{0} is required!", cMessage.TrimEnd(',')]}");
                    return;
                }
            }
            if (EditAt == rowEditAt.InLine || EditAt == rowEditAt.TopLine)
            {
                lastEditingRow = editingRow;
                // The new row is built by reflection, so TItem needs a parameterless constructor.
                // lastRow is the last listed row, or the new row itself when the list is empty.
                editingRow = (TItem)Activator.CreateInstance(typeof(TItem));
                TItem? lastRow = _dataItems.Count < 1 ? editingRow : _dataItems[_dataItems.Count - 1];
                // New rows get negative temporary keys. nRowId is pulled down to -(Count+1) when
                // it is higher, and it is decremented after each add. Example: with 3 rows and
                // nRowId -1, the key becomes -4 and nRowId then becomes -5. A DateTime primary
                // field gets no temporary key.
                if (_dataItems.Count > 0 && (_dataItems.Count + 1) * -1 < nRowId) nRowId = (_dataItems.Count + 1) * -1;
                if (aPropInfo.ContainsKey(PrimaryField) && aPropInfo[PrimaryField].PropertyType != typeof(DateTime))
                { aPropInfo[PrimaryField].SetValue(editingRow, nRowId); }
                if (aPropInfo.ContainsKey("SR_NO"))
                {
                    // for same primary key as date
                    aPropInfo["SR_NO"].SetValue(editingRow, (short)(_dataItems.Count + 1));
                }
                // Column defaults apply first. '@PREVIOUS' copies the cell from lastRow, other
                // values starting with '@' set nothing, and plain values go through UpdatebindRow.
                foreach (var col in Columns.FindAll(x => !x.DefaultValue.isEmpty()))
                {
                    if (col.DefaultValue.StartsWith("@")) // extended default options - PREVIOUS
                    {
                        if (col.DefaultValue == "@PREVIOUS")
                            aPropInfo[col.Name].SetValue(editingRow, aPropInfo[col.Name].GetValue(lastRow));
                    }
                    else UpdatebindRow(col.Name, col.DefaultValue);
                }
                // Active column filters then fill the new row. A non-empty value in lastRow is
                // copied; otherwise the filter text is written. With an empty list lastRow is the
                // new row itself, so a default set above is kept over the filter text.
                foreach (var col in Columns)
                {
                    if (!col.Visible || col.ColumnFilterVal.isEmpty()) continue;
                    if (lastRow == null) UpdatebindRow(col.Name, col.ColumnFilterVal);
                    else
                    {
                        object val = aPropInfo[col.Name].GetValue(lastRow);
                        if (val.isEmpty()) UpdatebindRow(col.Name, col.ColumnFilterVal);
                        else aPropInfo[col.Name].SetValue(editingRow, val);
                    }
                }
                // The row is added to both lists so it survives a later refilter, and
                // GridValues.CurrentRow follows it.
                _dataItems.Add(editingRow);
                if (_allDataItems.IndexOf(editingRow) < 0) _allDataItems.Add(editingRow);
                if (GridValues != null) GridValues.CurrentRow = editingRow;
                nRowId--;
                editMode = true;
                sRowEventArg eRow = new sRowEventArg() { Row = editingRow, IsEdit = editMode, Cancel = false};
                await onAddClick.InvokeAsync(eRow);
                // A cancelled add only turns off edit and delete mode; the row stays in both
                // lists.
                if (eRow.Cancel) { editMode = deleteMode = false; }
            }
            else
            {
                sRowEventArg eRow = new sRowEventArg() { IsEdit = editMode, Cancel = false };
                await onAddClick.InvokeAsync(eRow);
            }
            StateHasChanged();
            // Focus moves to the first column with AllowEdit only when no column is locked for
            // Ctrl editing. That column's index in Columns picks the gridControls entry, so the
            // two lists must be in the same order. Focus is set after a 100 ms pause that follows
            // StateHasChanged.
            if (EditAt != rowEditAt.None && editMode && lockEditColumn.isEmpty() && gridControls.Count > 0)
            {
                var col = Columns.Find(x => x.AllowEdit);
                if (col != null)
                {
                    int nIdx = Columns.IndexOf(col);
                    await Task.Delay(100);
                    SetCellFocus(gridControls[nIdx]);
                }
            }
        }
        /// <summary>
        /// Records the clicked row as editingRow without changing edit mode. The row, the column
        /// and the mouse event are passed on to onCellContentClick.
        /// </summary>
        public async void CellContentClick(MouseEventArgs e, TItem row, DGColumn col)
        {
            this.editingRow = row;
            sCellEventArg<TItem> eRow = new sCellEventArg<TItem>(this.editingRow, col) { RealEventArg = e };
            await onCellContentClick.InvokeAsync(eRow);
        }
        /// <summary>
        /// Choosing a different row turns off edit and delete mode; clicking the row already being
        /// edited keeps them. Rows are compared with Equals, so TItem's equality decides.
        /// </summary>
        public async void RowClick(object row)
        {
            if (editingRow == null || !editingRow.Equals((TItem)row))
            {
                editMode = deleteMode = false;
                editingRow = (TItem)row;
            }
            sRowEventArg? eRow = new sRowEventArg() { Row = row, IsEdit = editMode, Cancel = false };
            await onRowClick.InvokeAsync(eRow);
        }
        /// <summary>
        /// A double-click opens edit only when AllowEdit is set and the grid is not in TopLine
        /// mode.
        /// </summary>
        public void RowDoubleClick(object row)
        {
            editingRow = (TItem)row;
            if (EditAt != rowEditAt.TopLine && (GVStatus & GridViewStatus.AllowEdit)== GridViewStatus.AllowEdit)
                EditClick(row);
        }
        /// <summary>
        /// Marks the row for editing and raises onEditClick; a handler that sets Cancel turns both
        /// modes off. Edit mode is set only when EditAt is not None. InLine editing then focuses
        /// gridControls[0] after a short pause.
        /// </summary>
        public async void EditClick(object row)
        {
            if (Disabled) return;
            this.editingRow = (TItem)row;

            if (GridValues != null) GridValues.CurrentRow = editingRow;
            if (EditAt != rowEditAt.None) editMode = true;
            sRowEventArg eRow = new sRowEventArg() { Row = row, IsEdit = editMode, Cancel = false };
            await onEditClick.InvokeAsync(eRow);
            if (eRow.Cancel) { deleteMode = editMode = false; }
            if (EditAt == rowEditAt.InLine && editMode)
            {
                await Task.Delay(100);
                SetCellFocus(gridControls[0]);
            }
            StateHasChanged();
        }
        /// <summary>
        /// Only flags the row. The removal happens in OkClick while deleteMode is set, and a
        /// cancelled event clears the flag.
        /// </summary>
        public async void DeleteClick(object row)
        {
            if (Disabled) return;
            editingRow = (TItem)row;
            if (EditAt != rowEditAt.None) deleteMode = true;
            sRowEventArg eRow = new sRowEventArg() { Row = row, IsEdit = editMode, Cancel = false };
            await onDeleteClick.InvokeAsync(eRow);
            if (eRow.Cancel) { deleteMode = editMode = false; }
        }
        /// <summary>
        /// Commits the pending action. A delete removes the row from both lists and, when TItem has
        /// SR_NO, renumbers the rest from 1; for example, deleting the second of rows 1, 2 and 3
        /// leaves 1 and 2. onOkClick runs after the removal. The modes are cleared only when the
        /// event is not cancelled, so a cancelled OK keeps the row in edit.
        /// </summary>
        public async void OkClick(object row)
        {
            if (EditAt == rowEditAt.None) return;
            if (deleteMode && row != null)
            {
                _dataItems.Remove((TItem)row);
                if (_allDataItems.IndexOf((TItem)row) >= 0)
                    _allDataItems.Remove((TItem)row);
                if (aPropInfo.ContainsKey("SR_NO"))
                {
                    for (int i = 0; i < _dataItems.Count; i++)
                    { aPropInfo["SR_NO"]?.SetValue(_dataItems[i], (short)(i + 1)); }
                }
            }
            sRowEventArg eRow = new sRowEventArg() { Row = row, IsEdit = editMode, Cancel = false };
            await onOkClick.InvokeAsync(eRow);
            if (!eRow.Cancel)
            {
                StateHasChanged();
                editMode = false;
                deleteMode = false;
            }
            // Writes the row back into its slot in _allDataItems. A deleted row is no longer found
            // there and is skipped.
            var nIdx = _allDataItems.IndexOf((TItem)row);
            if (nIdx >= 0) _allDataItems[nIdx] = (TItem)row;
        }
        /// <summary>
        /// The onCancelClick callback is started but not awaited and has no Cancel check, so both
        /// modes are cleared whatever the handler does.
        /// </summary>
        public void CancelClick(object row)
        {
            if (EditAt == rowEditAt.None) return;
            sRowEventArg eRow = new sRowEventArg() { Row = row, IsEdit = editMode };
            onCancelClick.InvokeAsync(eRow);
            editMode = false;
            deleteMode = false;
        }
        /// <summary>
        /// Only the first element of the pager's array is used, as the current page number.
        /// </summary>
        private void PageChange(int[] aPage)
        {
            CurrentPageNo = aPage[0];
        }

        /// <summary>
        /// Maps a column's sort state to icon CSS classes. A direction whose name is 'asc' in lower
        /// case gets the up arrow, any other set direction gets the down arrow, and a column with
        /// no direction gets 'no-sort'.
        /// </summary>
        private string SortClass(DGColumn col)
        {
            if (col.SortDirection != SortDirection.NotSet)
                if (col.SortDirection.ToString().ToLower() == "asc")
                    return "bi bi-arrow-up-short sort";
                else return "bi bi-arrow-down-short sort";
            else return "no-sort";
        }
        /// <summary>
        /// Sorts _dataItems in place by one column. Called with null, it reapplies the first column
        /// that already has a direction, and it does nothing if there is none. Nothing is sorted
        /// when Ordering is off or the list is empty.
        /// </summary>
        private void SortData(DGColumn sortbycol = null)
        {
            if (!Ordering || _dataItems == null || _dataItems.Count < 1) return;
            bool lReapply = sortbycol == null;
            if (sortbycol == null)
            {
                sortbycol = Columns.FirstOrDefault(x => x.SortDirection != SortDirection.NotSet);
                if (sortbycol == null) return;
            }
            // Other visible columns are reset so that only one column shows a direction; hidden
            // columns keep theirs.
            foreach (var col in Columns)
            {
                if (col.Visible && col.Name != sortbycol.Name) col.SortDirection = SortDirection.NotSet;
            }
            // A click toggles the direction, and a column with no direction becomes Desc; a
            // reapplied sort keeps its direction.
            if (!lReapply) sortbycol.SortDirection = sortbycol.SortDirection == SortDirection.Desc ? SortDirection.Asc : SortDirection.Desc;
            // Number columns compare as decimals and date columns as dates. Everything else
            // compares as text with string.CompareTo, which is culture-sensitive. Descending order
            // swaps the two arguments. List.Sort is not stable, so rows with equal keys may change
            // order.
            if (sortbycol.SortDirection == SortDirection.Desc)
            {
                if (sortbycol.InputType == inputType.number)
                    _dataItems.Sort((a, z) => aPropInfo[sortbycol.Name].GetValue(z).toDecimal().CompareTo(aPropInfo[sortbycol.Name].GetValue(a).toDecimal()));
                else if (sortbycol.InputType == inputType.datetime || sortbycol.InputType == inputType.date)
                    _dataItems.Sort((a, z) => aPropInfo[sortbycol.Name].GetValue(z).toDateTime().CompareTo(aPropInfo[sortbycol.Name].GetValue(a).toDateTime()));
                else _dataItems.Sort((a, z) => aPropInfo[sortbycol.Name].GetValue(z).toString().CompareTo(aPropInfo[sortbycol.Name].GetValue(a).toString()));
            }
            else // ascending
            {
                if (sortbycol.InputType == inputType.number)
                    _dataItems.Sort((a, z) => aPropInfo[sortbycol.Name].GetValue(a).toDecimal().CompareTo(aPropInfo[sortbycol.Name].GetValue(z).toDecimal()));
                else if (sortbycol.InputType == inputType.datetime || sortbycol.InputType == inputType.date)
                    _dataItems.Sort((a, z) => aPropInfo[sortbycol.Name].GetValue(a).toDateTime().CompareTo(aPropInfo[sortbycol.Name].GetValue(z).toDateTime()));
                else _dataItems.Sort((a, z) => aPropInfo[sortbycol.Name].GetValue(a).toString().CompareTo(aPropInfo[sortbycol.Name].GetValue(z).toString()));
            }
        }

        /// <summary>
        /// Selecting a dropdown item writes its ValueMember value to the cell through ValueChanged
        /// and clears the column's search text. Focus then returns to the cell on a thread-pool
        /// task.
        /// </summary>
        private void onComboRowClick(bool selected, object item)
        {
            if (CurrentColumn == null) return;
            string selValue = CurrentColumn.GetValueOf(CurrentColumn.ValueMember, item);
            ValueChanged(new ChangeEventArgs { Value = selValue });
            CurrentColumn.filter = "";
            Task.Run(() => {
                SetCellFocus(CurrentColumn.Name);
            });
        }
        /// <summary>
        /// Closes every combo column's dropdown through JavaScript interop, then opens the current
        /// column's. An event whose PageX and PageY add up to zero is ignored. Keyboard paths pass
        /// PageX = 1, so they count as clicks.
        /// </summary>
        private async void onComboClick(MouseEventArgs e)
        {
            if (e != null && e.PageX + e.PageY != 0)
            {
                foreach (var col in Columns)
                {
                    if (col.InputType != inputType.combo) continue;
                    await _js.InvokeVoidAsync("closeCombo", col.Name);
                }
                await _js.InvokeVoidAsync("openCombo", CurrentColumn.Name);
            }
        }
        /// <summary>
        /// Reads the active element through the getActiveElement interop call. If the result is
        /// empty, starts with one of the listed prefixes or contains this grid's Name, nothing
        /// closes. Otherwise every combo dropdown except the current column's is closed.
        /// </summary>
        private async void onComboLeave(EventArgs args)
        {
            string cCtrl = await _js.InvokeAsync<string>("getActiveElement");
            if (cCtrl.isEmpty() || cCtrl.StartsWith("opt_") || cCtrl.StartsWith("chkSelectAllCmbItem") ||
                cCtrl.StartsWith("btnInverse")  || cCtrl.contains(Name, ',')) return;
            foreach (var col in Columns)
            {
                if (col.InputType != inputType.combo || CurrentColumn.Name == col.Name) continue;
                await _js.InvokeVoidAsync("closeCombo", col.Name);
            }
        }
        /// <summary>
        /// Handles keys while a combo cell has focus. Enter moves to the next grid control, or to
        /// the previous one with Shift, and wraps to the first when the index is out of range.
        /// Thread.Sleep blocks the calling thread for the 100 ms pause.
        /// </summary>
        private void onKeyDownCmb(KeyboardEventArgs e)
        {
            if (e.Code.StartsWith("Enter") || e.Key.StartsWith("Enter")) // Enter
            {
                int nIdx = gridControls.IndexOf(currCtrl) + (e.ShiftKey ? -1 : 1);
                if (nIdx < 0 || gridControls.Count <= nIdx) nIdx = 0;
                Thread.Sleep(100);
                SetCellFocus(gridControls[nIdx]);
            }
            else if (e.Code.StartsWith("Space")) // Space
            {
                // Space opens the list with an empty search. A single letter or digit key opens it
                // with that character as the search.
                var param = new MouseEventArgs() { PageX = 1 };
                CurrentColumn.filter = "";
                onComboClick(param);
            }
            else if (e.Key.StartsWith("Escape"))
            {
                // Escape leaves the grid for the next or previous form control and then closes the
                // dropdown; the interop call is not awaited.
                if (FormControls != null && FormControls.Count > 0)
                {
                    int nIdx = FormControls.IndexOf(Name) + (e.ShiftKey ? -1 : 1);

                    if (nIdx > -1 && FormControls.Count > nIdx) Focus(FormControls[nIdx], true);
                }
                _js.InvokeVoidAsync("closeCombo", CurrentColumn.Name);
            }
            else if (e.Key.Length == 1 && (e.Code.StartsWith("Num") || e.Code.StartsWith("Key")))
            {
                var param = new MouseEventArgs() { PageX = 1 };
                CurrentColumn.filter = e.Key;
                onComboClick(param);
            }
            // Arrow keys move the selection through onKeyUpCmb.
            if (e.Key.Equals("ArrowUp") || e.Key.Equals("ArrowDown"))
            {
                onKeyUpCmb(e);
            }
        }
        private void onDropDownLostFocus()
        {
            _js.InvokeVoidAsync("closeCombo", CurrentColumn.Name);
        }
        /// <summary>
        /// Steps the selection through the filtered item list fltrSource. nPos is the index of the
        /// current value, and a value that converts to integer 0 counts as no selection (-1).
        /// </summary>
        private void onKeyUpCmb(KeyboardEventArgs e)
        {
            if (e == null || e.Key == null || CurrentColumn == null || !aPropInfo.ContainsKey(CurrentColumn.Name)) return;
            int nPos = CurrentColumn.GetValueIndexOf(aPropInfo[CurrentColumn.Name].GetValue(editingRow));
            if (aPropInfo[CurrentColumn.Name].GetValue(editingRow).toInteger() == 0) nPos = -1;
            // ArrowUp from the first item clears the cell on an optional column and does nothing
            // on a Required one. Example: nPos 0 becomes -1, so an optional column gets null. The
            // cell is cleared through UpdatebindRow before any new value is written.
            if (e.Key.Equals("ArrowUp"))
            {
                nPos--;
                if (!CurrentColumn.Required || nPos >= 0)
                {
                    if (nPos < 0) ValueChanged(new ChangeEventArgs { Value = null });
                    UpdatebindRow(CurrentColumn.Name, null);
                    var cmbItems = CurrentColumn.fltrSource.Cast<object>().ToList();
                    if (nPos >= 0 && cmbItems.Count > 0)
                    {
                        var selValue = CurrentColumn.GetValueOf(CurrentColumn.ValueMember, cmbItems[nPos]);
                        ValueChanged(new ChangeEventArgs { Value = selValue });
                    }
                }
                this.StateHasChanged();
            }
            else if (e.Key.Equals("ArrowDown"))
            {
                // ArrowDown stops at the last item: with 5 items and nPos 4, nPos becomes 5 and is
                // set back to 4. From no selection it picks item 0.
                nPos++;
                var cmbItems = CurrentColumn.fltrSource.Cast<object>().ToList();
                if (nPos >= cmbItems.Count) nPos = cmbItems.Count - 1;
                if (nPos > -1 && cmbItems.Count > 0)
                {
                    var selValue = CurrentColumn.GetValueOf(CurrentColumn.ValueMember, cmbItems[nPos]);
                    ValueChanged(new ChangeEventArgs { Value = selValue });
                }
                this.StateHasChanged();
            }
            else if (e.Code.Equals("Escape"))
            {
                // Escape and Enter on key up call openCombo, then either refocus the cell or move
                // to the next grid control, wrapping to the first.
                _js.InvokeVoidAsync("openCombo", CurrentColumn.Name);
                SetCellFocus(CurrentColumn.Name);
            }
            else if (e.Key.Equals("Enter") || e.Code.Equals("Enter"))
            {
                _js.InvokeVoidAsync("openCombo", CurrentColumn.Name);
                int nIdx = gridControls.IndexOf(currCtrl) + 1;
                if (nIdx < 0 || gridControls.Count <= nIdx) nIdx = 0;
                SetCellFocus(gridControls[nIdx]);
            }
        }
        /// <summary>
        /// Grid-wide key-up handler. Tab is ignored. Ctrl toggles lockEditColumn: it is set to the
        /// focused control, or cleared if already set. OkClick, AddClick and EditClick are async
        /// void and not awaited, so the delays only space the calls out.
        /// </summary>
        internal async void onKeyUp(KeyboardEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Key) || e.Key.Equals("Tab")) return;
            string cEnterKey = "Enter";

            if (e.Key.Equals("Control"))
            {
                if (lockEditColumn.isEmpty()) lockEditColumn = this.currCtrl;
                else lockEditColumn = "";
            }
            // Escape moves focus to the next form control in FormControls, or to the previous one
            // with Shift. Out-of-range positions do nothing.
            if (e.Code.StartsWith("Escape")) // Escape key
            {
                if (FormControls != null && FormControls.Count > 0)
                {
                    int nIdx = FormControls.IndexOf(Name) + (e.ShiftKey ? -1 : 1);
                    if (nIdx > -1 && FormControls.Count > nIdx) Focus(FormControls[nIdx], true);
                }
            }
            else if (lockEditColumn.Length > 0 && e.Key.Equals("Enter")) // Up Lock on Enter Key
            {
                // With a locked column, Enter moves down the same column. On the last row the row
                // is committed and an empty row stops there. Otherwise a new row is added when
                // isCellValid holds, and a failed check only resets isCellValid for the next try.
                int nIndex = _dataItems.IndexOf(editingRow) + 1;
                if (_dataItems.Count <= nIndex)
                {
                    OkClick(editingRow);
                    if (IsEmptyRow(editingRow)) return;
                    await Task.Delay(100);
                    if (isCellValid)
                    {
                        AddClick();
                        if (lockEditColumn != currCtrl) SetCellFocus(lockEditColumn);
                    }
                    else isCellValid = true;
                }
                else
                {
                    editingRow = _dataItems[nIndex];
                    await Task.Delay(100);
                    SetCellFocus(lockEditColumn);
                }
            }
            else
            if (e.Key.Equals(cEnterKey)) // Enter key
            {
                // cRow keeps the starting row so that a row change can be detected below.
                // GetNextFocusableCol returning empty marks the end of the row.
                int nRow = _dataItems.IndexOf(editingRow), cRow = nRow;
                string cNextCol = GetNextFocusableCol(this.currCtrl);
                // if focused on last column, get first column and next row
                if (cNextCol.isEmpty())
                {
                    cNextCol = GetNextFocusableCol(Columns[0].Name);
                    nRow += e.ShiftKey ? -1 : 1;
                }
                if (_dataItems.Count <= nRow && (GVStatus & GridViewStatus.AllowAdd) != GridViewStatus.AllowAdd)
                {
                    OkClick(editingRow);
                    await Task.Delay(300);
                    AddClick();
                }
                else
                {
                    // When the row has changed, the current row is committed and the target row is
                    // opened for editing. A new row is added instead when the target lies outside
                    // the list, such as row -1 after Shift+Enter on the first row.
                    if (cRow != nRow)
                    {
                        OkClick(editingRow);
                        await Task.Delay(300);
                        if (nRow > -1 && _dataItems.Count > nRow) EditClick(_dataItems[nRow]);
                        else AddClick();
                        await Task.Delay(100);
                    }
                    SetCellFocus(cNextCol);
                }
            }
            else if (gridControls != null && cEnterKey.Split(',').Contains(e.Key))
            {
                // Shift, ArrowUp and ArrowLeft move to the previous grid control and wrap to the
                // last.
                if (e.ShiftKey || e.Key.Equals("ArrowUp") || e.Key.Equals("ArrowLeft"))
                {
                    int nIdx = gridControls.IndexOf(currCtrl) - 1;
                    if (nIdx > -1) SetCellFocus(gridControls[nIdx]);
                    else SetCellFocus(gridControls[gridControls.Count - 1]);
                }
                else
                {
                    // Moving forward past the last control in TopLine mode commits the row.
                    // Editing then continues on the next row from its first control, or a new row
                    // is added when none follows.
                    int nIdx = gridControls.IndexOf(currCtrl) + 1;
                    if (gridControls.Count > nIdx) SetCellFocus(gridControls[nIdx]);
                    else
                    {
                        if (EditAt == rowEditAt.TopLine && editingRow != null) OkClick(editingRow);
                        if (EditAt == rowEditAt.TopLine)
                        {
                            nIdx = DataItems.IndexOf(editingRow) + 1;
                            if (DataItems.Count <= nIdx)
                            {
                                await Task.Delay(100);
                                AddClick();
                            }
                            else
                            {
                                editingRow = DataItems[nIdx];
                                SetCellFocus(gridControls[0]);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Ctrl+Q opens the column filter and Ctrl+F9 copies the current cell down; any other key
        /// is ignored.
        /// </summary>
        private async void gridKeyDown(KeyboardEventArgs e)
        {
            if (e.CtrlKey && e.Key.ToUpper() == "Q") { ColumnFilterClick(); return; }
            if (!e.CtrlKey || e.Key.ToUpper() != "F9") return;

            // For Ctrl+F9 the cell value is read before validation and commit, then written to the
            // same property of the next row, which becomes editingRow. Example: if the row at
            // index 2 holds 7, the row at index 3 gets 7. On the last row nothing is copied.
            int nIdx = _dataItems.IndexOf(editingRow) + 1;
            PropertyInfo pInfo = aPropInfo[CurrentColumn.Name];
            object val = pInfo.GetValue(editingRow);
            sColumnEventArg eRow = new sColumnEventArg() { RealEventArg = e, Column = CurrentColumn, Row = editingRow };
            if (GridValues != null) { GridValues.CurrentRow = editingRow; }
            await CellValidated.InvokeAsync(eRow);
            OkClick(editingRow);
            if (_dataItems.Count > nIdx)
            {
                await Task.Delay(100);
                editingRow = _dataItems[nIdx];
                pInfo.SetValue(editingRow, val);
            }
            StateHasChanged();
        }
    }
}
