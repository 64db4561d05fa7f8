/*
 * EventArgs that also carry a value and a Cancel flag.
 */
namespace peldeTec.Controls
{
    public class sEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
        public object Value { get; set; }
    }
}
