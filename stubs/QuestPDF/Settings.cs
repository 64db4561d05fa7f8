// Stand-in for the QuestPDF library (not served here): its settings, page sizes and colours, as
// ExportImportService uses them.
namespace QuestPDF
{
    public static class Settings
    {
        public static Infrastructure.LicenseType License { get; set; }
    }
}

namespace QuestPDF.Infrastructure
{
    public enum LicenseType
    {
        Community
    }
}

namespace QuestPDF.Helpers
{
    public static class PageSizes
    {
        public static readonly iTextSharp.text.Rectangle A4 = iTextSharp.text.PageSize.A4;
    }

    /// <summary>
    /// Colours as hex text, "#rrggbb".
    /// </summary>
    public static class Colors
    {
        public const string Black = "#000000";
        public const string White = "#ffffff";

        public static class Blue
        {
            public const string Medium = "#2196f3";
        }

        public static class Grey
        {
            public const string Medium = "#9e9e9e";
            public const string Lighten1 = "#bdbdbd";
            public const string Lighten2 = "#e0e0e0";
            public const string Lighten5 = "#fafafa";
        }
    }
}
