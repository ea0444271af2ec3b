#region Using Directives

using System;
using System.Collections.Generic;
using System.Text;

#endregion

namespace SQLBeauty.Core.Dialects.Oracle
{
    /// <summary>
    /// Tokenizer for Oracle SQL, PL/SQL, and SQL*Plus source.
    /// </summary>
    /// <remarks>
    /// A code-page-independent lexer: every decision rests on ASCII characters, so
    /// Greek, accented or otherwise non-ASCII text inside identifiers, literals, and
    /// comments round-trips untouched. Oracle-specific lexer details:
    /// <list type="bullet">
    /// <item><description>the alternative quoting mechanisms of q'…', nq'…', and Q'…'
    /// (escapes in a q-quote are literal; the opening delimiter pairs with ], ), }, or >),</description></item>
    /// <item><description>both bind variables (:name) and substitution variables (&amp;name, &amp;&amp;name),</description></item>
    /// <item><description>labels (&lt;&lt;label&gt;&gt;) as a single token,</description></item>
    /// <item><description>the legacy (+) outer-join marker,</description></item>
    /// <item><description>the SQL*Plus command subset (START, SPOOL, SET, PROMPT, EXEC, DEFINE,
    /// UNDEFINE, VARIABLE, PRINT, COLUMN, WHENEVER, CONNECT, …) recognised only at the start of a
    /// statement, where the word cannot be a column name or SQL keyword, and</description></item>
    /// <item><description>the line-level / terminator folded into the SQL*Plus command
    /// tokens.</description></item>
    /// </list>
    /// </remarks>
    public sealed class OracleTokenizer
    {
        /// <summary>SQL*Plus commands, recognised by their first word at statement start.</summary>
        private static readonly HashSet<string> SqlPlusCommandWords = new HashSet<string>(
            new[]
            {
                "START", "SPOOL", "SET", "PROMPT", "EXEC", "EXECUTE", "DEFINE", "UNDEFINE",
                "VARIABLE", "VAR", "PRINT", "COLUMN", "COL", "WHENEVER", "CONNECT", "CONN",
                "DISCONNECT", "REM", "REMARK", "SHOW", "PAUSE", "ACCEPT", "HOST", "TTITLE",
                "BTITLE", "BREAK", "COMPUTE", "CLEAR", "EXIT", "QUIT", "DESC", "DESCRIBE"
            },
            StringComparer.OrdinalIgnoreCase);

        /// <summary>The second word of a line that promotes a word like SET into standard SQL.</summary>
        private static readonly HashSet<string> SqlSetFollowers = new HashSet<string>(
            new[] { "TRANSACTION", "ROLE", "CONSTRAINT", "CONSTRAINTS" },
            StringComparer.OrdinalIgnoreCase);

        /// <summary>Commands that do not take a continuation line.</summary>
        private static readonly HashSet<string> NoContinuationCommands = new HashSet<string>(
            new[] { "REM", "REMARK", "PROMPT" },
            StringComparer.OrdinalIgnoreCase);

