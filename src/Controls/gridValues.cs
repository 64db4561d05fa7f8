namespace peldeTec.Controls
{
    /// <summary>
    /// The row and column that a data grid is on, shared with its page.
    /// </summary>
    public class gridValues<TItem>
    {
        public TItem CurrentRow { get; set; }
        public DGColumn CurrentColumn { get; set; }
        public event sEventHandler StateChange;
    }
}
