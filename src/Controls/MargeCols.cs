namespace peldeTec.Controls
{
    /// <summary>
    /// A header cell of the data grid spanning SPAM_ROWS rows and SPAM_COLS columns, with the
    /// header cells below it.
    /// </summary>
    public class MargeCols
    {
        public string CAPTION { get; set; }
        public int SPAM_ROWS { get; set; }
        public int SPAM_COLS { get; set; } = 1;
        public DGColumn MAIN_COLUMN { get; set; }
        public Dictionary<string, MargeCols> SUB_COLS { get; set; } = new Dictionary<string, MargeCols>();
    }
}
