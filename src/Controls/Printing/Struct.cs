/*
 * Enums for bit-flag borders, horizontal and vertical alignment, and the kind of value a printed
 * cell holds.
 */
namespace peldeTec.Controls.Printing
{
    public enum enmBorder
    {
        None = 0,
        Top = 1,
        Bottom = 2,
        Left = 4,
        Right = 8,
        All = 15
    }
    public enum hAlignment
    {
        Left,
        Center,
        Right
    }
    public enum vAlignment
    {
        Top=4, Middle = 5, Bottom = 6
    }

    public enum pValueType
    {
        Text, Number, Boolean, DateTime, Image, pdfTable
    }

}
