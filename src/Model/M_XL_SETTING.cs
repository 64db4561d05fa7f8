/*
 * Data row for a spreadsheet setting, with [Key] on ID and IsSave on its name, table, sheet,
 * header row and row and column bounds.
 */
using System.ComponentModel.DataAnnotations;

namespace peldeTec.Model
{
    public class M_XL_SETTING
    {
        [Key]
        public short ID { get; set; }
        [IsSave]
        public string XL_SETTING_NAME { get; set; }
        [IsSave]
        public string TABLE_NAME { get; set; }
        [IsSave]
        public string XL_SHEET_NAME { get; set; }
        [IsSave]
        public short HEADER_ROW { get; set; }
        [IsSave]
        public short ROW_START { get; set; }
        [IsSave]
        public short ROW_END { get; set; }
        [IsSave]
        public short COL_START { get; set; }
        [IsSave]
        public short COL_END { get; set; }
    }
}