        /// <summary>Words after OR REPLACE that open a PL/SQL unit.</summary>
        private static readonly HashSet<string> PlSqlUnitKinds = new HashSet<string>(
            new[] { "PROCEDURE", "FUNCTION", "PACKAGE", "TRIGGER", "TYPE", "LIBRARY" },
            StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Upper-cased leading words of the current statement, at most six; a non-name token is
        /// kept as an empty entry so later words keep their positions.
        /// </summary>
        private readonly List<string> _leadWords = new List<string>();

        private string _src;
        private int _pos;
        private int _line;
        private int _col;
        private bool _atStatementStart;
        /// <summary>
        /// Once set, semicolons no longer end the statement, and the only SQL*Plus command
        /// recognised is a lone slash.
        /// </summary>
        private bool _inPlSqlUnit;

        #region Public Methods

        /// <summary>
        /// Tokenizes Oracle SQL source, emitting a token stream whose concatenated Text
        /// values reassemble the input byte-for-byte.
        /// </summary>
        /// <param name="sql">The SQL text to tokenize.</param>
        /// <returns>The complete token stream, terminated by an EndOfFile token.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="sql"/> is <see langword="null"/>.</exception>
        public IList<OracleToken> Tokenize(string sql)
        {
            if (sql == null)
            {
                throw new ArgumentNullException(nameof(sql));
            }

            // All scanner state is reset here, so one instance can tokenize several inputs one
            // after another.
            _src = sql;
            _pos = 0;
            _line = 1;
            _col = 1;
            _atStatementStart = true;
            _inPlSqlUnit = false;
            _leadWords.Clear();

            List<OracleToken> tokens = new List<OracleToken>();
            // Index of the first token not yet fed to UpdateStatementState, so statement state
            // trails the token list by one loop pass.
            int consumed = 0;

            while (_pos < _src.Length)
            {
                // Statement state must catch up on every newly added token before the line-start
                // command test below reads it.
                for (; consumed < tokens.Count; consumed++)
                {
                    UpdateStatementState(tokens[consumed]);
                }

                int startPos = _pos;
                int startLine = _line;
                int startCol = _col;
                char c = _src[_pos];

                // Whitespace runs are taken before the command test, so that test always begins at
                // the first visible character of a line.
                if (IsAsciiWhitespace(c))
                {
                    StringBuilder wsBuilder = new StringBuilder();
                    while (_pos < _src.Length && IsAsciiWhitespace(_src[_pos]))
                    {
                        wsBuilder.Append(_src[_pos]);
                        Advance();
                    }

                    tokens.Add(new OracleToken(OracleTokenKind.Whitespace, wsBuilder.ToString(), startLine, startCol, startPos));
                    continue;
                }

                // The SQL*Plus test comes before every other rule, so a line such as REM text or a
                // lone slash becomes one token rather than words and operators.
                if (IsAtLineStart())
                {
                    int lineEnd = FindSqlPlusLineEnd();
                    // An end equal to the current position means the text is not a command.
                    if (lineEnd > _pos)
                    {
                        string commandText = _src.Substring(_pos, lineEnd - _pos);
                        while (_pos < lineEnd)
                        {
                            Advance();
                        }

                        tokens.Add(new OracleToken(OracleTokenKind.SqlPlusCommand, commandText, startLine, startCol, startPos));
                        continue;
                    }
                }

                // -- line comment
                if (c == '-' && _pos + 1 < _src.Length && _src[_pos + 1] == '-')
                {
                    tokens.Add(ConsumeLineComment(startLine, startCol, startPos));
                    continue;
                }

                // /* block comment */
                if (c == '/' && _pos + 1 < _src.Length && _src[_pos + 1] == '*')
                {
                    tokens.Add(ConsumeBlockComment(startLine, startCol, startPos));
                    continue;
                }

                // q'~ ~' alternative quoting
                if ((c == 'q' || c == 'Q') && _pos + 2 < _src.Length && _src[_pos + 1] == '\'')
                {
                    tokens.Add(ConsumeQQuote(startLine, startCol, startPos));
                    continue;
                }

                // nq'~ ~' and nchar literals
                if ((c == 'n' || c == 'N') && _pos + 1 < _src.Length)
                {
                    char c2 = _src[_pos + 1];
                    if (c2 == '\'')
                    {
                        // Step past the N so the string or q-quote reader starts at its own
                        // opener, then put the N back in front, e.g. N'abc' becomes one
                        // StringLiteral with text N'abc'.
                        Advance();
                        OracleToken nStr = ConsumeString(startLine, startCol, startPos);
                        tokens.Add(new OracleToken(OracleTokenKind.StringLiteral, c.ToString() + nStr.Text, startLine, startCol, startPos));
                        continue;
                    }

                    if ((c2 == 'q' || c2 == 'Q') && _pos + 3 < _src.Length && _src[_pos + 2] == '\'')
                    {
                        Advance();
                        OracleToken nqq = ConsumeQQuote(startLine, startCol, startPos);
                        tokens.Add(new OracleToken(OracleTokenKind.QQuoteString, c.ToString() + nqq.Text, startLine, startCol, startPos));
                        continue;
                    }
                }

                if (c == '\'')
                {
                    tokens.Add(ConsumeString(startLine, startCol, startPos));
                    continue;
                }

                if (c == '"')
                {
                    tokens.Add(ConsumeQuotedIdentifier(startLine, startCol, startPos));
                    continue;
                }

                // :name bind variable
                if (c == ':' && _pos + 1 < _src.Length && _src[_pos + 1] != '=')
                {
                    tokens.Add(ConsumeBindVariable(startLine, startCol, startPos));
                    continue;
                }

                // &name / &&name substitution variable
                if (c == '&')
                {
                    tokens.Add(ConsumeSubstitutionVariable(startLine, startCol, startPos));
                    continue;
                }

                // A leading dot counts as a number only when a digit follows, so .5 is a number
                // while the dot in a.b stays an operator.
                if (IsDigit(c) || (c == '.' && _pos + 1 < _src.Length && IsDigit(_src[_pos + 1])))
                {
                    tokens.Add(ConsumeNumber(startLine, startCol, startPos));
                    continue;
                }

                if (IsIdentifierStart(c))
                {
                    tokens.Add(ConsumeWord(startLine, startCol, startPos));
                    continue;
                }

                // legacy (+) outer-join marker
                if (c == '(' && _pos + 2 < _src.Length && _src[_pos + 1] == '+' && _src[_pos + 2] == ')')
                {
                    Advance();
                    Advance();
                    Advance();
                    tokens.Add(new OracleToken(OracleTokenKind.Operator, "(+)", startLine, startCol, startPos));
                    continue;
                }

                // <<label>>
                if (c == '<')
                {
                    // The label is tried before the operator table so <<name>> is one token; when
                    // it fails nothing is consumed, and << or < falls through to the operators.
                    OracleToken? label = TryConsumeLabel(startLine, startCol, startPos);
                    if (label != null)
                    {
                        tokens.Add(label.Value);
                        continue;
                    }
                }

                if (IsPunctuation(c))
                {
                    Advance();
                    tokens.Add(new OracleToken(OracleTokenKind.Punctuation, c.ToString(), startLine, startCol, startPos));
                    continue;
                }

                string op = TryConsumeOperator();
                if (op != null)
                {
                    tokens.Add(new OracleToken(OracleTokenKind.Operator, op, startLine, startCol, startPos));
                    continue;
                }

                // Any other character becomes a one-character Unknown token, so every pass
                // consumes input and the loop ends.
                Advance();
                tokens.Add(new OracleToken(OracleTokenKind.Unknown, c.ToString(), startLine, startCol, startPos));
            }

            // The end token has empty text, so joining all token texts still reproduces the input
            // exactly.
            tokens.Add(new OracleToken(OracleTokenKind.EndOfFile, string.Empty, _line, _col, _pos));
            return tokens;
        }

        #endregion

        #region Private Methods - Consume

        /// <summary>Consumes a -- comment through (but not including) the line terminator.</summary>
        private OracleToken ConsumeLineComment(int startLine, int startCol, int startPos)
        {
            // The comment stops before \r or \n, so the line terminator becomes the next
            // whitespace token.
            StringBuilder sb = new StringBuilder();
            while (_pos < _src.Length && _src[_pos] != '\r' && _src[_pos] != '\n')
            {
                sb.Append(_src[_pos]);
                Advance();
            }

            return new OracleToken(OracleTokenKind.LineComment, sb.ToString(), startLine, startCol, startPos);
        }

        /// <summary>Consumes a (possibly unterminated) block comment.</summary>
        private OracleToken ConsumeBlockComment(int startLine, int startCol, int startPos)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(_src[_pos]);
            Advance();
            sb.Append(_src[_pos]);
            Advance();

            while (_pos < _src.Length)
            {
                if (_src[_pos] == '*' && _pos + 1 < _src.Length && _src[_pos + 1] == '/')
                {
                    sb.Append("*/");
                    Advance();
                    Advance();
                    return new OracleToken(OracleTokenKind.BlockComment, sb.ToString(), startLine, startCol, startPos);
                }

                sb.Append(_src[_pos]);
                Advance();
            }

            // An unterminated comment runs to the end of input.
            return new OracleToken(OracleTokenKind.BlockComment, sb.ToString(), startLine, startCol, startPos);
        }

