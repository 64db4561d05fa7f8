using System.Collections.Generic;
using peldeTec.Controls;

namespace peldeTec
{
    /// <summary>
    /// Settings for a drop-down list: ValueMember and TextMember name fields of the DataSource
    /// items.
    /// </summary>
    public class ComboListData
    {
        // The content of the popup list
        public IEnumerable<object> DataSource { get; set; }
        // The ID field in the DataSource
        public string ValueMember { get; set; }
        // At least one member field of the DataSource
        public string TextMember { get; set; }
        // Height of the ComboList / control
        public int Height { get; set; }
        // Width of the list popup.  
        public int Width { get; set; }
        /// <summary>
        /// Column layout used when the popup shows more than one field.
        /// </summary>
        public DGColumn Columns { get; set; }
    }
}
