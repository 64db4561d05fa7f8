/*
 * [Key] marks ID as the key, and every other property carries IsSave. The fields follow DGColumn's
 * properties, with INPUT_TYPE and CELL_ALIGN held as integers where DGColumn has the inputType and
 * CellAlignment enums.
 */
using System.ComponentModel.DataAnnotations;

namespace peldeTec.Model
{
    /// <summary>
    /// The saved settings of one column of a data grid; DG_COL_SET_ID links it to DG_COL_SET.ID.
    /// </summary>
    public class DG_COL_SET_DET
    {
        [Key]
        public int ID { get; set; }
        [IsSave]
        public int DG_COL_SET_ID { get; set; }
        [IsSave]
        public string COL_NAME { get; set; }
        [IsSave]
        public int COL_INDEX { get; set; }
        [IsSave]
        public string CAPTION { get; set; }
        [IsSave]
        public string DATA_BIND { get; set; }
        [IsSave]
        public string WIDTH { get; set; }
        [IsSave]
        public string SUB_VALUE { get; set; }
        [IsSave]
        public string TOOL_TIPS { get; set; }
        [IsSave]
        public int INPUT_TYPE { get; set; }
        [IsSave]
        public string FORMAT { get; set; }
        [IsSave]
        public string FOOTER_TEXT { get; set; }
        /// <summary>
        /// A new instance has VISIBLE and ALLOW_EDIT false and MAX_LENGTH 0, unlike DGColumn's
        /// defaults of true, true and 100.
        /// </summary>
        [IsSave]
        public bool VISIBLE { get; set; }
        [IsSave]
        public int MAX_LENGTH { get; set; }
        [IsSave]
        public int CELL_ALIGN { get; set; }
        [IsSave]
        public bool ALLOW_EDIT { get; set; }
        [IsSave]
        public bool REQUIRED { get; set; }
        [IsSave]
        public bool SUPPRESS_ZERO { get; set; }
        [IsSave]
        public string SUPPRESS_ON { get; set; }
        [IsSave]
        public string DEFAULT_VALUE { get; set; }
        [IsSave]
        public string VALUE_MEMBER { get; set; }
        [IsSave]
        public string DISP_MEMBER { get; set; }
    }
}