        /// <summary>Consumes a single-quoted literal body; a doubled quote is the escape.</summary>
        private OracleToken ConsumeString(int startLine, int startCol, int startPos)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append('\'');
            Advance();

            while (_pos < _src.Length)
            {
                char c = _src[_pos];
                if (c == '\'')
                {
                    // A doubled quote is an escape and stays in the text, e.g. 'it''s' is one
                    // literal.
                    if (_pos + 1 < _src.Length && _src[_pos + 1] == '\'')
                    {
                        sb.Append("''");
                        Advance();
                        Advance();
                        continue;
                    }

                    sb.Append('\'');
                    Advance();
                    return new OracleToken(OracleTokenKind.StringLiteral, sb.ToString(), startLine, startCol, startPos);
                }

                sb.Append(c);
                Advance();
            }

            // An unterminated literal takes everything up to the end of input.
            return new OracleToken(OracleTokenKind.StringLiteral, sb.ToString(), startLine, startCol, startPos);
        }

        /// <summary>Consumes a q'…' alternative-quoted string; the opening delimiter selects its pair.</summary>
        private OracleToken ConsumeQQuote(int startLine, int startCol, int startPos)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(_src[_pos]);   // q or Q
            Advance();
            sb.Append('\'');
            Advance();

            if (_pos >= _src.Length)
            {
                return new OracleToken(OracleTokenKind.QQuoteString, sb.ToString(), startLine, startCol, startPos);
            }

