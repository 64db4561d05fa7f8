/*
 * Data row with [Key] on XL_SET_ID and IsSave on its column name, type, sheet column name and
 * index, active flag and VALUE_FROM.
 */
using System.ComponentModel.DataAnnotations;

namespace peldeTec.Model
{
    public class M_XL_SETTING_DET
    {
        [Key]
        public short XL_SET_ID { get; set; }
        [IsSave]
        public string COL_NAME { get; set; }
        [IsSave]
        public string COL_TYPE { get; set; }
        [IsSave]
        public string XL_COL_NAME { get; set; }
        [IsSave]
        public string XL_COL_INDEX { get; set; }
        [IsSave]
        public bool IS_ACTIVE { get; set; }
        [IsSave]
        public string VALUE_FROM { get; set; }
    }
}
