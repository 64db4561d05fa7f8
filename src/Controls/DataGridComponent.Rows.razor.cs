/*
 * Declares a public flag and two nullable row references for the data grid.
 */
namespace peldeTec.Controls
{
    public partial class DataGridComponent<TItem> : ValbemexBase, iValbemexControl
    {
        public bool ReFormate;

        private TItem? prevRow;
        private TItem? lastEditingRow;
    }
}