            char open = _src[_pos];
            // A bracket opener closes with its mirror; any other character closes with itself,
            // e.g. q'!a!'.
            char close = open == '[' ? ']' : open == '(' ? ')' : open == '{' ? '}' : open == '<' ? '>' : open;

            sb.Append(open);
            Advance();

            while (_pos < _src.Length)
            {
                // Only the closer followed by a quote ends the literal, so q'[a]b]' runs to the
                // final ]' and its text is q'[a]b]'.
                if (_src[_pos] == close && _pos + 1 < _src.Length && _src[_pos + 1] == '\'')
                {
                    sb.Append(close);
                    sb.Append('\'');
                    Advance();
                    Advance();
                    return new OracleToken(OracleTokenKind.QQuoteString, sb.ToString(), startLine, startCol, startPos);
                }

                sb.Append(_src[_pos]);
                Advance();
            }

            return new OracleToken(OracleTokenKind.QQuoteString, sb.ToString(), startLine, startCol, startPos);
        }

        /// <summary>Consumes a double-quoted identifier body; a doubled quote is the escape.</summary>
        private OracleToken ConsumeQuotedIdentifier(int startLine, int startCol, int startPos)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append('"');
            Advance();

            while (_pos < _src.Length)
            {
                char c = _src[_pos];
                if (c == '"')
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
                    return new OracleToken(OracleTokenKind.QuotedIdentifier, sb.ToString(), startLine, startCol, startPos);
                }

                sb.Append(c);
                Advance();
            }

            return new OracleToken(OracleTokenKind.QuotedIdentifier, sb.ToString(), startLine, startCol, startPos);
        }

        /// <summary>Consumes a :name bind variable as a single token.</summary>
        private OracleToken ConsumeBindVariable(int startLine, int startCol, int startPos)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(':');
            Advance();

            while (_pos < _src.Length && (IsIdentifierPart(_src[_pos]) || IsDigit(_src[_pos])))
            {
                sb.Append(_src[_pos]);
                Advance();
            }

            // When nothing name-like follows, e.g. a colon before a space, the colon becomes an
            // Operator token.
            if (sb.Length == 1)
            {
                // a lone colon
                return new OracleToken(OracleTokenKind.Operator, ":", startLine, startCol, startPos);
            }

            return new OracleToken(OracleTokenKind.Variable, sb.ToString(), startLine, startCol, startPos);
        }

        /// <summary>Consumes a &amp;name / &amp;&amp;name substitution variable as a single token.</summary>
        private OracleToken ConsumeSubstitutionVariable(int startLine, int startCol, int startPos)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append('&');
            Advance();

            // A second ampersand joins the same token. && with no name stays a Variable token;
            // only a single bare & becomes an Operator.
            if (_pos < _src.Length && _src[_pos] == '&')
            {
                sb.Append('&');
                Advance();
            }

            while (_pos < _src.Length && IsIdentifierPart(_src[_pos]))
            {
                sb.Append(_src[_pos]);
                Advance();
            }

            if (sb.Length == 1)
            {
                // a lone ampersand
                return new OracleToken(OracleTokenKind.Operator, "&", startLine, startCol, startPos);
            }

            return new OracleToken(OracleTokenKind.Variable, sb.ToString(), startLine, startCol, startPos);
        }

        /// <summary>Consumes a number, including an exponent.</summary>
        private OracleToken ConsumeNumber(int startLine, int startCol, int startPos)
        {
            StringBuilder sb = new StringBuilder();

            while (_pos < _src.Length && IsDigit(_src[_pos]))
            {
                sb.Append(_src[_pos]);
                Advance();
            }

            // The dot is not taken when another dot follows, so 1..10 lexes as 1, .. and 10.
            if (_pos < _src.Length && _src[_pos] == '.' &&
                !(_pos + 1 < _src.Length && _src[_pos + 1] == '.'))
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

            // binary_float / binary_double floating point suffix
            if (_pos < _src.Length && (_src[_pos] == 'f' || _src[_pos] == 'F' || _src[_pos] == 'd' || _src[_pos] == 'D'))
            {
                // The suffix is taken only when no identifier character follows it, so 1.5f is one
                // number while 2day splits into 2 and day.
                if (_pos + 1 >= _src.Length || !IsIdentifierPart(_src[_pos + 1]))
                {
                    sb.Append(_src[_pos]);
                    Advance();
                }
            }

            return new OracleToken(OracleTokenKind.Number, sb.ToString(), startLine, startCol, startPos);
        }

        /// <summary>Consumes an identifier or keyword.</summary>
        private OracleToken ConsumeWord(int startLine, int startCol, int startPos)
        {
            StringBuilder sb = new StringBuilder();
            while (_pos < _src.Length && IsIdentifierPart(_src[_pos]))
            {
                sb.Append(_src[_pos]);
                Advance();
            }

            string word = sb.ToString();
            OracleTokenKind kind = OracleKeywords.IsReserved(word)
                ? OracleTokenKind.Keyword
                : OracleTokenKind.Identifier;
            return new OracleToken(kind, word, startLine, startCol, startPos);
        }

        /// <summary>Consumes a multi- or single-character operator.</summary>
        private string TryConsumeOperator()
        {
            // Two-character operators are tried first so the longest match wins, e.g. <= is one
            // token rather than < and =.
            if (_pos + 1 < _src.Length)
            {
                string two = _src.Substring(_pos, 2);
                switch (two)
                {
                    case "<>":
                    case "!=":
                    case "^=":
                    case "~=":
                    case ">=":
                    case "<=":
                    case ":=":
                    case "||":
                    case "**":
                    case "=>":
                    // << and >> reach this point only when TryConsumeLabel did not match.
                    case "<<":
                    case ">>":
                    case "..":
                        Advance();
                        Advance();
                        return two;
                }
            }

            // A character outside this list returns null and consumes nothing.
            char c = _src[_pos];
            switch (c)
            {
                case '+':
                case '-':
                case '*':
                case '/':
                case '%':
                case '!':
                case '.':
                case '=':
                case '<':
                case '>':
                case '~':
                case '^':
                case '|':
                case '?':
                    Advance();
                    return c.ToString();

                default:
                    return null;
            }
        }

        /// <summary>Consumes a &lt;&lt;label&gt;&gt; as a single token, or returns null.</summary>
        private OracleToken? TryConsumeLabel(int startLine, int startCol, int startPos)
        {
            // The scan uses a local index and consumes nothing until the whole <<name>> has
            // matched; no spaces are allowed inside it.
            if (_pos + 1 >= _src.Length || _src[_pos + 1] != '<')
            {
                return null;
            }

            int p = _pos + 2;
            if (p >= _src.Length || !IsIdentifierStart(_src[p]))
            {
                return null;
            }

            while (p < _src.Length && IsIdentifierPart(_src[p]))
            {
                p++;
            }

            if (p + 1 >= _src.Length || _src[p] != '>' || _src[p + 1] != '>')
            {
                return null;
            }

            p += 2;
            string label = _src.Substring(_pos, p - _pos);
            while (_pos < p)
            {
                Advance();
            }

            return new OracleToken(OracleTokenKind.Label, label, startLine, startCol, startPos);
        }

        /// <summary>
        /// Locates the end of a SQL*Plus command before the parser sees it, so that a command such as
        /// <c>SET TRANSACTION;</c> cannot swallow the following lines, and a command's hyphen continuation is
        /// folded into its token. Returns the end offset when the current text is a command, or the current
        /// position when it is not.
        /// </summary>
        /// <remarks>
        /// Recognition is deliberately conservative, because a misread command corrupts the code format:
        /// SET is only a command when its second word is not TRANSACTION / ROLE / CONSTRAINT(S), and CONNECT
        /// and START are commands only when BY / WITH does not follow.
        /// </remarks>
        private int FindSqlPlusLineEnd()
        {
            char c = _src[_pos];

            // This test runs before the statement-state check because it must also fire inside a
            // PL/SQL unit, where a lone slash is the only command recognised.
            if (c == '/')
            {
                // the / run command (end of a PL/SQL unit); a / inside code is ordinary operator text
                int slashEnd = _pos + 1;
                while (slashEnd < _src.Length && (_src[slashEnd] == ' ' || _src[slashEnd] == '\t'))
                {
                    slashEnd++;
                }

                // The token is just the slash; any trailing blanks become the next whitespace
                // token.
                return slashEnd >= _src.Length || _src[slashEnd] == '\r' || _src[slashEnd] == '\n'
                    ? _pos + 1
                    : _pos;
            }

            // every other SQL*Plus command is also a plain SQL identifier, so it is only recognised at a
            // statement start that is not inside a PL/SQL unit
            if (!_atStatementStart || _inPlSqlUnit)
            {
                return _pos;
            }

            string word;
            if (c == '@')
            {
                // An @ line is a command whatever follows it, and it accepts continuation lines.
                word = "@";
            }
            else if (IsIdentifierStart(c))
            {
                int w = _pos;
                while (w < _src.Length && IsIdentifierPart(_src[w]))
                {
                    w++;
                }

                word = _src.Substring(_pos, w - _pos);
                // The word list compares case-insensitively, so set and Set match too.
                if (!SqlPlusCommandWords.Contains(word))
                {
                    return _pos;
                }

                // a command keyword is followed by whitespace or a semicolon; anything else (for
                // example "START(" or "SET." ) is a function call or qualified name
                if (w < _src.Length && !IsAsciiWhitespace(_src[w]) && _src[w] != ';')
                {
                    return _pos;
                }

                // The peek reads only the rest of this line. An empty word comes back at line end,
                // so SET on its own is still a command.
                string follower = PeekWordOnLine(w);
                if (string.Equals(word, "SET", StringComparison.OrdinalIgnoreCase) && SqlSetFollowers.Contains(follower))
                {
                    return _pos;
                }

                if (string.Equals(word, "CONNECT", StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(follower, "BY", StringComparison.OrdinalIgnoreCase))
                {
                    return _pos;
                }

                if (string.Equals(word, "START", StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(follower, "WITH", StringComparison.OrdinalIgnoreCase))
                {
                    return _pos;
                }
            }
            else
            {
                return _pos;
            }

            // REM and PROMPT lines take no continuation lines
            bool allowsContinuation = !NoContinuationCommands.Contains(word);

            // Each pass measures one physical line; the loop ends unless that line ends in a
            // hyphen continuation.
            int cursor = _pos;
            int end;
            do
            {
                // the current line, trailing whitespace trimmed
                int lineEnd = cursor;
                while (lineEnd < _src.Length && _src[lineEnd] != '\r' && _src[lineEnd] != '\n')
                {
                    lineEnd++;
                }

                end = lineEnd;
                // Trailing spaces and tabs are trimmed so they become whitespace, while a
                // semicolon on the line stays inside the command text.
                while (end > cursor && (_src[end - 1] == ' ' || _src[end - 1] == '\t'))
                {
                    end--;
                }

                // A continuation needs the hyphen to follow a space or tab and a line terminator
                // after it, so SET X 5- or a hyphen at end of input ends the command there.
                if (allowsContinuation && end - cursor >= 2 &&
                    _src[end - 1] == '-' && (_src[end - 2] == ' ' || _src[end - 2] == '\t') &&
                    lineEnd < _src.Length)
                {
                    // a trailing hyphen continuation: the command keeps its lines, so formatting never
                    // breaks the continued value apart
                    if (_src[lineEnd] == '\r' && lineEnd + 1 < _src.Length && _src[lineEnd + 1] == '\n')
                    {
                        // For \r\n, step onto the \n so the next line starts after both
                        // characters.
                        lineEnd++;
                    }

                    cursor = lineEnd + 1;
                    continue;
                }

                break;
            } while (cursor < _src.Length);

            // The end lies at or beyond the command word, so a recognised command is never empty;
            // e.g. SET PAGESIZE 0 - followed by 100 on the next line is one token spanning both
            // lines.
            return end;
        }

        /// <summary>Returns the first word on the current line without consuming it.</summary>
        private string PeekWordOnLine(int p)
        {
            // Only spaces and tabs are skipped, so the peek never crosses into the next line.
            while (p < _src.Length && (_src[p] == ' ' || _src[p] == '\t'))
            {
                p++;
            }

            int s = p;
            while (p < _src.Length && IsIdentifierPart(_src[p]))
            {
                p++;
            }

            return _src.Substring(s, p - s);
        }

        /// <summary>Whether the current position is the first token on its line.</summary>
        private bool IsAtLineStart()
        {
            int p = _pos - 1;
            while (p >= 0 && (_src[p] == ' ' || _src[p] == '\t'))
            {
                p--;
            }

            // The start of input, or either \r or \n, counts as a line start.
            return p < 0 || _src[p] == '\n' || _src[p] == '\r';
        }

        /// <summary>Tracks, code token by code token, whether the next token opens a statement and whether a PL/SQL unit has begun.</summary>
        private void UpdateStatementState(OracleToken t)
        {
            switch (t.Kind)
            {
                // Comments and whitespace leave the state unchanged, so a comment between
                // statements does not hide a following command.
                case OracleTokenKind.LineComment:
                case OracleTokenKind.BlockComment:
                case OracleTokenKind.Whitespace:
                    return;
                // A command closes whatever came before it, including a PL/SQL unit ended by a
                // slash.
                case OracleTokenKind.SqlPlusCommand:
                    _atStatementStart = true;
                    _inPlSqlUnit = false;
                    _leadWords.Clear();
                    return;
            }

            // Inside a PL/SQL unit a semicolon ends only an inner statement, so the unit stays
            // open until a command token.
            if (t.Kind == OracleTokenKind.Punctuation && t.Text == ";")
            {
                if (!_inPlSqlUnit)
                {
                    _atStatementStart = true;
                    _leadWords.Clear();
                }

                return;
            }

            _atStatementStart = false;

            // Words stop being collected once a unit is found or six are held; six covers CREATE
            // OR REPLACE EDITIONABLE PACKAGE, whose kind is at index 4.
            if (_inPlSqlUnit || _leadWords.Count >= 6)
            {
                return;
            }

            bool isName = t.Kind == OracleTokenKind.Keyword || t.Kind == OracleTokenKind.Identifier;
            // Keeping an empty entry for a non-name keeps positions aligned, so CREATE "X"
            // PROCEDURE does not count as CREATE PROCEDURE.
            _leadWords.Add(isName ? t.Text.ToUpperInvariant() : string.Empty);
            // Recomputed after each added word. Once true, the early return above keeps it true
            // until a command token resets it.
            _inPlSqlUnit = IsPlSqlUnitStart();
        }

        /// <summary>Whether the accumulated statement words form a PL/SQL unit opener (DECLARE, BEGIN, or CREATE […] PROCEDURE/…).</summary>
        private bool IsPlSqlUnitStart()
        {
            // At least one word exists here because the caller has just added one.
            string w0 = _leadWords[0];
            if (w0 == "DECLARE" || w0 == "BEGIN")
            {
                return true;
            }

            if (w0 != "CREATE")
            {
                return false;
            }

            int i = 1;
            // For example, CREATE OR REPLACE TRIGGER is false after each of the first three words
            // and first matches when TRIGGER arrives at index 3.
            if (i + 1 < _leadWords.Count && _leadWords[i] == "OR" && _leadWords[i + 1] == "REPLACE")
            {
                i += 2;
            }

            if (i < _leadWords.Count && (_leadWords[i] == "EDITIONABLE" || _leadWords[i] == "NONEDITIONABLE"))
            {
                i++;
            }

            return i < _leadWords.Count && PlSqlUnitKinds.Contains(_leadWords[i]);
        }

        #endregion

        #region Private Methods - Classification

        /// <summary>Advances the scanner by one character, tracking line and column.</summary>
        private void Advance()
        {
            // At end of input this does nothing, so extra calls leave position, line and column
            // unchanged.
            if (_pos >= _src.Length)
            {
                return;
            }

            char c = _src[_pos];
            _pos++;

            // Only \n starts a new line, so \r\n counts once; every UTF-16 char, a tab included,
            // advances the column by one.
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

        /// <summary>Whether the character is ASCII whitespace (space, tab, line terminator, form feed, vertical tab).</summary>
        private static bool IsAsciiWhitespace(char c)
        {
            return c == ' ' || c == '\t' || c == '\r' || c == '\n' || c == '\f' || c == '\v';
        }

        private static bool IsDigit(char c)
        {
            return c >= '0' && c <= '9';
        }

        /// <summary>Whether the character may begin an identifier (letter, underscore, or a non-ASCII character).</summary>
        private static bool IsIdentifierStart(char c)
        {
            // Every char from U+0080 up counts whatever its Unicode category, which keeps
            // non-ASCII names, and both halves of a surrogate pair, inside one word.
            return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || c == '_' || c >= 0x80;
        }

        /// <summary>Whether the character may continue an identifier, including the Oracle-specific $ and # extensions.</summary>
        private static bool IsIdentifierPart(char c)
        {
            // $ and # may continue a name but never begin one.
            return IsIdentifierStart(c) || IsDigit(c) || c == '$' || c == '#';
        }

        private static bool IsPunctuation(char c)
        {
            switch (c)
            {
                case ',':
                case ';':
                case '(':
                case ')':
                case '[':
                case ']':
                case '{':
                case '}':
                    return true;
            }

            return false;
        }

        #endregion
    }
}
