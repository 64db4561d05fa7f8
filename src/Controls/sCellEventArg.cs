/*
 * Pairs a grid cell's row and column, fixed at construction, with the original event arguments.
 */
namespace peldeTec.Controls
{
    public class sCellEventArg<TItem>
    {
        public sCellEventArg(TItem row, DGColumn col)
        {
            Row = row;
            Column = col;
        }

        public TItem Row { get; }
        public DGColumn Column { get; }
        public EventArgs RealEventArg { get; set; }
    }
}
