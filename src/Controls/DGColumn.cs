using System.Collections;

namespace peldeTec.Controls
{
    /// <summary>
    /// One column of the data grid: how its cells are shown and edited, its footer, and for a
    /// combo column the list it picks from.
    /// </summary>
    public class DGColumn
    {
        private string _filter = "";
        private IEnumerable _dataSource;

        public string Name { get; set; } = "";
        /// <summary>
        /// '|' separates the header rows, the last part on top.
        /// </summary>
        public string Caption { get; set; } = "";
        /// <summary>
        /// "120" or "120px".
        /// </summary>
        public string Width { get; set; } = "100px";
        public string Class { get; set; } = "";
        public bool Visible { get; set; } = true;
        public bool AllowEdit { get; set; } = true;
        public bool Required { get; set; }
        public bool Multiselection { get; set; }
        public bool SuppressZero { get; set; }
        public inputType InputType { get; set; } = inputType.text;
        public CellAlignment CellAlignment { get; set; } = CellAlignment.NotSet;
        public SortDirection SortDirection { get; set; } = SortDirection.NotSet;
        public string Format { get; set; } = "";
        public string ColumnFilterVal { get; set; } = "";
        public string ValueMember { get; set; } = "";
        public string DisplayMember { get; set; } = "";
        /// <summary>
        /// The row's property that a combo column writes; null writes the column's own Name.
        /// </summary>
        public string RowValueField { get; set; }
        public string SubValue { get; set; } = "";
        public string ToolTips { get; set; } = "";
        public string SuppressOn { get; set; } = "";
        public string DataBind { get; set; } = "";
        /// <summary>
        /// COUNT, SUM, MAX, MIN, AVG, FIRST or LAST of the column, or a text of its own.
        /// </summary>
        public string FooterText { get; set; }
        public string FooterValue { get; set; } = "";
        /// <summary>
        /// "@PREVIOUS" copies the value of the row above.
        /// </summary>
        public string DefaultValue { get; set; } = "";
        public int MaxLength { get; set; } = 100;
        public int ListHeight { get; set; } = 250;
        public int Index { get; set; }

        public IEnumerable DataSource
        {
            get => _dataSource;
            set
            {
                _dataSource = value;
                filter = _filter;
            }
        }
        public IEnumerable fltrSource { get; private set; } = new List<object>();

        /// <summary>
        /// The typed search text of a combo column; setting it narrows fltrSource from DataSource.
        /// </summary>
        public string filter
        {
            get => _filter;
            set
            {
                _filter = value ?? "";
                fltrSource = DataSource == null ? new List<object>()
                    : DataSource.Cast<object>().Where(x => IsVisible(DisplayMember.isEmpty() ? x : GetValueOf(DisplayMember, x))).ToList();
            }
        }

        /// <summary>
        /// The text of the item's property named member, or of the item itself when member is
        /// empty.
        /// </summary>
        public string GetValueOf(string member, object item)
        {
            if (item == null) return "";
            if (member.isEmpty()) return item.toString();
            return item.GetType().GetProperty(member)?.GetValue(item).toString() ?? "";
        }

        /// <summary>
        /// The display text of the DataSource item whose value is value; the value itself when
        /// there is no such item.
        /// </summary>
        public string GetTextValue(object value)
        {
            if (DataSource == null) return value.toString();
            foreach (var item in DataSource)
            {
                if (GetValueOf(ValueMember, item).equals(value)) return GetValueOf(DisplayMember, item);
            }
            return value.toString();
        }

        /// <summary>
        /// An empty filter shows every item.
        /// </summary>
        public bool IsVisible(object item)
        {
            if (_filter.isEmpty()) return true;
            return item.contains(_filter, ',');
        }

        /// <summary>
        /// An item with an IS_ACTIVE property is active when it is true; any other item is active.
        /// </summary>
        public bool IsActive(object item)
        {
            var prop = item?.GetType().GetProperty("IS_ACTIVE");
            return prop == null || prop.GetValue(item).toBoolean();
        }

        /// <summary>
        /// The position in fltrSource of the item whose value is value; -1 when none.
        /// </summary>
        public int GetValueIndexOf(object value)
        {
            var items = fltrSource.Cast<object>().ToList();
            return items.FindIndex(x => GetValueOf(ValueMember, x).equals(value));
        }
    }
}
