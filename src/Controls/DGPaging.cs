namespace peldeTec.Controls
{
    /// <summary>
    /// The state a paged form or grid shares with its controls: the page status, the user's rights,
    /// the page size and the controls that take part in the keyboard moves.
    /// </summary>
    public class DGPaging
    {
        private AEDVStatus _pageStatus = AEDVStatus.View;

        public event EventHandler PageStatusChanged;
        public event EventHandler UpdatePageNo;

        /// <summary>
        /// Keeps the previous status in PageLastStatus and raises PageStatusChanged with this
        /// DGPaging as sender.
        /// </summary>
        public AEDVStatus PageStatus
        {
            get { return _pageStatus; }
            set
            {
                PageLastStatus = _pageStatus;
                _pageStatus = value;
                PageStatusChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        public AEDVStatus PageLastStatus { get; private set; } = AEDVStatus.View;

        /// <summary>
        /// Raises UpdatePageNo with the page number as sender, so that the pager shows the page
        /// that its grid moved to.
        /// </summary>
        public void SetPageNo(int pageNo)
        {
            UpdatePageNo?.Invoke(pageNo, EventArgs.Empty);
        }

        public GridViewStatus UserCan { get; set; }
        /// <summary>
        /// 1 pages a form record by record; more pages a grid.
        /// </summary>
        public int PageSize { get; set; } = 1;
        public bool[] UserOptions { get; set; } = new bool[5];
        public string PageName { get; set; } = "";
        public short MenuID { get; set; }
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// A paged form's inputs are read-only unless the page is in Add or Edit.
        /// </summary>
        public bool ReadOnly
        {
            get { return PageStatus != AEDVStatus.Add && PageStatus != AEDVStatus.Edit; }
        }

        public List<string> FormControls { get; set; } = new List<string>();
        public Dictionary<string, object> FormControlsObjs { get; set; } = new Dictionary<string, object>();

        public int MaxPageNo(int count)
        {
            int size = Math.Max(PageSize, 1);
            return Math.Max(1, (count + size - 1) / size);
        }

        public int PrevPageNo(int page)
        {
            return Math.Max(1, page - 1);
        }

        public int NextPageNo(int page, int count)
        {
            return Math.Min(MaxPageNo(count), page + 1);
        }

        public int NumOfItemsToSkip(int page)
        {
            return Math.Max(page - 1, 0) * Math.Max(PageSize, 1);
        }

        public int NumOfItemsToTake(int count)
        {
            return Math.Min(Math.Max(PageSize, 1), count);
        }
    }
}
