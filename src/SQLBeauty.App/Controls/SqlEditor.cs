using System;
using System.Drawing;
using ScintillaNET;

namespace SQLBeauty.App.Controls
{
    /// <summary>
    /// Scintilla.NET editor wrapper pre-configured for SQL syntax highlighting
    /// and error markers.
    /// </summary>
    public class SqlEditor : Scintilla
    {
        // Marker used to flag a parse error on a given source line. We reuse the
        // built-in "circle" symbol drawn in the margin just left of the text.
        private const int ErrorMarkerNumber = 0;   // any free marker slot 0..31 works
        private const int ErrorMarginIndex  = 1;   // margin 1 is free (0 is line numbers)
        /// <summary>
        /// Indicator slot shared by HighlightError and ClearErrorHighlights; both make it current
        /// before filling or clearing.
        /// </summary>
        private const int ErrorIndicatorNumber = 8;

        // Pixel width of the line-number margin once it is enabled via
        // ApplyAppearance.
        private const int LineNumberMarginWidth = 40;

        public SqlEditor()
        {
            // Order matters: ConfigureFont calls StyleClearAll, which copies the default style
            // onto every style, so running it after ConfigureSqlLexer would wipe the lexer colors.
            ConfigureFont();
            ConfigureSqlLexer();
            ConfigureLineNumbers();
            ConfigureErrorHighlight();

            // Any edit invalidates previously displayed error markers so the user
            // sees a clean slate while the next Execute is in flight.
            TextChanged += (s, e) => ClearErrorHighlights();
        }

        /// <summary>
        /// Inspects raw file content and sets <see cref="Scintilla.EolMode"/> to
        /// match its dominant line-ending style. This must run BEFORE the text is
        /// inserted into the editor, otherwise Save would normalize everything to
        /// the current (CRLF) default and silently rewrite the file's EOLs.
        ///
        /// Priority: pure CRLF &rarr; CRLF, pure LF &rarr; LF, pure CR &rarr; CR,
        /// otherwise the first encountered inconsistent terminator wins. An empty
        /// input (no newline at all) falls back to CRLF, Windows's historical default.
        /// </summary>
        public void MatchEolModeTo(string text)
        {
            // Null is treated like empty and gets CRLF.
            if (string.IsNullOrEmpty(text)) { EolMode = Eol.Crlf; return; }

            int firstCr = text.IndexOf('\r');
            int firstLf = text.IndexOf('\n');
            // Text with no CR or LF at all also gets CRLF.
            if (firstCr < 0 && firstLf < 0) { EolMode = Eol.Crlf; return; }

            // \r\n adjacent => pure CRLF for the purposes of the existence check.
            // A stray \r without a following \n is treated as part of its own CR.
            bool hasCrlf = firstCr >= 0 && firstCr + 1 == firstLf;

            // Only the first terminator decides: "a\r\nb\n" has firstCr 1 and firstLf 2, so CRLF
            // wins even though a bare LF follows.
            if (hasCrlf) { EolMode = Eol.Crlf; return; }
            // LF first, e.g. "a\nb\r\n" with firstLf 1 and firstCr 3, gives LF.
            if (firstLf >= 0 && (firstCr < 0 || firstLf < firstCr)) { EolMode = Eol.Lf; return; }
            // Reached only when the first CR comes before the first LF and is not directly
            // followed by it, e.g. "a\rb\n".
            EolMode = Eol.Cr;
        }

