/*
 * Turns SQLite text into a flat token list, picking a Consume helper from the current character
 * and, for two-character openers, the next one. Nothing is dropped. Whitespace and comments become
 * tokens, unterminated strings, comments and blobs run to the end of input, and stray characters
 * become Unknown tokens, so the tokens' Text joined in order equals the input. The helpers share
 * the cursor fields and move them only through Advance, which keeps line and column in step. The
 * cursor lives on the instance, so an instance serves one Tokenize call at a time.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SQLBeauty.Core.Dialects.SQLite
{
    /// <summary>
    /// Hand-rolled SQLite tokenizer.
    /// </summary>
    public sealed class SQLiteTokenizer
    {
        /// <summary>
        /// Cursor state, reset by each Tokenize call. _src is the text being scanned, _pos is the
        /// index of the next unread character, and _line/_col give that character's 1-based place.
        /// </summary>
        private string _src;
        private int _pos;
        private int _line;
        private int _col;

        public IList<SQLiteToken> Tokenize(string sql)
        {
            if (sql == null) throw new ArgumentNullException("sql");
            _src = sql; _pos = 0; _line = 1; _col = 1;
            var result = new List<SQLiteToken>();
            while (_pos < _src.Length)
            {
                // The start place is captured before any helper advances, so each token reports
                // where its first character sits, not where scanning stopped.
                int startPos = _pos, startLine = _line, startCol = _col;
                char c = _src[_pos];

                // A run of whitespace, newlines included, becomes one token so layout is kept.
                // Only ASCII whitespace counts: a non-breaking space falls through to the word
                // scanner, because IsIdentifierStart accepts every character at or above 128.
                if (IsAsciiWhitespace(c))
                {
                    var sb = new StringBuilder();
                    while (_pos < _src.Length && IsAsciiWhitespace(_src[_pos]))
                    {
                        sb.Append(_src[_pos]);
                        Advance();
                    }
                    result.Add(new SQLiteToken(SQLiteTokenKind.Whitespace, sb.ToString(), startLine, startCol, startPos));
                    continue;
                }
                if (c == '-' && _pos + 1 < _src.Length && _src[_pos + 1] == '-')
                {
                    result.Add(ConsumeLineComment(startLine, startCol, startPos));
                    continue;
                }
                if (c == '/' && _pos + 1 < _src.Length && _src[_pos + 1] == '*')
                {
                    result.Add(ConsumeBlockComment(startLine, startCol, startPos));
                    continue;
                }
                if ((c == 'X' || c == 'x') && _pos + 1 < _src.Length && _src[_pos + 1] == '\'')
                {
                    result.Add(ConsumeBlobLiteral(startLine, startCol, startPos));
                    continue;
                }
                if (c == '\'')
                {
                    result.Add(ConsumeString(startLine, startCol, startPos));
                    continue;
                }
                if (c == '"') // SQLite treats double-quoted as identifier.
                {
                    result.Add(ConsumeQuotedIdentifier(startLine, startCol, startPos));
                    continue;
                }
                if (c == '`')
                {
                    result.Add(ConsumeBacktickIdentifier(startLine, startCol, startPos));
                    continue;
                }
                if (c == '[')
                {
                    var br = TryConsumeBracketIdentifier(startLine, startCol, startPos);
                    if (br != null) { result.Add(br.Value); continue; }
                    // bare '[' — emit as punctuation.
                    Advance();
                    result.Add(new SQLiteToken(SQLiteTokenKind.Punctuation, "[", startLine, startCol, startPos));
                    continue;
                }
                // '?' always starts a parameter, even alone. ':', '@' and '$' start one only when
                // an identifier character follows, so ":x" and "@1" are parameters, while a lone
                // ':' ends up as an Unknown token because the operator scanner does not list it.
                if (c == '?' || ((c == ':' || c == '@' || c == '$')
                    && _pos + 1 < _src.Length && IsIdentifierPart(_src[_pos + 1])))
                {
                    result.Add(ConsumeParameter(startLine, startCol, startPos));
                    continue;
                }
                // A leading '.' counts as a number only when a digit follows, so ".5" is a number
                // while in "t.col" the '.' stays an operator.
                if (IsDigit(c) || (c == '.' && _pos + 1 < _src.Length && IsDigit(_src[_pos + 1])))
                {
                    result.Add(ConsumeNumber(startLine, startCol, startPos));
                    continue;
                }
                if (IsIdentifierStart(c))
                {
                    result.Add(ConsumeWord(startLine, startCol, startPos));
                    continue;
                }
                if (IsPunctuation(c))
                {
                    Advance();
                    result.Add(new SQLiteToken(SQLiteTokenKind.Punctuation, c.ToString(), startLine, startCol, startPos));
                    continue;
                }
                // Tried last. When it returns null the cursor has not moved, so the fallback below
                // consumes exactly one character as Unknown, which keeps the loop advancing.
                string op = TryConsumeOperator();
                if (op != null)
                {
                    result.Add(new SQLiteToken(SQLiteTokenKind.Operator, op, startLine, startCol, startPos));
                    continue;
                }
                Advance();
                result.Add(new SQLiteToken(SQLiteTokenKind.Unknown, c.ToString(), startLine, startCol, startPos));
            }
            result.Add(new SQLiteToken(SQLiteTokenKind.EndOfFile, string.Empty, _line, _col, _pos));
            return result;
        }

        /// <summary>
        /// Text starts with "--" and stops before '\r' or '\n', leaving the line break to the
        /// whitespace token. A comment on the last line runs to the end of input.
        /// </summary>
        private SQLiteToken ConsumeLineComment(int startLine, int startCol, int startPos)
        {
            var sb = new StringBuilder();
            while (_pos < _src.Length && _src[_pos] != '\r' && _src[_pos] != '\n')
            {
                sb.Append(_src[_pos]);
                Advance();
            }
            return new SQLiteToken(SQLiteTokenKind.LineComment, sb.ToString(), startLine, startCol, startPos);
        }

        private SQLiteToken ConsumeBlockComment(int startLine, int startCol, int startPos)
        {
            var sb = new StringBuilder();
            sb.Append(_src[_pos]); Advance();
            sb.Append(_src[_pos]); Advance();
            while (_pos < _src.Length)
            {
                if (_src[_pos] == '*' && _pos + 1 < _src.Length && _src[_pos + 1] == '/')
                {
                    sb.Append("*/"); Advance(); Advance();
                    return new SQLiteToken(SQLiteTokenKind.BlockComment, sb.ToString(), startLine, startCol, startPos);
                }
                sb.Append(_src[_pos]); Advance();
            }
            return new SQLiteToken(SQLiteTokenKind.BlockComment, sb.ToString(), startLine, startCol, startPos);
        }

        /// <summary>
        /// Doubled quotes are kept as two characters, not unescaped: 'it''s' becomes one token with
        /// that exact text. A missing closing quote makes the token run to the end of input.
        /// </summary>
        private SQLiteToken ConsumeString(int startLine, int startCol, int startPos)
        {
            var sb = new StringBuilder();
            sb.Append('\''); Advance();
            while (_pos < _src.Length)
            {
                char c = _src[_pos];
                if (c == '\'')
                {
                    if (_pos + 1 < _src.Length && _src[_pos + 1] == '\'')
                    { sb.Append("''"); Advance(); Advance(); continue; }
                    sb.Append('\''); Advance(); break;
                }
                sb.Append(c); Advance();
            }
            return new SQLiteToken(SQLiteTokenKind.StringLiteral, sb.ToString(), startLine, startCol, startPos);
        }

        /// <summary>
        /// Copies everything up to the next quote without checking for hex digits or doubled
        /// quotes. The closing quote is appended only if one is present.
        /// </summary>
        private SQLiteToken ConsumeBlobLiteral(int startLine, int startCol, int startPos)
        {
            // SQLite blob form: X'0101ABCD' or x'...'.
            var sb = new StringBuilder();
            sb.Append(_src[_pos]); Advance(); // X or x
            sb.Append('\''); Advance();
            while (_pos < _src.Length && _src[_pos] != '\'')
            {
                sb.Append(_src[_pos]); Advance();
            }
            if (_pos < _src.Length) { sb.Append('\''); Advance(); }
            return new SQLiteToken(SQLiteTokenKind.BlobLiteral, sb.ToString(), startLine, startCol, startPos);
        }

        /// <summary>
        /// Same scan as ConsumeString with '"' as the quote: "a""b" stays one token, with its
        /// doubled quote kept.
        /// </summary>
        private SQLiteToken ConsumeQuotedIdentifier(int startLine, int startCol, int startPos)
        {
            var sb = new StringBuilder();
            sb.Append('"'); Advance();
            while (_pos < _src.Length)
            {
                char c = _src[_pos];
                if (c == '"')
                {
                    if (_pos + 1 < _src.Length && _src[_pos + 1] == '"')
                    { sb.Append("\"\""); Advance(); Advance(); continue; }
                    sb.Append('"'); Advance(); break;
                }
                sb.Append(c); Advance();
            }
            return new SQLiteToken(SQLiteTokenKind.QuotedIdentifier, sb.ToString(), startLine, startCol, startPos);
        }

        /// <summary>
        /// Same scan with backticks; a `` pair inside stays as two characters.
        /// </summary>
        private SQLiteToken ConsumeBacktickIdentifier(int startLine, int startCol, int startPos)
        {
            var sb = new StringBuilder();
            sb.Append('`'); Advance();
            while (_pos < _src.Length)
            {
                char c = _src[_pos];
                if (c == '`')
                {
                    if (_pos + 1 < _src.Length && _src[_pos + 1] == '`')
                    { sb.Append("``"); Advance(); Advance(); continue; }
                    sb.Append('`'); Advance(); break;
                }
                sb.Append(c); Advance();
            }
            return new SQLiteToken(SQLiteTokenKind.BacktickIdentifier, sb.ToString(), startLine, startCol, startPos);
        }

        /// <summary>
        /// Looks ahead with j without moving the cursor, so a failed match leaves _pos untouched
        /// for the caller's '[' fallback. The name must close on the same line and has no escape
        /// for ']'. For "[my col]" at position 0, j stops at 7 and length is 8, so Advance runs 8
        /// times to keep line and column right.
        /// </summary>
        private SQLiteToken? TryConsumeBracketIdentifier(int startLine, int startCol, int startPos)
        {
            int j = _pos + 1;
            while (j < _src.Length)
            {
                char ch = _src[j];
                if (ch == ']') break;
                if (ch == '\n' || ch == '\r') return null;
                j++;
            }
            if (j >= _src.Length || _src[j] != ']') return null;

            int length = j - _pos + 1;
            string text = _src.Substring(_pos, length);

            for (int i = 0; i < length; i++) Advance();

            return new SQLiteToken(SQLiteTokenKind.BracketIdentifier, text, startLine, startCol, startPos);
        }

        /// <summary>
        /// The hex form "0x" takes only hex digits, never a fraction or exponent. Otherwise the
        /// scan takes digits, an optional '.' with digits, then an optional e/E, sign and digits.
        /// So "1.5e-3" is one token, and "1." and "1e" are accepted as they stand. "1.2.3" splits
        /// into "1.2" and then ".3" on the next loop. Trailing letters are not taken, so "1abc"
        /// gives "1" and then the word "abc".
        /// </summary>
        private SQLiteToken ConsumeNumber(int startLine, int startCol, int startPos)
        {
            // SQLite numeric literals: integers, reals (.5, 1., 1e10, 1.5e-3), hex 0x...
            var sb = new StringBuilder();
            // Hex prefix.
            if (_src[_pos] == '0' && _pos + 1 < _src.Length && (_src[_pos + 1] == 'x' || _src[_pos + 1] == 'X'))
            {
                sb.Append(_src[_pos]); Advance();
                sb.Append(_src[_pos]); Advance();
                while (_pos < _src.Length && IsHexDigit(_src[_pos])) { sb.Append(_src[_pos]); Advance(); }
                return new SQLiteToken(SQLiteTokenKind.Number, sb.ToString(), startLine, startCol, startPos);
            }
            while (_pos < _src.Length && IsDigit(_src[_pos])) { sb.Append(_src[_pos]); Advance(); }
            if (_pos < _src.Length && _src[_pos] == '.')
            {
                sb.Append('.'); Advance();
                while (_pos < _src.Length && IsDigit(_src[_pos])) { sb.Append(_src[_pos]); Advance(); }
            }
            if (_pos < _src.Length && (_src[_pos] == 'e' || _src[_pos] == 'E'))
            {
                sb.Append(_src[_pos]); Advance();
                if (_pos < _src.Length && (_src[_pos] == '+' || _src[_pos] == '-')) { sb.Append(_src[_pos]); Advance(); }
                while (_pos < _src.Length && IsDigit(_src[_pos])) { sb.Append(_src[_pos]); Advance(); }
            }
            return new SQLiteToken(SQLiteTokenKind.Number, sb.ToString(), startLine, startCol, startPos);
        }

        /// <summary>
        /// After '?' only digits are taken ("?12"). After ':', '@' or '$' any identifier characters
        /// are taken, including '$' and digits ("$a$1").
        /// </summary>
        private SQLiteToken ConsumeParameter(int startLine, int startCol, int startPos)
        {
            var sb = new StringBuilder();
            bool positional = _src[_pos] == '?';
            sb.Append(_src[_pos]); Advance();
            while (_pos < _src.Length && (positional ? IsDigit(_src[_pos]) : IsIdentifierPart(_src[_pos])))
            {
                sb.Append(_src[_pos]); Advance();
            }
            return new SQLiteToken(SQLiteTokenKind.Variable, sb.ToString(), startLine, startCol, startPos);
        }

        /// <summary>
        /// Text keeps its source case. The case-insensitive SQLiteKeywords.IsReserved check alone
        /// decides Keyword versus Identifier, so "Select" is a Keyword, and so is "count" because
        /// it is in the reserved set.
        /// </summary>
        private SQLiteToken ConsumeWord(int startLine, int startCol, int startPos)
        {
            var sb = new StringBuilder();
            while (_pos < _src.Length && IsIdentifierPart(_src[_pos]))
            {
                sb.Append(_src[_pos]); Advance();
            }
            string text = sb.ToString();
            SQLiteTokenKind kind = SQLiteKeywords.IsReserved(text)
                ? SQLiteTokenKind.Keyword
                : SQLiteTokenKind.Identifier;
            return new SQLiteToken(kind, text, startLine, startCol, startPos);
        }

        /// <summary>
        /// "-&gt;&gt;" is checked before the two-character forms so it is not split into "-&gt;"
        /// and "&gt;"; _pos + 2 &lt; length means three characters remain. Two-character forms win
        /// over single ones, so "&lt;=" is one token, while "&lt;=&gt;" gives "&lt;=" and then
        /// "&gt;".
        /// </summary>
        private string TryConsumeOperator()
        {
            // SQLite also supports -> and ->> (JSON extract, only used in JSON1
            // but harmless to tokenize).
            if (_pos + 2 < _src.Length && string.CompareOrdinal(_src, _pos, "->>", 0, 3) == 0)
            {
                Advance(); Advance(); Advance();
                return "->>";
            }
            if (_pos + 1 < _src.Length)
            {
                string two = _src.Substring(_pos, 2);
                switch (two)
                {
                    case ">=": case "<=": case "<>": case "!=": case "==":
                    case "<<": case ">>": case "->": case "||":
                        Advance(); Advance(); return two;
                }
            }
            char ch = _src[_pos];
            switch (ch)
            {
                case '+': case '-': case '*': case '/': case '%':
                case '<': case '>': case '=': case '!':
                case '&': case '|': case '~': case '.':
                    Advance(); return ch.ToString();
            }
            return null;
        }

        private void Advance()
        {
            if (_pos >= _src.Length) return;
            char c = _src[_pos];
            _pos++;
            if (c == '\n') { _line++; _col = 1; }
            else _col++;
        }

        private static bool IsAsciiWhitespace(char c)
            => c == ' ' || c == '\t' || c == '\r' || c == '\n' || c == '\f' || c == '\v';
        private static bool IsDigit(char c) => c >= '0' && c <= '9';
        private static bool IsHexDigit(char c)
            => (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');
        /// <summary>
        /// Any character at or above 128 counts as a letter, so non-ASCII text of any kind is
        /// scanned into words.
        /// </summary>
        private static bool IsIdentifierStart(char c)
            => (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || c == '_' || c >= 128;
        private static bool IsIdentifierPart(char c)
            => IsIdentifierStart(c) || IsDigit(c) || c == '$';
        /// <summary>
        /// '[' is absent because the loop handles it before this check; ']' on its own is
        /// punctuation.
        /// </summary>
        private static bool IsPunctuation(char c)
            => c == ',' || c == ';' || c == ')' || c == '(' || c == ']' || c == '{' || c == '}';
    }
}
