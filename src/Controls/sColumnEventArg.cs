/*
 * Column event data: column, row and value, with a settable Cancel flag.
 */
namespace peldeTec.Controls
{
    public class sColumnEventArg
    {
        public EventArgs RealEventArg { get; set; }
        public DGColumn Column { get; set; }
        public object Row { get; set; }
        public object Value { get; set; }
        public bool Cancel { get; set; }
    }
}
