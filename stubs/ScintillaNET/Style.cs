// Stand-in for the Scintilla.NET editor control: styles, margins, markers, indicators and their enums,
// kept as values (see Scintilla.cs).
using System.Drawing;

namespace ScintillaNET
{
    public class Style
    {
        public const int Default = 32;

        public string Font { get; set; }
        public int Size { get; set; }
        public Color BackColor { get; set; } = Color.White;
        public Color ForeColor { get; set; } = Color.Black;

        /// <summary>Style numbers of the SQL lexer.</summary>
        public static class Sql
        {
            public const int Default = 0;
            public const int Comment = 1;
            public const int CommentLine = 2;
            public const int Number = 4;
            public const int Word = 5;
            public const int String = 6;
            public const int Character = 7;
            public const int Operator = 10;
            public const int Identifier = 11;
            public const int CommentLineDoc = 15;
            public const int Word2 = 16;
        }
    }

    public sealed class Margin
    {
        public int Width { get; set; }
        public MarginType Type { get; set; }
        public uint Mask { get; set; }
    }

    public sealed class Marker
    {
        public MarkerSymbol Symbol { get; set; }
        public Color ForeColor { get; private set; }
        public Color BackColor { get; private set; }

        public void SetForeColor(Color color)
        {
            // Only stores the colour here, while in Scintilla.NET this call sets the marker's
            // colour in the editor.
            ForeColor = color;
        }

        public void SetBackColor(Color color)
        {
            BackColor = color;
        }
    }

    public sealed class Indicator
    {
        public IndicatorStyle Style { get; set; }
        public Color ForeColor { get; set; }
    }

    public enum Eol
    {
        Crlf,
        Cr,
        Lf,
    }

    public enum MarginType
    {
        Symbol,
        Number,
    }

    public enum MarkerSymbol
    {
        Circle,
    }

    public enum IndicatorStyle
    {
        /// <summary>
        /// Squiggle is 0 in this stub, whereas Scintilla numbers it 1, after Plain.
        /// </summary>
        Squiggle,
    }
}
