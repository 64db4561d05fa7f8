namespace peldeTec.Controls
{
    /// <summary>
    /// A header cell of the data grid spanning SPAN_ROWS rows and SPAN_COLS columns, with the
    /// header cells below it.
    /// </summary>
    public class MargeCols
    {
        public string CAPTION { get; set; }
        public int SPAN_ROWS { get; set; }
        public int SPAN_COLS { get; set; } = 1;
        public DGColumn MAIN_COLUMN { get; set; }
        public Dictionary<string, MargeCols> SUB_COLS { get; set; } = new Dictionary<string, MargeCols>();
    }
}