        /// <summary>
        /// Applies user-configurable appearance settings (font, colors, and
        /// optional line-number visibility) on top of the SQL baseline. The baseline
        /// is always installed first, via the private Configure* methods invoked from
        /// the constructor, so this method only needs to override the properties that
        /// the hardcoded SQL palette should not keep.
        /// </summary>
        public void ApplyAppearance(SQLBeauty.App.Settings.EditorAppearance appearance)
        {
            // A null appearance leaves the current styles and margins untouched.
            if (appearance == null) return;

            // Apply font, size, and default BackColor/ForeColor to style 32 (STYLE_DEFAULT)
            // so they cascade to every style that doesn't override them, then call
            // StyleClearAll() to copy style 32's attributes onto every other style.
            Styles[Style.Default].Font = appearance.FontName ?? "Consolas";
            // Zero or negative sizes fall back to 11, the same size ConfigureFont installs.
            Styles[Style.Default].Size = appearance.FontSize > 0 ? appearance.FontSize : 11;
            Styles[Style.Default].BackColor = ParseColor(appearance.BackgroundColor, Color.White);
            Styles[Style.Default].ForeColor = ParseColor(appearance.ForegroundColor, Color.Black);
            // BackColor is set on the default style before this copy so every style inherits it;
            // the lexer styles below only change ForeColor and keep that background.
            StyleClearAll();

            // Re-apply the SQL lexer colors (plain text, comment, number, keyword, function,
            // string, operator) on top of the new baseline, swapping out the foreground
            // color of plain text, comments, numbers, operators and the default text.
            Styles[Style.Sql.Default].ForeColor = ParseColor(appearance.ForegroundColor, Color.Black);
            // All three comment styles share CommentColor; every fallback here matches the palette
            // in ConfigureSqlLexer, so an unset color reproduces the baseline.
            Styles[Style.Sql.Comment].ForeColor = ParseColor(appearance.CommentColor, Color.Green);
            Styles[Style.Sql.CommentLine].ForeColor = ParseColor(appearance.CommentColor, Color.Green);
            Styles[Style.Sql.CommentLineDoc].ForeColor = ParseColor(appearance.CommentColor, Color.Green);
            Styles[Style.Sql.Number].ForeColor = ParseColor(appearance.NumberColor, Color.Olive);
            Styles[Style.Sql.Word].ForeColor = ParseColor(appearance.KeywordColor, Color.Blue);
            Styles[Style.Sql.Word2].ForeColor = ParseColor(appearance.FunctionColor, Color.DarkCyan);
            Styles[Style.Sql.String].ForeColor = ParseColor(appearance.StringColor, Color.Red);
            // Character literals take the string color.
            Styles[Style.Sql.Character].ForeColor = ParseColor(appearance.StringColor, Color.Red);
            Styles[Style.Sql.Operator].ForeColor = ParseColor(appearance.OperatorColor, Color.Black);
            Styles[Style.Sql.Identifier].ForeColor = ParseColor(appearance.ForegroundColor, Color.Black);

            // Default to a 40-pixel margin when user opts for line numbers;
            // otherwise hide it entirely.
            Margins[0].Width = appearance.ShowLineNumbers ? LineNumberMarginWidth : 0;
        }

        // Falls back to caller-provided fallback if the string is empty or invalid.
        private static Color ParseColor(string hex, Color fallback)
        {
            // Null or whitespace-only input never reaches FromHtml.
            if (string.IsNullOrWhiteSpace(hex)) return fallback;
            try
            {
                // Accepts HTML forms such as "#FF0000" or a color name; malformed text throws and
                // is caught below.
                return ColorTranslator.FromHtml(hex);
            }
            catch (Exception)
            {
                return fallback;
            }
        }

        private void ConfigureFont()
        {
            Styles[Style.Default].Font = "Consolas";
            Styles[Style.Default].Size = 11;
            StyleClearAll();
        }

        private void ConfigureSqlLexer()
        {
            // The lexer is set before SetKeywords, whose lists apply to the active lexer.
            LexerName = "sql";

            Styles[Style.Sql.Default].ForeColor = Color.Black;
            Styles[Style.Sql.Comment].ForeColor = Color.Green;
            Styles[Style.Sql.CommentLine].ForeColor = Color.Green;
            Styles[Style.Sql.CommentLineDoc].ForeColor = Color.Green;
            Styles[Style.Sql.Number].ForeColor = Color.Olive;
            Styles[Style.Sql.Word].ForeColor = Color.Blue;          // SQL keywords
            Styles[Style.Sql.Word2].ForeColor = Color.DarkCyan;    // SQL functions
            Styles[Style.Sql.String].ForeColor = Color.Red;
            Styles[Style.Sql.Character].ForeColor = Color.Red;
            Styles[Style.Sql.Operator].ForeColor = Color.Black;
            Styles[Style.Sql.Identifier].ForeColor = Color.Black;

            // List 0 feeds Style.Sql.Word and list 1 feeds Style.Sql.Word2; "left" and "right"
            // appear in both lists.
            SetKeywords(0, "select from where insert update delete merge into using values set create alter drop table view procedure function trigger index database begin end if else while case when then declare exec execute as on inner left right outer full join cross union all intersect except group by order having distinct top offset fetch next rows only with pivot unpivot output return cursor open close deallocate try catch raiserror throw transaction commit rollback save and or not in like between exists is null asc desc primary key foreign references default check unique constraint int bigint smallint tinyint bit decimal numeric float real money char varchar nchar nvarchar text ntext date datetime datetime2 time binary varbinary image uniqueidentifier xml sysname use go print");
            SetKeywords(1, "count sum avg max min cast convert isnull coalesce iif len substring left right ltrim rtrim trim replace upper lower getdate sysdatetime dateadd datediff datepart year month day row_number rank dense_rank ntile over partition abs ceiling floor round power sqrt exp log object_id quotename newid identity error_message error_severity error_state error_number");
        }

