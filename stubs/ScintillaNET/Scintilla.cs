// Stand-in for the Scintilla.NET editor control (no package of it is served here, and the real control
// needs Windows' native Scintilla DLLs). A RichTextBox with only the members that SqlEditor and MainForm
// call; syntax colouring and margins are the native renderer's and are only kept as values.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ScintillaNET
{
    public class Scintilla : RichTextBox
    {
        private readonly Dictionary<int, string> _keywords = new Dictionary<int, string>();
        private readonly HashSet<KeyValuePair<int, int>> _markers = new HashSet<KeyValuePair<int, int>>();

        public Scintilla()
        {
            Styles = new Items<Style>();
            Margins = new Items<Margin>();
            Markers = new Items<Marker>();
            Indicators = new Items<Indicator>();
            Lines = new LineCollection(this);
            WordWrap = false;
            DetectUrls = false;
            EolMode = Eol.Crlf;
        }

        public Items<Style> Styles { get; }
        public Items<Margin> Margins { get; }
        public Items<Marker> Markers { get; }
        public Items<Indicator> Indicators { get; }
        public new LineCollection Lines { get; }
        public string LexerName { get; set; }
        public int IndicatorCurrent { get; set; }
        public Eol EolMode { get; set; }

        /// <summary>The text with every line break written as <see cref="EolMode"/>'s terminator.</summary>
        public override string Text
        {
            get
            {
                string text = Plain;
                string eol = EolMode == Eol.Lf ? "\n" : EolMode == Eol.Cr ? "\r" : "\r\n";
                // The real control returns the line breaks as they are stored; this stub rewrites
                // all of them to EolMode's terminator.
                return eol == "\n" ? text : text.Replace("\n", eol);
            }
            set { base.Text = Normalize(value); }
        }

        public new int TextLength => Plain.Length;

        /// <summary>The text with "\n" line breaks: positions are offsets into it.</summary>
        private string Plain => Normalize(base.Text);

        public new void AppendText(string text)
        {
            base.AppendText(Normalize(text));
        }

        private static string Normalize(string text)
        {
            return text?.Replace("\r\n", "\n").Replace('\r', '\n');
        }

        public void SetKeywords(int set, string keywords)
        {
            _keywords[set] = keywords;
        }

        /// <summary>Copies the default style to every other style and onto the control.</summary>
        public void StyleClearAll()
        {
            Style style = Styles[Style.Default];
            // This only reaches styles already fetched once, while the real StyleClearAll resets
            // all styles.
            foreach (Style other in Styles.All)
            {
                other.Font = style.Font;
                other.Size = style.Size;
                other.BackColor = style.BackColor;
                other.ForeColor = style.ForeColor;
            }

            if (style.Font != null && style.Size > 0)
            {
                Font = new Font(style.Font, style.Size);
            }
            BackColor = style.BackColor;
            ForeColor = style.ForeColor;
        }

        /// <summary>Shows the range in the current indicator's colour.</summary>
        public void IndicatorFillRange(int position, int length)
        {
            Colorize(position, length, Indicators[IndicatorCurrent].ForeColor);
        }

        public void IndicatorClearRange(int position, int length)
        {
            Colorize(position, length, ForeColor);
        }

        public void MarkerDeleteAll(int marker)
        {
            // In the real control, -1 removes every marker; here it matches only a marker numbered
            // -1.
            _markers.RemoveWhere(m => m.Value == marker);
        }

        public void GotoPosition(int position)
        {
            Select(position, 0);
        }

        public void ScrollCaret()
        {
            ScrollToCaret();
        }

        private void Colorize(int position, int length, Color color)
        {
            int start = SelectionStart;
            int selected = SelectionLength;
            Select(position, length);
            SelectionColor = color;
            Select(start, selected);
        }

        public sealed class LineCollection
        {
            private readonly Scintilla _owner;

            internal LineCollection(Scintilla owner)
            {
                _owner = owner;
            }

            public int Count => _owner.Plain.Split('\n').Length;

            public Line this[int index] => new Line(_owner, index);
        }

        public sealed class Line
        {
            private readonly Scintilla _owner;
            private readonly int _index;

            internal Line(Scintilla owner, int index)
            {
                _owner = owner;
                _index = index;
            }

            /// <summary>Offset of the line's first character.</summary>
            public int Position
            {
                get
                {
                    string text = _owner.Plain;
                    int position = 0;
                    for (int i = 0; i < _index; i++)
                    {
                        position = text.IndexOf('\n', position) + 1;
                    }
                    return position;
                }
            }

            /// <summary>Offset just past the line's last character, line break included.</summary>
            public int EndPosition
            {
                get
                {
                    int end = _owner.Plain.IndexOf('\n', Position);
                    return end < 0 ? _owner.TextLength : end + 1;
                }
            }

            /// <summary>The line's text, line break included.</summary>
            public string Text => _owner.Plain.Substring(Position, EndPosition - Position);

            public void MarkerAdd(int marker)
            {
                _owner._markers.Add(new KeyValuePair<int, int>(_index, marker));
            }
        }
    }

    /// <summary>Items made on first use, as Scintilla numbers its styles, margins, markers and indicators.</summary>
    public sealed class Items<T> where T : new()
    {
        private readonly Dictionary<int, T> _items = new Dictionary<int, T>();

        public T this[int index]
        {
            get
            {
                T item;
                if (!_items.TryGetValue(index, out item))
                {
                    item = new T();
                    _items.Add(index, item);
                }
                return item;
            }
        }

        internal IEnumerable<T> All => _items.Values;
    }
}
