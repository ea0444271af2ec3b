/*
 * Immutable value holding one PostgreSQL token's kind, exact text, and its starting line, column
 * and character offset.
 */
namespace SQLBeauty.Core.Dialects.PostgreSql
{
    public struct PostgreSqlToken
    {
        public PostgreSqlTokenKind Kind { get; }
        public string Text { get; }
        public int Line { get; }
        public int Column { get; }
        public int Position { get; }

        public PostgreSqlToken(PostgreSqlTokenKind kind, string text, int line, int column, int position)
        { Kind = kind; Text = text; Line = line; Column = column; Position = position; }

        /// <summary>
        /// Shows the kind and line/column, then the text. Text longer than 40 characters is cut to
        /// 40 plus "...", so a 50-character string prints 40 characters and the ellipsis; null text
        /// prints "(null)".
        /// </summary>
        public override string ToString()
            => string.Format("[{0} @ L{1}C{2}] {3}", Kind, Line, Column,
                Text == null ? "(null)" : (Text.Length > 40 ? Text.Substring(0, 40) + "..." : Text));
    }
}
