/*
 * Holds the editor's font and syntax-coloring settings with their defaults: Consolas at size 11,
 * line numbers shown, and one color for each kind of token.
 */
namespace SQLBeauty.App.Settings
{
    public sealed class EditorAppearance
    {
        public string FontName { get; set; }
        public int FontSize { get; set; }
        public string BackgroundColor { get; set; }
        public string ForegroundColor { get; set; }
        public string KeywordColor { get; set; }
        public string FunctionColor { get; set; }
        public string CommentColor { get; set; }
        public string StringColor { get; set; }
        public string NumberColor { get; set; }
        public string OperatorColor { get; set; }
        public bool ShowLineNumbers { get; set; }

        public EditorAppearance()
        {
            FontName = "Consolas";
            FontSize = 11;
            // Colors are kept as "#RRGGBB" hex strings; the defaults give black text on white,
            // blue keywords and green comments.
            BackgroundColor = "#FFFFFF";
            ForegroundColor = "#000000";
            KeywordColor = "#0000FF";
            FunctionColor = "#008B8B";
            CommentColor = "#008000";
            StringColor = "#FF0000";
            NumberColor = "#808000";
            OperatorColor = "#000000";
            ShowLineNumbers = true;
        }

        public static EditorAppearance CreateDefault() => new EditorAppearance();
    }
}
