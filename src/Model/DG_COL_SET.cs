using System.ComponentModel.DataAnnotations;

namespace peldeTec.Model
{
    /// <summary>
    /// The saved settings of one data grid, found by GRID_NAME (the page's address and the grid's
    /// Name).
    /// </summary>
    public class DG_COL_SET
    {
        [Key]
        public int ID { get; set; }
        [IsSave]
        public string GRID_NAME { get; set; }
        [IsSave]
        public string CAPTION { get; set; }
        [IsSave]
        public string HEIGHT { get; set; }
        [IsSave]
        public string WIDTH { get; set; }
        [IsSave]
        public string GRID_FONT { get; set; }
        [IsSave]
        public string HEAD_TOP_CLR { get; set; }
        [IsSave]
        public string HEAD_BOT_CLR { get; set; }
        [IsSave]
        public string HEAD_FONT { get; set; }
        [IsSave]
        public string ORD_COLUMNS { get; set; }
        [IsSave]
        public bool ALLOW_SEARCH { get; set; }
        [IsSave]
        public bool ALLOW_FILTER { get; set; }
    }
}
