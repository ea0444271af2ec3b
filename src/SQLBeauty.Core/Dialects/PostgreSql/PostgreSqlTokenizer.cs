/*
 * Splits PostgreSQL and psql script text into tokens, each input character landing in exactly one
 * token's text, with an EndOfFile token last. Tokenize resets the instance fields, then at each
 * position tries token shapes in a fixed priority order and hands off to a Consume or TryConsume
 * helper. Every helper moves the cursor through Advance, so line and column stay current. AddToken
 * records each token and tracks per-statement state. A ';' ending COPY ... FROM STDIN, or a \copy
 * ... from stdin meta-command, arms _copyDataPending, and at the next line start the raw rows up
 * to a "\." line become one CopyData token.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SQLBeauty.Core.Dialects.PostgreSql
{
    public sealed class PostgreSqlTokenizer
    {
        private string _src;           // current input
        private int _pos;              // character index in _src
        private int _line;             // 1-based
        private int _col;              // 1-based (columns advance by UTF-16 code unit; fine for LF)
        /// <summary>
        /// Null until the statement's first significant token is added. It then holds the
        /// uppercased word, or an empty string when that token is not a word, so a statement
        /// opening with "(" can never count as COPY.
        /// </summary>
        private string _stmtFirstWord;      // first significant word of the current statement
        /// <summary>
        /// Uppercased only for Keyword and Identifier tokens. Other significant tokens, quoted
        /// identifiers included, keep their text as written, so a quoted "FROM" with its quotes
        /// never satisfies the FROM STDIN check.
        /// </summary>
        private string _prevSignificantUpper; // previously emitted significant token (uppercased)
        /// <summary>
        /// Set by AddToken when STDIN directly follows FROM in a statement whose first word is
        /// COPY. It arms _copyDataPending only when that statement's ';' arrives, and is cleared
        /// with the rest of the statement state.
        /// </summary>
        private bool _copyFromStdin;        // current statement is COPY ... FROM STDIN
        /// <summary>
        /// Armed by a ';' that closes a COPY FROM STDIN statement, or by a \copy ... from stdin
        /// meta-command. Cleared when the data block is consumed or when Tokenize starts.
        /// </summary>
        private bool _copyDataPending;      // next line's raw rows lex as CopyData

        public IList<PostgreSqlToken> Tokenize(string sql)
        {
            if (sql == null) throw new ArgumentNullException("sql");

            _src = sql;
            _pos = 0;
            _line = 1;
            _col = 1;
            // Clearing the pending-data flag and the statement state here keeps a COPY left open
            // by an earlier call from affecting this input.
            _copyDataPending = false;
            ResetStatementState();

            var tokens = new List<PostgreSqlToken>();
            while (_pos < _src.Length)
            {
                // Start position, line and column are captured before any Advance, so every token,
                // multi-line ones included, reports where it began.
                int tokStart = _pos;
                int tokLine = _line;
                int tokCol = _col;
                char c = _src[_pos];

                // After COPY ... FROM STDIN\n, the next lines are raw data lines
                // (tab separated) that must not be lexed as SQL. Only honored at
                // column 0; an indented "\." is SQL, not the data terminator.
                if (_copyDataPending && IsAtLineStart())
                {
                    // The flag is cleared first so the block is read only once. Because this check
                    // runs before the whitespace branch, leading tabs or spaces of a data line
                    // stay inside CopyData.
                    _copyDataPending = false;
                    AddToken(tokens, ConsumeCopyData(tokLine, tokCol, tokStart));
                    continue;
                }

                // Whitespace (incl. form feed / vertical tab).
                if (IsAsciiWhitespace(c))
                {
                    // While data is pending, the run stops right after its newline, so the next
                    // pass starts at column one and the data check above fires. Without that stop,
                    // blank lines and the indentation of the first data line would be absorbed
                    // into this whitespace token.
                    var sb = new StringBuilder();
                    while (_pos < _src.Length && IsAsciiWhitespace(_src[_pos]))
                    {
                        char ch = _src[_pos];
                        sb.Append(ch);
                        Advance();
                        if (ch == '\n' && _copyDataPending) break; // keep whitespace run line-scoped
                    }
                    AddToken(tokens, new PostgreSqlToken(PostgreSqlTokenKind.Whitespace, sb.ToString(), tokLine, tokCol, tokStart));
                    continue;
                }

                // Line comment
                if (c == '-' && _pos + 1 < _src.Length && _src[_pos + 1] == '-')
                {
                    // The comment runs up to the line break, which is left for a whitespace token.
                    AddToken(tokens, ConsumeLineComment(tokLine, tokCol, tokStart));
                    continue;
                }

                // Block comment (nested in PostgreSQL)
                if (c == '/' && _pos + 1 < _src.Length && _src[_pos + 1] == '*')
                {
                    // An unterminated comment is not an error; the helper stops at end of input.
                    AddToken(tokens, ConsumeBlockComment(tokLine, tokCol, tokStart));
                    continue;
                }

                // Dollar-quoted string or $N bound-parameter reference.
                if (c == '$')
                {
                    // A '$' that opens a dollar quote wins; otherwise it is read as $N. For "$1 "
                    // the tag scan stops at the space and finds no closing '$', so the parameter
                    // path yields Variable "$1".
                    var dq = TryConsumeDollarQuoted(tokLine, tokCol, tokStart);
                    if (dq != null)
                    {
                        AddToken(tokens, dq.Value);
                        continue;
                    }
                    AddToken(tokens, ConsumeDollarParameter(tokLine, tokCol, tokStart));
                    continue;
                }

                // Escape string: E'...' with backslash escapes, then the B/X/N/U& prefixed strings.
                if ((c == 'E' || c == 'e') && _pos + 1 < _src.Length && _src[_pos + 1] == '\'')
                {
                    // E'...' with backslash escapes — consume prefix then ordinary E-string
                    Advance(); // consume E/e
                    var s = ConsumeString('\'', tokLine, tokCol, tokStart, withBackslashEscape: true);
                    // The token text is rebuilt as the original prefix letter plus the quoted
                    // body, so "e'a\'b'" keeps its lower-case e and the escaped quote does not end
                    // the string.
                    AddToken(tokens, new PostgreSqlToken(PostgreSqlTokenKind.StringLiteral, c + s.Text, s.Line, s.Column, tokStart));
                    continue;
                }

                // Like the E-string check, this runs only at a token start. In "tab'x'" the word
                // branch has already consumed "tab", so "'x'" is lexed as a plain string.
                int prefLen = StringPrefixLength(c);
                if (prefLen > 0)
                {
                    string prefix = _src.Substring(_pos, prefLen);
                    for (int i = 0; i < prefLen; i++) Advance();
                    // Prefixed strings, U& included, use '' doubling only, with no backslash
                    // escapes.
                    var str = ConsumeString('\'', tokLine, tokCol, tokStart, withBackslashEscape: false);
                    AddToken(tokens, new PostgreSqlToken(PostgreSqlTokenKind.StringLiteral, prefix + str.Text, str.Line, str.Column, tokStart));
                    continue;
                }

                // Plain single-quoted string with '' doubling, standard_conforming_strings ON.
                if (c == '\'')
                {
                    AddToken(tokens, ConsumeString('\'', tokLine, tokCol, tokStart, withBackslashEscape: false));
                    continue;
                }

                // Double-quoted (delimited) identifier ("" doubling)
                if (c == '"')
                {
                    AddToken(tokens, ConsumeQuotedIdentifier(tokLine, tokCol, tokStart));
                    continue;
                }

                // Numbers
                if (IsDigit(c) || (c == '.' && _pos + 1 < _src.Length && IsDigit(_src[_pos + 1])))
                {
                    // A leading '+' or '-' never belongs to a number, so "-1" becomes operator "-"
                    // and then number "1". A '.' starts a number only when a digit follows: ".5"
                    // is a number, while the dot in "t.c" becomes an operator.
                    AddToken(tokens, ConsumeNumber(tokLine, tokCol, tokStart));
                    continue;
                }

                // Words. PostgreSQL words are unicode identifiers: start = letter or
                // underscore, body = letters/digits/underscore/$.
                if (IsIdentifierStart(c))
                {
                    // Reached only by a letter, '_' or a non-ASCII character. Digits and '$'
                    // inside a word therefore never reach the number or dollar branches, so "a$1"
                    // is one word.
                    AddToken(tokens, ConsumeWord(tokLine, tokCol, tokStart));
                    continue;
                }

                // psql meta-commands: backslash commands (e.g. \copy, \d),
                // consumed to end of line as one opaque token.
                if (c == '\\')
                {
                    // This helper may also arm _copyDataPending, for \copy ... from stdin.
                    AddToken(tokens, ConsumePsqlMetaCommand(tokLine, tokCol, tokStart));
                    continue;
                }

                // psql variable reference (:name, :'name', :"name").
                if (c == ':')
                {
                    // When no valid reference follows, control drops through. ':' is not
                    // punctuation, so TryConsumeOperator then yields ":", "::" or ":=". For
                    // "x::int" the variable test sees a second ':' and declines.
                    var psqlVar = TryConsumePsqlVariable(tokLine, tokCol, tokStart);
                    if (psqlVar != null)
                    {
                        AddToken(tokens, psqlVar.Value);
                        continue;
                    }
                }

                // Punctuation
                if (IsPunctuation(c))
                {
                    // Each punctuation character is its own token, so ";;" gives two tokens; only
                    // ';' ends a statement in AddToken.
                    Advance();
                    AddToken(tokens, new PostgreSqlToken(PostgreSqlTokenKind.Punctuation, c.ToString(), tokLine, tokCol, tokStart));
                    continue;
                }

                // Operators (including :: type cast — single token)
                var opText = TryConsumeOperator();
                // TryConsumeOperator returns null without moving the cursor when the character is
                // not ':', not '.' and not an operator character.
                if (opText != null)
                {
                    AddToken(tokens, new PostgreSqlToken(PostgreSqlTokenKind.Operator, opText, tokLine, tokCol, tokStart));
                    continue;
                }

                // Unknown fallback
                Advance();
                // Every printable ASCII character is handled above, so only non-whitespace control
                // characters and DEL arrive here. Each becomes a one-character Unknown token, so
                // the loop always advances.
                AddToken(tokens, new PostgreSqlToken(PostgreSqlTokenKind.Unknown, c.ToString(), tokLine, tokCol, tokStart));
            }

            // Zero-length marker placed at the final cursor position, just past the last
            // character.
            AddToken(tokens, new PostgreSqlToken(PostgreSqlTokenKind.EndOfFile, string.Empty, _line, _col, _pos));
            return tokens;
        }

        /// <summary>
        /// The text includes the "--" opener and stops before '\r' or '\n', so no part of a line
        /// break belongs to the comment.
        /// </summary>
        private PostgreSqlToken ConsumeLineComment(int startLine, int startCol, int startPos)
        {
            var sb = new StringBuilder();
            while (_pos < _src.Length && _src[_pos] != '\r' && _src[_pos] != '\n')
            {
                sb.Append(_src[_pos]);
                Advance();
            }
            return new PostgreSqlToken(PostgreSqlTokenKind.LineComment, sb.ToString(), startLine, startCol, startPos);
        }

        private PostgreSqlToken ConsumeBlockComment(int startLine, int startCol, int startPos)
        {
            var sb = new StringBuilder();
            sb.Append(_src[_pos]);
            Advance();
            sb.Append(_src[_pos]);
            Advance();
            int depth = 1;
            while (_pos < _src.Length && depth > 0)
            {
                if (_src[_pos] == '/' && _pos + 1 < _src.Length && _src[_pos + 1] == '*')
                {
                    sb.Append("/*");
                    Advance();
                    Advance();
                    depth++;
                }
                else if (_src[_pos] == '*' && _pos + 1 < _src.Length && _src[_pos + 1] == '/')
                {
                    sb.Append("*/");
                    Advance();
                    Advance();
                    depth--;
                }
                else
                {
                    sb.Append(_src[_pos]);
                    Advance();
                }
            }
            return new PostgreSqlToken(PostgreSqlTokenKind.BlockComment, sb.ToString(), startLine, startCol, startPos);
        }

        /// <summary>
        /// Precondition: _src[_pos] is the opening quote. The token keeps its quotes and escapes
        /// exactly as written. Its position is the one passed in, which for prefixed strings lies
        /// before the quote.
        /// </summary>
        private PostgreSqlToken ConsumeString(char quote, int startLine, int startCol, int startPos, bool withBackslashEscape)
        {
            var sb = new StringBuilder();
            sb.Append(quote);
            Advance(); // consume opening quote
            while (_pos < _src.Length)
            {
                char ch = _src[_pos];
                // With escapes on, a backslash and the next character are copied as a pair, so
                // "\'" cannot close the string. A backslash that is the last character of the
                // input fails the bounds test and is copied alone.
                if (withBackslashEscape && ch == '\\' && _pos + 1 < _src.Length)
                {
                    sb.Append(ch);
                    Advance();
                    sb.Append(_src[_pos]);
                    Advance();
                    continue;
                }
                // A doubled quote is tested before the closing case. In 'it''s' the pair after
                // "it" stays in the body, and the last quote ends the string.
                if (ch == quote)
                {
                    // '' doubling
                    if (_pos + 1 < _src.Length && _src[_pos + 1] == quote)
                    {
                        sb.Append(quote).Append(quote);
                        Advance();
                        Advance();
                        continue;
                    }
                    sb.Append(quote);
                    Advance();
                    return new PostgreSqlToken(PostgreSqlTokenKind.StringLiteral, sb.ToString(), startLine, startCol, startPos);
                }
                sb.Append(ch);
                Advance();
            }
            // With no closing quote, the text runs to end of input and is still a StringLiteral.
            return new PostgreSqlToken(PostgreSqlTokenKind.StringLiteral, sb.ToString(), startLine, startCol, startPos);
        }

        /// <summary>
        /// Same scheme as ConsumeString for '"', with "" doubling and no escapes. An unterminated
        /// identifier runs to end of input.
        /// </summary>
        private PostgreSqlToken ConsumeQuotedIdentifier(int startLine, int startCol, int startPos)
        {
            var sb = new StringBuilder();
            sb.Append('"');
            Advance(); // consume opening "
            while (_pos < _src.Length)
            {
                char ch = _src[_pos];
                if (ch == '"')
                {
                    if (_pos + 1 < _src.Length && _src[_pos + 1] == '"')
                    {
                        sb.Append("\"\"");
                        Advance();
                        Advance();
                        continue;
                    }
                    sb.Append('"');
                    Advance();
                    return new PostgreSqlToken(PostgreSqlTokenKind.QuotedIdentifier, sb.ToString(), startLine, startCol, startPos);
                }
                sb.Append(ch);
                Advance();
            }
            return new PostgreSqlToken(PostgreSqlTokenKind.QuotedIdentifier, sb.ToString(), startLine, startCol, startPos);
        }

        // PostgreSQL dollar-quoted string: $[identifier]$...$[identifier]$
        // Returns null if the text starting at _pos is not a valid dollar-quote opener.
        private PostgreSqlToken? TryConsumeDollarQuoted(int startLine, int startCol, int startPos)
        {
            // _pos points at '$'. Scan the tag content up to the next '$'.
            // Tag body: letters / digits / underscore; may be empty ($$...$$).
            int i = _pos + 1;
            while (i < _src.Length && IsDollarTagChar(_src[i])) i++;

            if (i >= _src.Length || _src[i] != '$')
                return null; // no closing '$' — not a dollar-quote opener

            // The tag includes both dollar signs. Digits are tag characters, so "$1$" opens a
            // quote whose closer is also "$1$".
            string tag = _src.Substring(_pos, i - _pos + 1); // e.g. "$tag$" or "$$"

            // Consume the opening delimiter.
            for (int k = 0; k < tag.Length; k++) Advance();
            var sb = new StringBuilder();
            sb.Append(tag);

            // Scan body until matching closing tag.
            while (_pos < _src.Length)
            {
                // The closing tag is compared character by character, so tags are case-sensitive:
                // a body opened with $a$ is not closed by $A$. A different tag such as "$b$"
                // inside "$a$ ... $a$" stays in the body.
                if (_src[_pos] == '$')
                {
                    // Check whether the rest of the source matches the closing tag literally.
                    if (MatchesAt(_pos, tag))
                    {
                        sb.Append(tag);
                        for (int k = 0; k < tag.Length; k++) Advance();
                        return new PostgreSqlToken(PostgreSqlTokenKind.DollarQuotedString, sb.ToString(), startLine, startCol, startPos);
                    }
                    // Possible start of a different closing tag — append $ and continue.
                    sb.Append('$');
                    Advance();
                    continue;
                }
                sb.Append(_src[_pos]);
                Advance();
            }

            // Unterminated — consume to EOF, same policy as other strings.
            return new PostgreSqlToken(PostgreSqlTokenKind.DollarQuotedString, sb.ToString(), startLine, startCol, startPos);
        }

        // $N bound-parameter resolution. Precondition: _src[_pos] == '$'.
        private PostgreSqlToken ConsumeDollarParameter(int startLine, int startCol, int startPos)
        {
            var sb = new StringBuilder();
            sb.Append('$');
            Advance(); // consume '$'

            while (_pos < _src.Length && IsDigit(_src[_pos]))
            {
                sb.Append(_src[_pos]);
                Advance();
            }

            // Bare "$" with no digit is not a parameter reference.
            if (sb.Length == 1)
                return new PostgreSqlToken(PostgreSqlTokenKind.Unknown, "$", startLine, startCol, startPos);

            // Digits after '$' make a Variable: "$12" is one token, and "$1a " splits into "$1"
            // and the word "a".
            return new PostgreSqlToken(PostgreSqlTokenKind.Variable, sb.ToString(), startLine, startCol, startPos);
        }

        // B'', X'', N'', U&'' (basic). Returns 2 for U& so callers can distinguish.
        // Also returns 1 for B, X, N single-char prefixes.
        private int StringPrefixLength(char c)
        {
            // A prefix counts only when the quote follows at once. "b" followed by anything else,
            // or "U&" without a quote, returns 0, and the word branch takes over.
            switch (c)
            {
                case 'B': case 'b':
                case 'X': case 'x':
                case 'N': case 'n':
                    if (_pos + 1 < _src.Length && _src[_pos + 1] == '\'')
                        return 1;
                    break;
                case 'U': case 'u':
                    // U&'...'
                    if (_pos + 2 < _src.Length &&
                        _src[_pos + 1] == '&' && _src[_pos + 2] == '\'')
                        return 2;
                    break;
            }

            return 0;
        }

        private bool MatchesAt(int pos, string s)
        {
            // The bounds check comes first, so a closer cut off by end of input reads as no match.
            if (pos + s.Length > _src.Length) return false;
            for (int i = 0; i < s.Length; i++)
            {
                if (_src[pos + i] != s[i]) return false;
            }
            return true;
        }

        /// <summary>
        /// Shape: digits, then an optional '.' with digits, then an optional e or E with an
        /// optional sign and digits. The exponent letter is taken even when no digit follows, so
        /// "1e" is one Number. "1.2.3" gives "1.2" and then ".3".
        /// </summary>
        private PostgreSqlToken ConsumeNumber(int startLine, int startCol, int startPos)
        {
            var sb = new StringBuilder();
            while (_pos < _src.Length && IsDigit(_src[_pos]))
            {
                sb.Append(_src[_pos]);
                Advance();
            }
            if (_pos < _src.Length && _src[_pos] == '.')
            {
                sb.Append('.');
                Advance();
                while (_pos < _src.Length && IsDigit(_src[_pos]))
                {
                    sb.Append(_src[_pos]);
                    Advance();
                }
            }
            if (_pos < _src.Length && (_src[_pos] == 'e' || _src[_pos] == 'E'))
            {
                sb.Append(_src[_pos]);
                Advance();
                if (_pos < _src.Length && (_src[_pos] == '+' || _src[_pos] == '-'))
                {
                    sb.Append(_src[_pos]);
                    Advance();
                }
                while (_pos < _src.Length && IsDigit(_src[_pos]))
                {
                    sb.Append(_src[_pos]);
                    Advance();
                }
            }
            return new PostgreSqlToken(PostgreSqlTokenKind.Number, sb.ToString(), startLine, startCol, startPos);
        }

        private PostgreSqlToken ConsumeWord(int startLine, int startCol, int startPos)
        {
            var sb = new StringBuilder();
            while (_pos < _src.Length && IsIdentifierPart(_src[_pos]))
            {
                sb.Append(_src[_pos]);
                Advance();
            }
            string text = sb.ToString();
            // Keyword or Identifier is decided by PostgreSqlKeywords.IsReserved on the text as
            // written; the token text itself is not case-folded.
            var kind = PostgreSqlKeywords.IsReserved(text) ? PostgreSqlTokenKind.Keyword : PostgreSqlTokenKind.Identifier;
            return new PostgreSqlToken(kind, text, startLine, startCol, startPos);
        }

        // Operators: maximal run of + - * / < > = ~ ! @ # % ^ & | ` ?
        // plus ':', '::', ':=' and '.'.
        private string TryConsumeOperator()
        {
            char c = _src[_pos];

            // ':' on its own, or the two-character '::' cast and ':=' assignment.
            if (c == ':')
            {
                if (_pos + 1 < _src.Length && (_src[_pos + 1] == ':' || _src[_pos + 1] == '='))
                {
                    string pair = _src.Substring(_pos, 2);
                    Advance();
                    Advance();
                    return pair;
                }
                Advance();
                return ":";
            }

            // '.' outside a number is always a single-character token.
            if (c == '.')
            {
                Advance();
                return ".";
            }

            // Anything outside the operator set returns null with the cursor unmoved.
            if (!IsOperatorChar(c))
                return null;

            int end = _pos + 1;
            while (end < _src.Length && IsOperatorChar(_src[end]))
            {
                // Cap maximal munch at SQL-comment openers so "--" and "/*" start a
                // comment instead of being swallowed as operator runs.
                if (end + 1 < _src.Length &&
                    ((_src[end] == '-' && _src[end + 1] == '-') || (_src[end] == '/' && _src[end + 1] == '*')))
                    break;

                end++;
            }

            // Postgres maximal-munch preprocessing: a multi-char operator loses
            // trailing '+'/'-' unless it contains a character that cannot end an
            // operator (mirrors lexer.l: only single-char ops never shrink, so "+"
            // and "-" themselves are unchanged).
            if (end - _pos > 1)
            {
                // Any of ~ ! @ # % ^ & | ` ? in the run keeps trailing '+' and '-', so "@-" stays
                // whole. Without one, "=-" in "a=-1" shrinks to "=", and the '-' is lexed on the
                // next pass.
                bool hasTermChar = false;
                for (int i = _pos; i < end; i++)
                {
                    if ("~!@#%^&|`?".IndexOf(_src[i]) >= 0) { hasTermChar = true; break; }
                }

                if (!hasTermChar)
                {
                    // Stops at length 1, so "+-" becomes "+" and the operator is never empty.
                    while (end - _pos > 1)
                    {
                        char last = _src[end - 1];
                        if (last != '+' && last != '-') break;
                        end--;
                    }
                }
            }

            // The cursor moves only once the final length is known; trimmed characters are left
            // for later passes.
            string text = _src.Substring(_pos, end - _pos);
            for (int i = 0; i < text.Length; i++) Advance();
            return text;
        }

        // Consume a psql meta-command (backslash command) as one opaque token
        // to end-of-line.
        private PostgreSqlToken ConsumePsqlMetaCommand(int startLine, int startCol, int startPos)
        {
            // The meta-command's text runs up to the line break, which is not included.
            var sb = new StringBuilder();
            while (_pos < _src.Length && _src[_pos] != '\r' && _src[_pos] != '\n')
            {
                sb.Append(_src[_pos]);
                Advance();
            }

            string text = sb.ToString();

            // \copy ... FROM STDIN: the data lines that follow are protocol data,
            // not SQL, and END with a "\." line. Arm the flag; the data consumption
            // in ConsumeCopyData runs only at the next line start.
            var parts = text.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            // The text is split on spaces and tabs. "\copy t from stdin;" gives ["\copy", "t",
            // "from", "stdin;"], and the ';' is trimmed before comparing, so that line arms the
            // flag. "\copy t from 'f.csv'" does not.
            if (parts.Length > 0 && string.Equals(parts[0], "\\copy", StringComparison.OrdinalIgnoreCase))
            {
                // The bound i + 1 < parts.Length keeps parts[i + 1] in range, so a FROM that is
                // the last part never matches.
                for (int i = 1; i + 1 < parts.Length; i++)
                {
                    if (string.Equals(parts[i], "FROM", StringComparison.OrdinalIgnoreCase) &&
                        string.Equals(parts[i + 1].TrimEnd(';'), "STDIN", StringComparison.OrdinalIgnoreCase))
                    {
                        _copyDataPending = true;
                        break;
                    }
                }
            }

            return new PostgreSqlToken(PostgreSqlTokenKind.PsqlMetaCommand, text, startLine, startCol, startPos);
        }

        // Consume the data lines of a COPY ... FROM STDIN block: raw text up to
        // and including the closing "\." line. An unterminated block runs to EOF.
        private PostgreSqlToken ConsumeCopyData(int startLine, int startCol, int startPos)
        {
            // Walks the input line by line from the cursor. end defaults to end of input, which
            // covers a block with no terminator.
            int i = _pos;
            int end = _src.Length;

            while (i < _src.Length)
            {
                int nl = _src.IndexOf('\n', i);
                int lineEnd = nl < 0 ? _src.Length : nl;
                int contentEnd = lineEnd;
                // A trailing '\r' is ignored, so "\.\r\n" still terminates the block.
                if (contentEnd > i && _src[contentEnd - 1] == '\r') contentEnd--;

                // The terminator must be a line holding exactly a backslash and a period; "  \."
                // and "\.x" are data lines.
                bool isTerminator = (contentEnd - i == 2 && _src[i] == '\\' && _src[i + 1] == '.');

                if (isTerminator)
                {
                    // The block ends right after "\.", and the line break that follows is left for
                    // a whitespace token. Example: "1\ta\n\.\n" yields CopyData "1\ta\n\." and
                    // then whitespace "\n".
                    end = contentEnd;
                    break;
                }

                // A last line without a newline stops the scan, with end still at end of input.
                if (nl < 0) break;
                i = nl + 1;
            }

            string text = _src.Substring(_pos, end - _pos);
            // Advancing one character at a time keeps the line count right across the data lines.
            for (int k = 0; k < text.Length; k++) Advance();
            return new PostgreSqlToken(PostgreSqlTokenKind.CopyData, text, startLine, startCol, startPos);
        }

        // Detect a psql variable reference ":NAME", ":'NAME'" or ":\"NAME\"".
        // Returns the consumed token (Variable) or null when the text after ":" is
        // not a valid reference.
        private PostgreSqlToken? TryConsumePsqlVariable(int startLine, int startCol, int startPos)
        {
            // A ':' at the very end of the input is not a reference.
            if (_pos + 1 >= _src.Length) return null;
            char next = _src[_pos + 1];

            int end;
            // Bare form: ":name" runs over identifier characters, digits and '$' included.
            if (IsIdentifierStart(next))
            {
                end = _pos + 2;
                while (end < _src.Length && IsIdentifierPart(_src[end])) end++;
            }
            else if (next == '\'' || next == '"')
            {
                // Quoted form: scans for the same quote on the same line. Doubling is not
                // recognized, so ":'a''b'" ends at the second quote and yields ":'a'".
                int close = -1;
                for (int i = _pos + 2; i < _src.Length; i++)
                {
                    char ch = _src[i];
                    if (ch == '\r' || ch == '\n') break;
                    if (ch == next) { close = i; break; }
                }
                // A line break or end of input before the closing quote means there is no
                // reference; the ':' is then lexed as an operator.
                if (close < 0) return null;
                end = close + 1;
            }
            else
            {
                return null;
            }

            string text = _src.Substring(_pos, end - _pos);
            for (int i = 0; i < text.Length; i++) Advance();
            return new PostgreSqlToken(PostgreSqlTokenKind.Variable, text, startLine, startCol, startPos);
        }

        private void AddToken(List<PostgreSqlToken> tokens, PostgreSqlToken token)
        {
            tokens.Add(token);
            // Trivia and CopyData return early, so they neither start a statement nor become the
            // previous significant token. A comment between FROM and STDIN therefore still
            // matches.
            switch (token.Kind)
            {
                case PostgreSqlTokenKind.Whitespace:
                case PostgreSqlTokenKind.LineComment:
                case PostgreSqlTokenKind.BlockComment:
                case PostgreSqlTokenKind.PsqlMetaCommand:
                case PostgreSqlTokenKind.CopyData:
                case PostgreSqlTokenKind.EndOfFile:
                    return;
                case PostgreSqlTokenKind.Keyword:
                case PostgreSqlTokenKind.Identifier:
                    {
                        // Words are uppercased with the invariant culture, so "copy t from stdin"
                        // matches the same way as upper-case input.
                        string up = token.Text.ToUpperInvariant();
                        if (_stmtFirstWord == null) _stmtFirstWord = up;
                        // Needs COPY as the statement's first word and FROM as the token just
                        // before STDIN: "COPY t FROM STDIN" sets the flag, while "COPY t TO
                        // STDOUT" does not.
                        if (_stmtFirstWord == "COPY" && _prevSignificantUpper == "FROM" && up == "STDIN")
                            _copyFromStdin = true;
                        _prevSignificantUpper = up;
                        return;
                    }
                case PostgreSqlTokenKind.Punctuation:
                    if (token.Text == ";")
                    {
                        // The data starts at the next line start, not right after the ';', so any
                        // text after the ';' on the same line is still lexed as SQL.
                        if (_copyFromStdin) _copyDataPending = true;
                        ResetStatementState();
                        return;
                    }
                    break;
            }

            // Every other kind reaches here: numbers, strings, variables, operators, other
            // punctuation and Unknown. Each is stored with its text as written.
            if (_stmtFirstWord == null) _stmtFirstWord = string.Empty;
            _prevSignificantUpper = token.Text;
        }

        /// <summary>
        /// Leaves _copyDataPending alone, so a flag armed by ';' just before this reset survives
        /// until the next line start.
        /// </summary>
        private void ResetStatementState()
        {
            _stmtFirstWord = null;
            _prevSignificantUpper = null;
            _copyFromStdin = false;
        }

        private void Advance()
        {
            // A no-op at end of input, so helpers may call it past the end without throwing.
            if (_pos >= _src.Length) return;
            char c = _src[_pos];
            _pos++;
            // Only '\n' starts a new line and '\r' counts as a column, so "\r\n" advances the line
            // once and a bare '\r' never does.
            if (c == '\n')
            {
                _line++;
                _col = 1;
            }
            else
            {
                _col++;
            }
        }

        // True when the current token starts at column one (no leading whitespace).
        private bool IsAtLineStart()
        {
            // Only '\n' counts as a line end here, the same rule as Advance.
            return _pos == 0 || _src[_pos - 1] == '\n';
        }

        private static bool IsOperatorChar(char c)
        {
            // ':' and '.' are absent here because TryConsumeOperator handles both before the
            // maximal run.
            return "+-*/<>=~!@#%^&|`?".IndexOf(c) >= 0;
        }

        private static bool IsAsciiWhitespace(char c)
        {
            return c == ' ' || c == '\t' || c == '\r' || c == '\n' || c == '\f' || c == '\v';
        }

        private static bool IsDigit(char c)
        {
            return c >= '0' && c <= '9';
        }

        private static bool IsIdentifierStart(char c)
        {
            // Every character at or above 128 counts, letter or not, so any non-ASCII text is
            // lexed as part of a word.
            return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || c == '_' || c >= 128;
        }

        private static bool IsIdentifierPart(char c)
        {
            // Adds digits and '$', which may appear only after the first character.
            return IsIdentifierStart(c) || IsDigit(c) || c == '$';
        }

        private static bool IsDollarTagChar(char c)
        {
            // The same set as identifier parts without '$', because '$' closes the tag.
            return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || c == '_' || IsDigit(c) || c >= 128;
        }

        private static bool IsPunctuation(char c)
        {
            // '.' and ':' are not punctuation; both go to TryConsumeOperator.
            return c == ',' || c == ';' || c == '(' || c == ')' || c == '[' || c == ']' || c == '{' || c == '}';
        }
    }
}
