namespace peldeTec.Controls
{
    public class DGColumn
    {
    }
}
