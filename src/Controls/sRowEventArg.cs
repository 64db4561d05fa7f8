/*
 * Row event data: the row, whether it is an edit, and Cancel.
 */
namespace peldeTec.Controls
{
    public class sRowEventArg
    {
        public object Row { get; set; }
        public bool IsEdit { get; set; }
        public bool Cancel { get; set; }
    }
}
