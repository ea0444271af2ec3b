/*
 * Turns a MySQL script into a flat list of tokens, each with its kind, exact text, 1-based line
 * and column, and start offset, and ending with one EndOfFile token. Tokenize makes a single
 * left-to-right scan over shared cursor fields. Each loop pass tries the recognizers in a fixed
 * order and calls one Consume method, and that method moves the cursor only through Advance, so
 * line and column stay in step with the position. A DELIMITER directive changes the current
 * statement delimiter. Later scanning emits that delimiter as a punctuation token, and words,
 * variables and the digit-leading lookahead stop in front of it. After the scan, keywords beside a
 * dot are recast as identifiers.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SQLBeauty.Core.Dialects.MySql
{
    /// <summary>
    /// One-way MySQL tokenizer.
    ///
    /// Classifies a MySQL or MariaDB script into a flat stream of
    /// <see cref="MySqlToken"/> objects so that downstream consumers
    /// can reformat the layout without re-parsing.
    ///
    /// Recognized constructs:
    ///   * single-quoted and double-quoted string literals (with \\ and \' escapes)
    ///   * backtick-quoted identifiers, including ``-style doubled-quote escape
    ///   * single-line comments: `#`, `-- ` (with mandatory trailing whitespace or
    ///     end-of-input matching MySQL's comment rule)
    ///   * block comments `/* ... */`, including MySQL version-conditional comments
    ///     like `/*!40000 ... */` (preserved as a single token)
    ///   * decimal, hexadecimal, and binary literals
    ///   * `@variable`, `@@system.variable`, and `@'quoted'` forms
    ///   * reserved keywords
    ///   * `DELIMITER` directives and the custom statement delimiters they set
    ///   * a small operator and punctuation set
    /// </summary>
    public sealed class MySqlTokenizer
    {
        /// <summary>
        /// Source text and cursor state are shared by every helper and reset at the start of each
        /// Tokenize call. Two overlapping calls on one instance would therefore share them.
        /// </summary>
        private string _src;
        private int _pos;
        /// <summary>
        /// Line and column are 1-based. Only '\n' starts a new line, so a '\r' counts as one
        /// column. Columns count UTF-16 chars.
        /// </summary>
        private int _line;
        private int _col;
        /// <summary>
        /// The value ";" means no custom delimiter is active. Every custom-delimiter check is
        /// skipped while it holds, so ';' stays ordinary punctuation.
        /// </summary>
        private string _currentDelimiter = ";";
        /// <summary>
        /// Gates recognition of a DELIMITER directive. It is set at input start, after any newline,
        /// after ';' and after a custom delimiter. Whitespace without a newline leaves it
        /// unchanged, so "$$  DELIMITER ;" on one line still reads the directive.
        /// </summary>
        private bool _atLineStart = true;

        public IList<MySqlToken> Tokenize(string sql)
        {
            if (sql is null)
            {
                throw new ArgumentNullException(nameof(sql));
            }

            // Resetting every field here lets one instance tokenize several scripts in turn
            // without state leaking between them.
            _src = sql;
            _pos = 0;
            _line = 1;
            _col = 1;
            _currentDelimiter = ";";
            _atLineStart = true;

            var tokens = new List<MySqlToken>();
            while (_pos < _src.Length)
            {
                int tokenStart = _pos;
                int tokenLine = _line;
                int tokenColumn = _col;
                char c = _src[_pos];

                // A run of whitespace becomes one token with its text kept verbatim, so the output
                // can rebuild the exact input.
                if (IsAsciiWhitespace(c))
                {
                    var sb = new StringBuilder();
                    while (_pos < _src.Length && IsAsciiWhitespace(_src[_pos]))
                    {
                        if (_src[_pos] == '\n')
                        {
                            _atLineStart = true;
                        }
                        sb.Append(_src[_pos]);
                        Advance();
                    }
                    tokens.Add(new MySqlToken(MySqlTokenKind.Whitespace, sb.ToString(), tokenLine, tokenColumn, tokenStart));
                    continue;
                }

                // The directive is tested before anything else except whitespace, so "DELIMITER"
                // at a line start becomes a directive token rather than a word.
                if (_atLineStart && IsDelimiterDirectiveStart())
                {
                    var directive = ConsumeDelimiterDirective(tokenLine, tokenColumn, tokenStart);
                    tokens.Add(directive);
                    _atLineStart = false;
                    continue;
                }

                // The custom delimiter is matched before comments, operators and words. Otherwise
                // "//" would split into two '/' operators and "$$" would be read as an identifier.
                if (_currentDelimiter.Length > 0 && _currentDelimiter != ";" && MatchesCustomDelimiter())
                {
                    string delimText = _currentDelimiter;
                    for (int i = 0; i < delimText.Length; i++)
                    {
                        Advance();
                    }
                    tokens.Add(new MySqlToken(MySqlTokenKind.Punctuation, delimText, tokenLine, tokenColumn, tokenStart));
                    // A following DELIMITER directive may then be recognized on the same line.
                    _atLineStart = true;
                    continue;
                }

                // Every other token kind clears the flag, so a DELIMITER word in mid-statement is
                // read as an ordinary word.
                _atLineStart = false;

                if (c == '#')
                {
                    tokens.Add(ConsumeLineComment(tokenLine, tokenColumn, tokenStart));
                    continue;
                }

                if (c == '-' && _pos + 1 < _src.Length && _src[_pos + 1] == '-')
                {
                    // SQL '--' is a line comment only when followed by whitespace
                    // (or end of input). Otherwise the dashes are tokenized as operators.
                    bool currIsComment =
                        _pos + 2 >= _src.Length
                        || IsAsciiWhitespace(_src[_pos + 2])
                        || _src[_pos + 2] == '\0';
                    if (currIsComment)
                    {
                        tokens.Add(ConsumeLineComment(tokenLine, tokenColumn, tokenStart));
                        continue;
                    }
                }

                if (c == '/' && _pos + 1 < _src.Length && _src[_pos + 1] == '*')
                {
                    tokens.Add(ConsumeBlockComment(tokenLine, tokenColumn, tokenStart));
                    continue;
                }

                // Prefixed literals such as x'1F', b'01' or N'abc' become one string token. The
                // prefix letter is advanced past and then glued to the text that ConsumeString
                // returns, which begins at the quote.
                if (c == 'X' || c == 'x' || c == 'B' || c == 'b' || c == 'N' || c == 'n')
                {
                    if (_pos + 1 < _src.Length && _src[_pos + 1] == '\'')
                    {
                        Advance();
                        var strTok = ConsumeString('\'', tokenLine, tokenColumn, tokenStart);
                        tokens.Add(new MySqlToken(MySqlTokenKind.StringLiteral, c + strTok.Text, tokenLine, tokenColumn, tokenStart));
                        continue;
                    }
                }

                // Double-quoted text is treated as a string literal, not as a quoted identifier.
                if (c == '\''  || c == '"')
                {
                    tokens.Add(ConsumeString(c, tokenLine, tokenColumn, tokenStart));
                    continue;
                }

                if (c == '`')
                {
                    tokens.Add(ConsumeBacktickIdentifier(tokenLine, tokenColumn, tokenStart));
                    continue;
                }

                if (c == '@')
                {
                    tokens.Add(ConsumeVariable(tokenLine, tokenColumn, tokenStart));
                    continue;
                }

                // A word that starts with a digit but is not a valid number, such as "1abc" or
                // "0x1G", is read as a word, so it is not split into a number and an identifier.
                if (IsDigit(c) && IsDigitLeadingIdentifier())
                {
                    tokens.Add(ConsumeWord(tokenLine, tokenColumn, tokenStart));
                    continue;
                }

                // A dot followed by a digit starts a number, so ".5" becomes one Number token
                // rather than an operator and a number.
                if (IsDigit(c) || (c == '.' && _pos + 1 < _src.Length && IsDigit(_src[_pos + 1])))
                {
                    tokens.Add(ConsumeNumber(tokenLine, tokenColumn, tokenStart));
                    continue;
                }

                if (IsIdentifierStart(c))
                {
                    tokens.Add(ConsumeWord(tokenLine, tokenColumn, tokenStart));
                    continue;
                }

                if (IsPunctuation(c))
                {
                    Advance();
                    tokens.Add(new MySqlToken(MySqlTokenKind.Punctuation, c.ToString(), tokenLine, tokenColumn, tokenStart));
                    // The flag is set after ';' so that a DELIMITER directive may follow on the
                    // same line.
                    if (c == ';')
                    {
                        _atLineStart = true;
                    }
                    continue;
                }

                // Anything left that is not an operator becomes a one-char Unknown token. Since it
                // always advances, the loop always makes progress.
                string op = TryConsumeOperator();
                if (op != null)
                {
                    tokens.Add(new MySqlToken(MySqlTokenKind.Operator, op, tokenLine, tokenColumn, tokenStart));
                    continue;
                }

                Advance();
                tokens.Add(new MySqlToken(MySqlTokenKind.Unknown, c.ToString(), tokenLine, tokenColumn, tokenStart));
            }

            // This runs over the full list before EndOfFile is added, because it needs neighbors
            // on both sides of each keyword.
            ReclassifyWordsNextToDot(tokens);

            // The EndOfFile token carries the final cursor, that is, the line and column just past
            // the last char, with empty text.
            tokens.Add(new MySqlToken(MySqlTokenKind.EndOfFile, string.Empty, _line, _col, _pos));
            return tokens;
        }

        /// <summary>
        /// Demote keyword tokens adjacent to a dot operator to identifiers.
        /// </summary>
        private static void ReclassifyWordsNextToDot(List<MySqlToken> tokens)
        {
            // For example, in "t . `order`" nothing changes, but in "db.order" the keyword "order"
            // becomes an Identifier. Whitespace and comments between the word and the dot are
            // skipped when neighbors are found.
            for (int i = 0; i < tokens.Count; i++)
            {
                var t = tokens[i];
                if (t.Kind != MySqlTokenKind.Keyword)
                {
                    continue;
                }

                int left = NeighborIndex(tokens, i, -1);
                int right = NeighborIndex(tokens, i, +1);

                if (IsDotAt(tokens, left) || IsDotAt(tokens, right))
                {
                    tokens[i] = new MySqlToken(MySqlTokenKind.Identifier, t.Text, t.Line, t.Column, t.Position);
                }
            }
        }

        /// <summary>
        /// Walks in the direction of step, which is -1 or +1, past whitespace and both comment
        /// kinds. It returns the index of the first other token, or -1 if the list edge is reached.
        /// </summary>
        private static int NeighborIndex(List<MySqlToken> tokens, int index, int step)
        {
            int j = index + step;
            while (j >= 0 && j < tokens.Count)
            {
                var kind = tokens[j].Kind;
                if (kind != MySqlTokenKind.Whitespace && kind != MySqlTokenKind.LineComment && kind != MySqlTokenKind.BlockComment)
                {
                    return j;
                }
                j += step;
            }
            return -1;
        }

        private static bool IsDotAt(List<MySqlToken> tokens, int index)
        {
            // Only an Operator token with text "." counts. A dot that TryConsumeOperator emitted
            // qualifies, but a dot swallowed into a number such as ".5" does not.
            return index >= 0 && tokens[index].Kind == MySqlTokenKind.Operator && tokens[index].Text == ".";
        }
        /// <summary>
        /// Compares ASCII letters case-insensitively by subtracting 32 from lowercase a-z.
        /// "delimiter" and "Delimiter" therefore both match.
        /// </summary>
        private bool IsDelimiterDirectiveStart()
        {
            const string keyword = "DELIMITER";
            if (_pos + keyword.Length > _src.Length)
            {
                return false;
            }

            for (int i = 0; i < keyword.Length; i++)
            {
                char c = _src[_pos + i];
                if (c >= 'a' && c <= 'z')
                {
                    c = (char)(c - 32);
                }
                if (c != keyword[i])
                {
                    return false;
                }
            }

            // The word must be followed by a space or tab. "DELIMITERS", "DELIMITER" at the end of
            // input and "DELIMITER" followed by a newline are all rejected.
            int end = _pos + keyword.Length;
            if (end >= _src.Length)
            {
                return false;
            }
            char after = _src[end];
            return after == ' ' || after == '\t';
        }

        private MySqlToken ConsumeDelimiterDirective(int startLine, int startCol, int startPos)
        {
            var sb = new StringBuilder();
            // The token's text is the whole rest of the line. The line break is left for the
            // whitespace branch, which raises the line-start flag.
            while (_pos < _src.Length && _src[_pos] != '\n' && _src[_pos] != '\r')
            {
                sb.Append(_src[_pos]);
                Advance();
            }

            string directiveText = sb.ToString();
            string trimmed = directiveText.Trim();
            int argStart = -1;
            // The argument is the first run of non-space, non-tab chars after the first gap. For
            // example, "DELIMITER $$ extra" sets "$$", and "DELIMITER ;" restores the default.
            for (int i = 0; i < trimmed.Length; i++)
            {
                if (trimmed[i] == ' ' || trimmed[i] == '\t')
                {
                    argStart = i;
                    break;
                }
            }
            if (argStart > 0)
            {
                string arg = trimmed.Substring(argStart + 1).TrimStart();
                int argEnd = arg.Length;
                for (int i = 0; i < arg.Length; i++)
                {
                    if (arg[i] == ' ' || arg[i] == '\t')
                    {
                        argEnd = i;
                        break;
                    }
                }
                // If no argument is found, the delimiter stays as it was and only the directive
                // token is emitted.
                if (argEnd > 0)
                {
                    _currentDelimiter = arg.Substring(0, argEnd);
                }
            }

            return new MySqlToken(MySqlTokenKind.DelimiterDirective, directiveText, startLine, startCol, startPos);
        }
        /// <summary>
        /// An offset lets the lookahead test the delimiter at a point ahead of the cursor without
        /// moving it.
        /// </summary>
        private bool MatchesCustomDelimiter(int offset = 0)
        {
            string delim = _currentDelimiter;
            int at = _pos + offset;
            if (at + delim.Length > _src.Length)
            {
                return false;
            }
            for (int i = 0; i < delim.Length; i++)
            {
                if (_src[at + i] != delim[i])
                {
                    return false;
                }
            }
            // A delimiter that starts with a letter, digit, '_', '$' or non-ASCII char must not
            // run into a further identifier char. With "$$", "END$$" splits before "$$", but "$$x"
            // is no match. A delimiter that starts with a symbol, such as "//", matches wherever
            // its chars appear.
            char firstChar = delim[0];
            if (IsIdentifierStart(firstChar) || IsDigit(firstChar))
            {
                int afterInput = at + delim.Length;
                if (afterInput >= _src.Length)
                {
                    return true;
                }
                return !IsIdentifierPart(_src[afterInput]);
            }
            return true;
        }
        private MySqlToken ConsumeLineComment(int startLine, int startCol, int startPos)
        {
            var sb = new StringBuilder();
            // The comment stops before '\r' or '\n' and leaves the break to the whitespace branch.
            // That branch sets the line-start flag for a following directive.
            while (_pos < _src.Length && _src[_pos] != '\r' && _src[_pos] != '\n')
            {
                sb.Append(_src[_pos]);
                Advance();
            }

            return new MySqlToken(MySqlTokenKind.LineComment, sb.ToString(), startLine, startCol, startPos);
        }

        private MySqlToken ConsumeBlockComment(int startLine, int startCol, int startPos)
        {
            var sb = new StringBuilder();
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
                    return new MySqlToken(MySqlTokenKind.BlockComment, sb.ToString(), startLine, startCol, startPos);
                }

                sb.Append(_src[_pos]);
                Advance();
            }

            // An unterminated comment runs to the end of input and is still returned as one token.
            return new MySqlToken(MySqlTokenKind.BlockComment, sb.ToString(), startLine, startCol, startPos);
        }

        private MySqlToken ConsumeString(char quote, int startLine, int startCol, int startPos)
        {
            var sb = new StringBuilder();
            sb.Append(quote);
            Advance();

            while (_pos < _src.Length)
            {
                char c = _src[_pos];

                // A backslash copies the next char without looking at it, so \' or \" does not
                // close the string. A backslash as the very last char falls through and is
                // appended as plain text.
                if (c == '\\' && _pos + 1 < _src.Length)
                {
                    sb.Append(c);
                    Advance();
                    sb.Append(_src[_pos]);
                    Advance();
                    continue;
                }

                if (c == quote)
                {
                    // A doubled quote such as '' is kept as two chars and the string continues.
                    if (_pos + 1 < _src.Length && _src[_pos + 1] == quote)
                    {
                        sb.Append(quote).Append(quote);
                        Advance();
                        Advance();
                        continue;
                    }

                    sb.Append(quote);
                    Advance();
                    return new MySqlToken(MySqlTokenKind.StringLiteral, sb.ToString(), startLine, startCol, startPos);
                }

                sb.Append(c);
                Advance();
            }

            // An unterminated string takes everything up to the end of input.
            return new MySqlToken(MySqlTokenKind.StringLiteral, sb.ToString(), startLine, startCol, startPos);
        }

        /// <summary>
        /// Only a doubled backtick is an escape here. A backslash is copied like any other char.
        /// </summary>
        private MySqlToken ConsumeBacktickIdentifier(int startLine, int startCol, int startPos)
        {
            var sb = new StringBuilder();
            sb.Append('`');
            Advance();

            while (_pos < _src.Length)
            {
                char c = _src[_pos];

                if (c == '`')
                {
                    if (_pos + 1 < _src.Length && _src[_pos + 1] == '`')
                    {
                        sb.Append("``");
                        Advance();
                        Advance();
                        continue;
                    }

                    sb.Append('`');
                    Advance();
                    return new MySqlToken(MySqlTokenKind.BacktickIdentifier, sb.ToString(), startLine, startCol, startPos);
                }

                sb.Append(c);
                Advance();
            }

            return new MySqlToken(MySqlTokenKind.BacktickIdentifier, sb.ToString(), startLine, startCol, startPos);
        }

        private MySqlToken ConsumeVariable(int startLine, int startCol, int startPos)
        {
            var sb = new StringBuilder();
            sb.Append(_src[_pos]);
            Advance();

            // A second '@' marks the system-variable form. For example, "@@session.sql_mode" keeps
            // its dots, because the name loop accepts '.'.
            if (_pos < _src.Length && _src[_pos] == '@')
            {
                sb.Append(_src[_pos]);
                Advance();
            }

            // A quoted name such as @'my var' is read up to the next matching quote, including
            // spaces. If no closing quote follows, it runs to the end of input.
            if (_pos < _src.Length && (_src[_pos] == '\'' || _src[_pos] == '"' || _src[_pos] == '`'))
            {
                char q = _src[_pos];
                sb.Append(q);
                Advance();
                while (_pos < _src.Length && _src[_pos] != q)
                {
                    sb.Append(_src[_pos]);
                    Advance();
                }
                if (_pos < _src.Length)
                {
                    sb.Append(_src[_pos]);
                    Advance();
                }
            }
            else
            {
                while (_pos < _src.Length && (IsIdentifierPart(_src[_pos]) || _src[_pos] == '.'))
                {
                    // The name stops in front of an active custom delimiter, so "@x$$" yields "@x"
                    // followed by a "$$" delimiter token.
                    if (_currentDelimiter.Length > 0 && _currentDelimiter != ";" && MatchesCustomDelimiter())
                    {
                        break;
                    }
                    sb.Append(_src[_pos]);
                    Advance();
                }
            }

            return new MySqlToken(MySqlTokenKind.Variable, sb.ToString(), startLine, startCol, startPos);
        }

        private MySqlToken ConsumeNumber(int startLine, int startCol, int startPos)
        {
            var sb = new StringBuilder();

            // A "0x" or "0b" prefix selects hex or binary digits. This path is reached only after
            // IsDigitLeadingIdentifier has confirmed that digits follow the prefix.
            if (_src[_pos] == '0' && _pos + 1 < _src.Length)
            {
                char p = _src[_pos + 1];
                if (p == 'x' || p == 'X')
                {
                    sb.Append(_src[_pos]);
                    Advance();
                    sb.Append(_src[_pos]);
                    Advance();
                    while (_pos < _src.Length && IsHexDigit(_src[_pos]))
                    {
                        sb.Append(_src[_pos]);
                        Advance();
                    }
                    return new MySqlToken(MySqlTokenKind.Number, sb.ToString(), startLine, startCol, startPos);
                }
                if (p == 'b' || p == 'B')
                {
                    sb.Append(_src[_pos]);
                    Advance();
                    sb.Append(_src[_pos]);
                    Advance();
                    while (_pos < _src.Length && (_src[_pos] == '0' || _src[_pos] == '1'))
                    {
                        sb.Append(_src[_pos]);
                        Advance();
                    }
                    return new MySqlToken(MySqlTokenKind.Number, sb.ToString(), startLine, startCol, startPos);
                }
            }

            while (_pos < _src.Length && IsDigit(_src[_pos]))
            {
                sb.Append(_src[_pos]);
                Advance();
            }

            // A decimal number is an integer part, an optional fraction and an optional exponent
            // with a sign. For example, "12.5e-3" is read in full as one token.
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

            return new MySqlToken(MySqlTokenKind.Number, sb.ToString(), startLine, startCol, startPos);
        }

        private MySqlToken ConsumeWord(int startLine, int startCol, int startPos)
        {
            var sb = new StringBuilder();
            while (_pos < _src.Length && IsIdentifierPart(_src[_pos]))
            {
                // The first char is always taken, so a word is never empty and the loop always
                // advances. Later chars stop in front of an active custom delimiter, for example
                // "END$$" gives "END".
                if (sb.Length > 0 && _currentDelimiter.Length > 0 && _currentDelimiter != ";" && MatchesCustomDelimiter())
                {
                    break;
                }
                sb.Append(_src[_pos]);
                Advance();
            }

            string text = sb.ToString();
            // Membership in the reserved list decides between Keyword and Identifier. Dot-adjacent
            // keywords are changed again after the scan.
            MySqlTokenKind kind = MySqlKeywords.IsReserved(text)
                ? MySqlTokenKind.Keyword
                : MySqlTokenKind.Identifier;

            return new MySqlToken(kind, text, startLine, startCol, startPos);
        }

        /// <summary>
        /// After a leading digit, checks whether the rest of the consumed word
        /// makes this a valid numeric literal (hex, binary, or scientific notation).
        /// Returns true only when no valid numeric suffix exists.
        /// </summary>
        private bool IsDigitLeadingIdentifier()
        {
            // Peeks ahead over the same span that ConsumeWord would take, stopping at a custom
            // delimiter at the same point, without moving the cursor.
            int peekEnd = _pos;
            while (peekEnd < _src.Length && IsIdentifierPart(_src[peekEnd]))
            {
                if (peekEnd > _pos && _currentDelimiter.Length > 0 && _currentDelimiter != ";" && MatchesCustomDelimiter(peekEnd - _pos))
                {
                    break;
                }
                peekEnd++;
            }

            string word = _src.Substring(_pos, peekEnd - _pos);

            bool allDigits = true;
            foreach (char c in word)
            {
                if (!IsDigit(c))
                {
                    allDigits = false;
                    break;
                }
            }
            // The number checks below return false, meaning "read as a number". For example, "123"
            // is a number, "0x1F" and "0b101" are numbers, but "0x" alone (too short) and "0b12"
            // (bad digit) are words.
            if (allDigits)
            {
                return false;
            }

            if (word.Length > 2 && word[0] == '0' && (word[1] == 'x' || word[1] == 'X')
                && IsAll(word, 2, IsHexDigit))
            {
                return false;
            }

            if (word.Length > 2 && word[0] == '0' && (word[1] == 'b' || word[1] == 'B')
                && IsAll(word, 2, ch => ch == '0' || ch == '1'))
            {
                return false;
            }

            // For the exponent form, "1e5" is a number. "12e" is also a number when the source
            // continues with a sign and a digit, as in "12e-3", because the peeked word stopped at
            // the sign. "1e5x" is a word.
            int ePos = word.IndexOfAny(new[] { 'e', 'E' });
            if (ePos > 0 && IsAll(word.Substring(0, ePos), 0, IsDigit))
            {
                if (ePos + 1 < word.Length && IsAll(word, ePos + 1, IsDigit))
                {
                    return false;
                }
                if (ePos + 1 == word.Length
                    && peekEnd + 1 < _src.Length
                    && (_src[peekEnd] == '+' || _src[peekEnd] == '-')
                    && IsDigit(_src[peekEnd + 1]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// An empty tail counts as failure. This is why "0x" with no digits is not taken as hex.
        /// </summary>
        private static bool IsAll(string s, int start, Func<char, bool> pred)
        {
            if (start >= s.Length)
            {
                return false;
            }
            for (int i = start; i < s.Length; i++)
            {
                if (!pred(s[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Longest match wins: three chars, then two, then one. So "&lt;=&gt;" is not split into
        /// "&lt;=" and "&gt;", and "-&gt;&gt;" is not read as "-&gt;" followed by "&gt;".
        /// </summary>
        private string TryConsumeOperator()
        {
            if (_pos + 2 < _src.Length)
            {
                string three = _src.Substring(_pos, 3);
                if (three == "<=>" || three == "->>")
                {
                    Advance();
                    Advance();
                    Advance();
                    return three;
                }
            }

            if (_pos + 1 < _src.Length)
            {
                string two = _src.Substring(_pos, 2);
                switch (two)
                {
                    case "<=":
                    case ">=":
                    case "<>":
                    case "!=":
                    case "<<":
                    case ">>":
                    case "&&":
                    case "||":
                    case ":=":
                    case "->":
                        Advance();
                        Advance();
                        return two;
                }
            }

            char c = _src[_pos];
            switch (c)
            {
                case '=':
                case '<':
                case '>':
                case '+':
                case '-':
                case '*':
                case '/':
                case '%':
                case '!':
                case '~':
                case '&':
                case '|':
                case '^':
                // A lone dot becomes an Operator token, which ReclassifyWordsNextToDot later looks
                // for.
                case '.':
                    Advance();
                    return c.ToString();
                default:
                    return null;
            }
        }

        /// <summary>
        /// At end of input this does nothing, so a caller that advances once too often does not
        /// move past the source.
        /// </summary>
        private void Advance()
        {
            if (_pos >= _src.Length)
            {
                return;
            }
            char c = _src[_pos];
            _pos++;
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

        private static bool IsAsciiWhitespace(char c)
        {
            return c == ' ' || c == '\t' || c == '\r' || c == '\n' || c == '\f' || c == '\v';
        }

        private static bool IsDigit(char c) => c >= '0' && c <= '9';

        private static bool IsHexDigit(char c)
        {
            return (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');
        }

        private static bool IsIdentifierStart(char c)
        {
            // MySQL allows any non-ASCII, non-NUL byte in an unquoted identifier.
            // Matching that here so documents with accented characters, symbols, etc.
            // are classified as a single Identifier token, avoiding mis-matches with keywords
            return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || c == '_' || c == '$' || (c >= 128);
        }

        /// <summary>
        /// Digits may follow the first char, and '$' and non-ASCII chars count too, so "a1$é" is
        /// one word.
        /// </summary>
        private static bool IsIdentifierPart(char c) => IsIdentifierStart(c) || IsDigit(c);

        /// <summary>
        /// Brackets and braces are single-char punctuation. The ';' is also handled here whenever
        /// the default delimiter is active.
        /// </summary>
        private static bool IsPunctuation(char c)
        {
            return c == ',' || c == ';' || c == '(' || c == ')' || c == '[' || c == ']' || c == '{' || c == '}';
        }
    }
}
