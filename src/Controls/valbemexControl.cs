namespace peldeTec.Controls
{
    public interface iValbemexControl
    {
        bool Required { get; set; }
        string ErrorMessage { get; set; }
        bool CheckValidation();
    }
    public delegate void sEventHandler(object sender, sEventArgs e);
    public enum AEDVStatus
    {
        View, Add, Edit, Delete, Search, Print, Save, Cancel
    }
    /// <summary>
    /// The numbers do not follow a row-major grid; CenterMiddle is 6 and RightMiddle 5, so compare
    /// names, not arithmetic.
    /// </summary>
    public enum CellAlignment
    {
        NotSet = 0,
        LeftTop = 1,
        CenterTop = 2,
        RightTop = 3,
        LeftMiddle = 4,
        RightMiddle = 5,
        CenterMiddle = 6,
        LeftBottom = 7,
        RightBottom = 8,
        CenterBottom = 9
    }
    /// <summary>
    /// Flag values that can be combined: 6 = AllowEdit|AllowDelete, 15 adds AllowAdd and
    /// AllowPaging, 112 = sort, group and search.
    /// </summary>
    public enum GridViewStatus
    {
        None = 0, AllowAdd = 1, AllowEdit = 2, AllowDelete = 4,
        AllowEditDelete = 6,
        AllowAddEditDelete = 7,
        AllowPaging = 8,
        AllowAddEditDeleteView = 15,
        AllowSorting = 16,
        AllowGrouping = 32,
        AllowSearching = 64,
        AllowSortGroupSearch = 112,
        AllowPrint = 128,
        AllowExport = 256,
        ReadOnly = None,
    }

    public enum SortDirection
    { NotSet, Asc, Desc };
    public enum inputType
    {
        text,
        combo,
        button,
        checkbox,
        color,
        date,
        datetime,
        email,
        file,
        hidden,
        image,
        month,
        number,
        password,
        radio,
        range,
        reset,
        search,
        submit,
        tel,
        time,
        url,
        week,
        textArea
    };

    public enum GridPage
    { None, Top, Bottom };
    /// <summary>
    /// PopByButtons: the row's buttons start edit or delete mode and raise the events, and the
    /// page edits the row in a form of its own.
    /// </summary>
    public enum rowEditAt
    { None, InLine, TopLine, PopByButtons };
    /// <summary>
    /// Disable draws no selection column at all; None keeps the column empty.
    /// </summary>
    public enum rowSelection
    { None, Single, Multiple, MultipleDisable, Disable };

}
