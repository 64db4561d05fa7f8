namespace peldeTec.Controls;

/// <summary>
/// Concrete grid type; it draws the grid it derives from.
/// </summary>
public class ValbemexDataGrid<TItem> : DataGridComponent<TItem>
{
}