        private void ConfigureLineNumbers()
        {
            // Same width ApplyAppearance uses when line numbers are on; ApplyAppearance may later
            // set it to 0.
            Margins[0].Width = LineNumberMarginWidth;
            Margins[0].Type = MarginType.Number;
        }

        private void ConfigureErrorHighlight()
        {
            // Dedicated margin for the error marker so line-number layout is unaffected.
            Margins[ErrorMarginIndex].Type = MarginType.Symbol;
            // Mask 1u << 0 = 0x1, so this margin shows only the error marker; the bit follows
            // ErrorMarkerNumber if that changes.
            Margins[ErrorMarginIndex].Mask = 1u << ErrorMarkerNumber;
            Margins[ErrorMarginIndex].Width = 16;

            // Red circle with a dark-red outline so an error stands out at a glance.
            Markers[ErrorMarkerNumber].Symbol = MarkerSymbol.Circle;
            Markers[ErrorMarkerNumber].SetForeColor(Color.DarkRed);
            Markers[ErrorMarkerNumber].SetBackColor(Color.Red);

            // Squiggly indicator under the offending character.
            Indicators[ErrorIndicatorNumber].Style = IndicatorStyle.Squiggle;
            Indicators[ErrorIndicatorNumber].ForeColor = Color.Red;
        }

        /// <summary>
        /// Marks a specific SQL parse error on the editor so the user can see which
        /// line/column the problem originates from. Row/col values are 1-based.
        /// </summary>
        public void HighlightError(int line1Based, int column1Based)
        {
            // Non-positive lines and lines past the last one are ignored without marking anything.
            if (line1Based < 1) return;

            // Scintilla line indices are 0-based, so subtract 1 to address the line.
            int lineIndex = line1Based - 1;
            if (lineIndex >= Lines.Count) return;

            // Mark the line so the error marker shows in the margin.
            Lines[lineIndex].MarkerAdd(ErrorMarkerNumber);

            // Column offset is 0-based; clamp so we never underflow into the previous line.
            int colIndex = Math.Max(0, column1Based - 1);
            int lineStart = Lines[lineIndex].Position;
            // Example: a line starting at 100 with EndPosition 110 and column 5 gives startPos 104
            // and length 6, so the squiggle runs from the column to the line end.
            int startPos = lineStart + colIndex;
            int lineEnd = Lines[lineIndex].EndPosition;
            // A column past the end clamps to lineEnd, and the length below then becomes 1.
            if (startPos > lineEnd) startPos = lineEnd;

            // Highlight at least one character so the squiggle is visible even when
            // the parser pointed at the very end of the line (column > line length).
            int length = Math.Max(1, lineEnd - startPos);

            // Scintilla supports several independent indicator slots; use the
            // error indicator and mark exactly the offending span.
            IndicatorCurrent = ErrorIndicatorNumber;
            // IndicatorFillRange fills whichever indicator is current, hence the assignment above.
            IndicatorFillRange(startPos, length);
        }

        /// <summary>
        /// Removes error markers and the squiggly under-line from a previous
        /// Execute &mdash; used between iterations so stale highlights don't
        /// linger when the user starts editing again.
        /// </summary>
        public void ClearErrorHighlights()
        {
            // Only the error marker is removed, from every line; other marker numbers stay.
            MarkerDeleteAll(ErrorMarkerNumber);

            IndicatorCurrent = ErrorIndicatorNumber;
            // Clears over the whole document, 0 to TextLength, whatever lines the errors were on.
            IndicatorClearRange(0, TextLength);
        }

        /// <summary>
        /// Moves the caret to a 1-based line/column and scrolls it into view.
        /// Centering is deliberately avoided so the editor does not jump under
        /// the user's cursor when an error comes back.
        /// </summary>
        public void GoToLineColumn(int line1Based, int column1Based)
        {
            if (line1Based < 1) return;
            int lineIndex = line1Based - 1;
            if (lineIndex >= Lines.Count) return;

            int colIndex = Math.Max(0, column1Based - 1);
            int pos = Lines[lineIndex].Position + colIndex;
            // Unlike HighlightError, this end excludes the CR/LF so the caret stays on the line:
            // "abc\r\n" starting at 10 with column 9 clamps 18 to 13.
            int lineEnd = Lines[lineIndex].Position + Lines[lineIndex].Text.TrimEnd('\r', '\n').Length;
            if (pos > lineEnd) pos = lineEnd;

            GotoPosition(pos);
            ScrollCaret();
        }
    }
}
