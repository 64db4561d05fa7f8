namespace peldeTec.Resources
{
    /// <summary>
    /// Marker type of IStringLocalizer&lt;Resource&gt;. With no resource file, a key gives its own
    /// text.
    /// </summary>
    public class Resource
    {
    }
}
