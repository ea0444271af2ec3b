/*
 * Formats MySQL text either as an indented block layout or as a single line. Run rejects null
 * arguments, returns blank input as it is, tokenizes with MySqlTokenizer and passes the token list
 * to one of two nested emitters. If anything throws, Run returns the input unchanged with one
 * error entry. Both emitters first collect the words written before a dot. They then walk the
 * tokens, skipping whitespace and stopping at EndOfFile, and use ShouldApplyKeywordCase to decide
 * the letter case of each Keyword token. BlockEmitter keeps mutable layout state in fields, and
 * its StringBuilder is never cleared, so Run builds a fresh emitter for every call.
 */
namespace SQLBeauty.Core.Dialects
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Text;
    using SQLBeauty.Core.Dialects.Formatting;
    using SQLBeauty.Core.Dialects.MySql;

    /// <summary>
    /// MySQL formatter. <see cref="MySqlTokenizer"/> turns the text into a token
    /// stream. <see cref="MySqlFormatter.BlockEmitter"/> lays it out with fixed
    /// indentation driven by clause and parenthesis depth, and
    /// <see cref="MySqlFormatter.OneLineEmitter"/> flattens it onto one line.
    /// Identifier case and block comments are kept as written.
    /// </summary>
    public sealed class MySqlFormatter : IDialectFormatter
    {
        /// <summary>
        /// Top-level clause keywords that start a new line at depth zero.
        /// </summary>
        private static readonly HashSet<string> TopLevel = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "FROM", "WHERE", "HAVING", "LIMIT", "OFFSET",
            "INSERT", "UPDATE", "DELETE", "VALUES", "SET", "RETURNING",
        };

        /// <summary>
        /// A lead from this set starts its own clause line only when the next token is BY.
        /// Otherwise it falls through the other checks in EmitKeyword and usually ends up inline.
        /// </summary>
        private static readonly HashSet<string> CompoundLeads = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "GROUP", "ORDER", "PARTITION",
        };

        /// <summary>
        /// At depth zero, the first of these starts an indented line and the following ones chain
        /// onto it. For example, LEFT OUTER JOIN comes out as a single line.
        /// </summary>
        private static readonly HashSet<string> JoinKeywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "JOIN", "INNER", "LEFT", "RIGHT", "FULL", "OUTER", "CROSS", "STRAIGHT_JOIN", "NATURAL",
        };

        /// <summary>
        /// At depth zero, these separate queries with a blank line and restart at column zero.
        /// </summary>
        private static readonly HashSet<string> UnionKeywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "UNION", "INTERSECT", "EXCEPT",
        };

        /// <summary>
        /// At depth zero, these are placed on a line break according to
        /// FormatOptions.AndOrPosition. Inside parentheses they stay inline.
        /// </summary>
        private static readonly HashSet<string> LogicalConnectives = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "AND", "OR", "XOR",
        };

        /// <summary>
        /// These start a statement line. CREATE and ALTER are remembered so that a following TABLE
        /// can switch on column-list or ALTER TABLE handling.
        /// </summary>
        private static readonly HashSet<string> DdlVerbs = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "CREATE", "ALTER", "DROP", "TRUNCATE", "RENAME",
        };

        /// <summary>
        /// Keywords that MySQL writes with a tight parenthesis, size and domain
        /// annotations: <c>VARCHAR(100)</c>, <c>DECIMAL(10,2)</c>, <c>ENUM('a')</c>.
        /// </summary>
        private static readonly HashSet<string> TightParenKeywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "VARCHAR", "CHAR", "BINARY", "VARBINARY",
            "DECIMAL", "NUMERIC", "FLOAT", "DOUBLE", "REAL", "BIT",
            "INT", "INTEGER", "BIGINT", "SMALLINT", "TINYINT", "MEDIUMINT",
            "ENUM", "TIME", "DATETIME", "TIMESTAMP", "YEAR",
        };

        /// <summary>
        /// Non-reserved MySQL keywords the formatter treats as structural; they
        /// are always cased as keywords.
        /// </summary>
        private static readonly HashSet<string> StructuralNonReserved = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "ANY", "SOME", "UNKNOWN", "SIGNED", "UNBOUNDED", "PRECEDING", "FOLLOWING",
            "CURRENT", "BEGIN", "END", "COMMIT", "ROLLBACK", "SAVEPOINT", "START",
            "DO", "OPEN", "CLOSE", "DEALLOCATE", "HANDLER", "UNTIL", "MODIFY",
        };

        /// <summary>
        /// Keywords that are followed by a name. A non-reserved keyword right
        /// after one of these is used as a name and keeps its spelling.
        /// </summary>
        private static readonly HashSet<string> IdentifierLeadKeywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "FROM", "JOIN", "STRAIGHT_JOIN", "INTO", "UPDATE", "INSERT",
            "TABLE", "TABLES", "REFERENCES", "EXISTS", "DESCRIBE", "DESC",
            "EXPLAIN", "TRUNCATE", "USE", "DATABASE", "SCHEMA", "VIEW", "TO",
            "ON", "USING", "SELECT", "DISTINCT", "DISTINCTROW", "AS",
            "WHERE", "HAVING", "BY", "SET", "AND", "OR", "XOR",
            "NOT", "IS", "IN", "LIKE", "BETWEEN", "CASE", "WHEN", "THEN", "ELSE",
            "COLUMN", "AFTER", "CHANGE", "MODIFY",
        };

        /// <summary>
        /// Keywords after ADD in ALTER TABLE that mean the following list belongs
        /// to an index constraint rather than a new column definition.
        /// </summary>
        private static readonly HashSet<string> AddListBlockers =
            AddBlockers.Combine("FULLTEXT", "SPATIAL");

        public string DialectName => "MySQL";

        /// <summary>
        /// Block layout through Run. A successful result ends in exactly one newline.
        /// </summary>
        public FormatResult Format(string input, FormatOptions options)
        {
            return Run(input, options, oneLine: false);
        }

        /// <summary>
        /// Single-line layout through Run. A successful result is trimmed and has no trailing
        /// newline.
        /// </summary>
        public FormatResult OneLine(string input, FormatOptions options)
        {
            return Run(input, options, oneLine: true);
        }

        /// <summary>
        /// Shared entry point for both modes. Null arguments throw ArgumentNullException to the
        /// caller instead of being reported in the result.
        /// </summary>
        private static FormatResult Run(string input, FormatOptions options, bool oneLine)
        {
            if (input == null)
            {
                throw new ArgumentNullException(nameof(input));
            }

            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            // The timing covers tokenizing and emitting, and Duration is set on every result this
            // method returns.
            var stopwatch = Stopwatch.StartNew();
            // The defaults hold the unformatted input and a failure flag. Each later path
            // overwrites them explicitly.
            var result = new FormatResult
            {
                FormattedSql = input,
                Success = false,
            };

            // Whitespace-only input comes back verbatim without tokenizing. For example, "  "
            // stays "  " instead of becoming the single newline an empty BlockEmitter run would
            // produce.
            if (string.IsNullOrWhiteSpace(input))
            {
                result.FormattedSql = input;
                result.Success = true;
                stopwatch.Stop();
                result.Duration = stopwatch.Elapsed;
                return result;
            }

            try
            {
                // A new tokenizer is created for each call, so no tokenizer state is shared
                // between calls.
                var tokenizer = new MySqlTokenizer();
                var tokens = tokenizer.Tokenize(input);

                // The oneLine flag picks the emitter. Both consume the same token list and share
                // the keyword-case helpers below.
                var text = oneLine
                    ? new OneLineEmitter(options).Emit(tokens)
                    : new BlockEmitter(options).Emit(tokens);

                result.FormattedSql = text;
                result.Success = true;
            }
            catch (Exception ex)
            {
                result.FormattedSql = input;
                result.Success = false;
                result.Errors.Add(new ParseErrorInfo
                {
                    Message = $"予期せぬエラー: {ex.Message}",
                    Line = 1,
                    Column = 1,
                    Number = -1,
                });
            }

            // The stopwatch stops only here and in the blank-input branch, so Duration includes
            // exception handling.
            stopwatch.Stop();
            result.Duration = stopwatch.Elapsed;
            return result;
        }

        /// <summary>
        /// Lower and Preserve are matched explicitly. Any other KeywordCase value, Upper included,
        /// falls to upper case. The invariant conversions make the result independent of the
        /// current culture.
        /// </summary>
        private static string ApplyKeywordCase(string text, FormatOptions options)
        {
            switch (options.KeywordCase)
            {
                case KeywordCaseOption.Lower:
                    return text.ToLowerInvariant();
                case KeywordCaseOption.Preserve:
                    return text;
                default:
                    return text.ToUpperInvariant();
            }
        }

        /// <summary>
        /// Words that qualify another identifier as <c>qualifier.Name</c>. These
        /// keep their letter case whatever <see cref="FormatOptions.KeywordCase"/>
        /// says.
        /// </summary>
        private static HashSet<string> CollectQualifiers(IList<MySqlToken> tokens)
        {
            // The set is case-insensitive and covers the whole input. Once a word is seen before a
            // dot, every Keyword token with that spelling keeps its written case, unless
            // ShouldApplyKeywordCase finds it reserved or structural first.
            var qualifiers = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (var i = 0; i < tokens.Count; i++)
            {
                var token = tokens[i];
                // Only bare words qualify. Backtick identifiers are never keyword-cased, so they
                // need no entry.
                if (token.Kind != MySqlTokenKind.Identifier && token.Kind != MySqlTokenKind.Keyword)
                {
                    continue;
                }

                var next = NeighborIndex(tokens, i, 1);
                if (next < 0 || tokens[next].Kind != MySqlTokenKind.Operator || tokens[next].Text != ".")
                {
                    continue;
                }

                qualifiers.Add(token.Text);
            }

            return qualifiers;
        }

        /// <summary>
        /// True when a keyword gets keyword case. Reserved and structural words
        /// always do; a qualifier, or a word used as a name (after a comma, an
        /// opening paren, an operator or a keyword that introduces a name) keeps
        /// its spelling.
        /// </summary>
        private static bool ShouldApplyKeywordCase(
            IList<MySqlToken> tokens, int idx, HashSet<string> qualifiers)
        {
            // The checks run in order and the first match wins. Reserved and structural words are
            // cased before the qualifier set is consulted, so writing one before a dot does not
            // protect its spelling.
            var token = tokens[idx];
            if (MySqlKeywords.IsOfficialReserved(token.Text))
            {
                return true;
            }

            if (StructuralNonReserved.Contains(token.Text))
            {
                return true;
            }

            if (qualifiers.Contains(token.Text))
            {
                return false;
            }

            // A keyword with no meaningful token before it, such as the first word of the input,
            // gets keyword case.
            var prevIndex = NeighborIndex(tokens, idx, -1);
            if (prevIndex < 0)
            {
                return true;
            }

            var prev = tokens[prevIndex];
            // After a comma or an opening paren, the word is read as a name and keeps its
            // spelling. Any other punctuation, such as ";", leads to keyword case. After a
            // keyword, the word keeps its spelling only when that keyword introduces a name. For
            // example, in `SELECT status`, SELECT is in IdentifierLeadKeywords, so `status` is
            // left as written.
            switch (prev.Kind)
            {
                case MySqlTokenKind.Punctuation:
                    return prev.Text != "," && prev.Text != "(";
                case MySqlTokenKind.Keyword:
                    return !IdentifierLeadKeywords.Contains(prev.Text);
            }

            // After any operator, such as `=` or `.`, the word is treated as an operand and keeps
            // its spelling.
            if (prev.Kind == MySqlTokenKind.Operator)
            {
                return false;
            }

            // Identifiers, literals and other kinds before it lead to keyword case. For example,
            // `t1 left` becomes `t1 LEFT` under upper case.
            return true;
        }

        /// <summary>
        /// Walks forward for step 1 or backward for step -1, skipping whitespace and comments. It
        /// returns -1 when it runs off either end. An EndOfFile token counts as meaningful, so its
        /// index can be returned.
        /// </summary>
        private static int NeighborIndex(IList<MySqlToken> tokens, int index, int step)
        {
            for (var i = index + step; i >= 0 && i < tokens.Count; i += step)
            {
                var kind = tokens[i].Kind;
                if (kind != MySqlTokenKind.Whitespace
                    && kind != MySqlTokenKind.LineComment
                    && kind != MySqlTokenKind.BlockComment)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>True when a word token directly touches the next token in the source.</summary>
        private static bool IsAdjacentToWord(MySqlToken prev, MySqlToken curr)
        {
            // Compares source positions. For `CAST(` with CAST at position 10, 10 + 4 = 14 matches
            // the paren's position, so the result is true. For `count (` the paren sits at 15, so
            // the result is false. A null Text on the previous token yields false.
            return (prev.Kind == MySqlTokenKind.Identifier
                    || prev.Kind == MySqlTokenKind.Keyword
                    || prev.Kind == MySqlTokenKind.BacktickIdentifier)
                && prev.Text != null
                && prev.Position + prev.Text.Length == curr.Position;
        }

        /// <summary>
        /// Block layout: one clause per line, one indent unit per depth level.
        /// Column and key lists are detached, one entry per line, with trailing
        /// commas.
        /// </summary>
        private sealed class BlockEmitter
        {
            private readonly FormatOptions _options;
            private readonly StringBuilder _sb = new StringBuilder();
            /// <summary>
            /// Records the kind of each open paren so that the matching close paren knows whether
            /// to undo column-list indentation. A close paren with an empty stack is treated as
            /// Generic.
            /// </summary>
            private readonly Stack<ParenKind> _parenStack = new Stack<ParenKind>();
            private readonly string _indentUnit;

            /// <summary>
            /// The indent level in units of _indentUnit. WriteIndent adds its extraDepth argument
            /// on top of it without changing it.
            /// </summary>
            private int _indent;
            /// <summary>
            /// Tracked apart from the stack and never below zero. Most depth-zero rules (clauses,
            /// joins, connectives) check this value, not the stack.
            /// </summary>
            private int _parenDepth;
            /// <summary>
            /// True after a newline or after zero-width indentation. While it is set, EmitSpace and
            /// EmitSpaceIfNeeded write nothing.
            /// </summary>
            private bool _atLineStart;
            /// <summary>
            /// Set by SELECT, SET and VALUES so that their depth-zero commas break lines. Other
            /// clause keywords and statement terminators clear it.
            /// </summary>
            private bool _breakOnComma;
            /// <summary>
            /// The last token emitted, including comments but not whitespace. It is used for join
            /// chaining, DELETE FROM and paren tightness.
            /// </summary>
            private MySqlToken _prev;
            private bool _hasPrev;
            /// <summary>
            /// Set by CREATE TABLE. It marks the next paren opened with an empty stack as the
            /// definition list. Clause keywords and terminators clear it.
            /// </summary>
            private bool _pendingColumnListParen;
            /// <summary>
            /// Holds CREATE or ALTER only until the next TABLE keyword, which consumes it.
            /// </summary>
            private string _lastDdlVerb;
            /// <summary>
            /// True from ALTER TABLE to the statement terminator. It enables ADD tracking and keeps
            /// DROP, RENAME and ALTER inline.
            /// </summary>
            private bool _inAlterTable;

            /// <summary>
            /// ADD can start a column definition or a table constraint. After ADD
            /// or ADD COLUMN, a depth-zero parenthesis in ALTER TABLE opens a
            /// detached list, but full-text/spatial index keywords mean the
            /// sequence is one table constraint.
            /// </summary>
            private AddState _addState;

            /// <summary>
            /// The number of open BEGIN blocks. Clause keywords and terminators return _indent to
            /// this baseline, so statements inside a block stay indented.
            /// </summary>
            private int _blockDepth;
            /// <summary>
            /// Counts open CASE expressions so that an END can be told apart as closing a CASE or
            /// closing a BEGIN block. Terminators do not reset it.
            /// </summary>
            private int _caseDepth;
            /// <summary>
            /// Set by END CASE so that the CASE word following END is not counted as a new
            /// expression.
            /// </summary>
            private bool _skipNextCase;
            /// <summary>
            /// Set by a depth-zero BETWEEN so that its AND is written inline instead of as a
            /// logical connective.
            /// </summary>
            private bool _betweenPending;
            private HashSet<string> _qualifiers;

            /// <summary>
            /// An IndentSize of zero or less falls back to four spaces. _atLineStart starts true so
            /// the first token gets no leading space.
            /// </summary>
            public BlockEmitter(FormatOptions options)
            {
                this._options = options;
                var size = options.IndentSize > 0 ? options.IndentSize : 4;
                this._indentUnit = new string(' ', size);
                this._atLineStart = true;
            }

            public string Emit(IList<MySqlToken> tokens)
            {
                // A word directly before a dot is a qualifier, a schema or an
                // alias, whatever follows it. Its letter case is left alone.
                this._qualifiers = CollectQualifiers(tokens);

                // Whitespace tokens are dropped and all spacing is rebuilt from the emitter's own
                // rules. The loop stops at EndOfFile, ignoring any tokens after it.
                for (var i = 0; i < tokens.Count; i++)
                {
                    var token = tokens[i];
                    if (token.Kind == MySqlTokenKind.Whitespace)
                    {
                        continue;
                    }

                    if (token.Kind == MySqlTokenKind.EndOfFile)
                    {
                        break;
                    }

                    this.EmitToken(token, tokens, i);
                }

                // Trailing spaces and newlines are trimmed, then exactly one Environment.NewLine
                // is appended.
                return this._sb.ToString().TrimEnd() + Environment.NewLine;
            }

            private void EmitToken(MySqlToken t, IList<MySqlToken> all, int idx)
            {
                var text = t.Text;
                // The case decision is made from the source spelling. `text` is what gets written,
                // and EmitKeyword uppercases it again for routing, so routing works under any case
                // option.
                if (t.Kind == MySqlTokenKind.Keyword
                    && ShouldApplyKeywordCase(all, idx, this._qualifiers))
                {
                    text = ApplyKeywordCase(t.Text, this._options);
                }

                // CASE is counted before dispatch, for Keyword and Identifier tokens alike, so the
                // depth is already known when its END arrives.
                if (IsWord(t) && string.Equals(t.Text, "CASE", StringComparison.OrdinalIgnoreCase))
                {
                    if (this._skipNextCase)
                    {
                        this._skipNextCase = false;
                    }
                    else
                    {
                        this._caseDepth++;
                    }
                }

                // Identifiers, literals and any other kinds go to EmitWord and are written inline.
                switch (t.Kind)
                {
                    case MySqlTokenKind.Punctuation:
                        this.EmitPunctuation(t, text);
                        break;
                    case MySqlTokenKind.Operator:
                        this.EmitOperator(t, text);
                        break;
                    case MySqlTokenKind.Keyword:
                        this.EmitKeyword(t, text, all, idx);
                        break;
                    case MySqlTokenKind.LineComment:
                    case MySqlTokenKind.BlockComment:
                        this.EmitComment(t, text);
                        break;
                    case MySqlTokenKind.DelimiterDirective:
                        this.EmitDelimiterDirective(t, text);
                        break;
                    default:
                        this.EmitWord(t, text);
                        break;
                }

                // Runs after every non-whitespace token, so the next token's spacing and paren
                // decisions see this one.
                this._prev = t;
                this._hasPrev = true;
            }

            private void EmitPunctuation(MySqlToken t, string text)
            {
                switch (text)
                {
                    case "(":
                        this.EmitOpenParen(t);
                        break;
                    case ")":
                        this.EmitCloseParen();
                        break;
                    // The comma is attached to the previous text with no space. Any space after it
                    // comes from the next token's spacing check.
                    case ",":
                        this._sb.Append(',');
                        this._atLineStart = false;
                        // When the comma breaks, entries of a detached column list stay at the
                        // list's indentation, while other list items get one extra level. For
                        // example, `SELECT a, b` puts `b` on its own line four spaces in.
                        if (this.ShouldBreakAfterComma())
                        {
                            this.NewLine();

                            // A comma inside a detached column/key list starts
                            // the next entry at the list's own indentation;
                            // other list items get one more level.
                            var inColumnList = this._parenStack.Count > 0
                                && this._parenStack.Peek() == ParenKind.ColumnList;
                            this.WriteIndent(inColumnList ? 0 : 1);
                        }

                        // A depth-zero comma in ALTER TABLE ends the current ADD member, so a
                        // paren in the next member is not taken as a column list.
                        if (this._inAlterTable
                            && this._addState != AddState.None
                            && this._parenDepth == 0)
                        {
                            this._addState = AddState.None;
                        }

                        break;
                    case ";":
                        this.EmitStatementTerminator(";");
                        break;
                    // Brackets and braces are written as they are, with no space handling on
                    // either side.
                    case "[":
                    case "]":
                    case "{":
                    case "}":
                        this._sb.Append(text);
                        this._atLineStart = false;
                        break;
                    // Any other punctuation text is handled as a statement terminator. Unlike ";",
                    // it gets a space before it.
                    default:
                        this.EmitStatementTerminator(text);
                        break;
                }
            }

            /// <summary>
            /// Ends a statement. Per-statement state is reset, so an unbalanced paren or pending
            /// list cannot carry into the next statement. _blockDepth and _caseDepth are kept.
            /// </summary>
            private void EmitStatementTerminator(string text)
            {
                if (text != ";" && this._hasPrev
                    && !this._atLineStart)
                {
                    this.EmitSpaceIfNeeded();
                }

                this._sb.Append(text);
                this._breakOnComma = false;
                // Indentation returns to the enclosing BEGIN block's depth, not to zero, so
                // statements inside a block stay aligned.
                this._indent = this._blockDepth;
                this._pendingColumnListParen = false;
                this._lastDdlVerb = null;
                this._inAlterTable = false;
                this._addState = AddState.None;
                this._parenStack.Clear();
                this._parenDepth = 0;
                this._betweenPending = false;

                // The next statement starts on a fresh line.
                this.NewLine();
            }

            /// <summary>
            /// Writes the directive on its own line at column zero. _indent stays at zero until a
            /// clause keyword or terminator restores it to _blockDepth.
            /// </summary>
            private void EmitDelimiterDirective(MySqlToken t, string text)
            {
                this.NewLineIfNotEmpty();
                this._indent = 0;
                this.WriteIndent();
                this._sb.Append(text);
                this.NewLine();
            }

            private void EmitOpenParen(MySqlToken t)
            {
                // A paren counts as tight when no space separated it from the preceding word in
                // the source.
                var tightBeforeParen = this._hasPrev && IsAdjacentToWord(this._prev, t);
                ParenKind kind;
                // Only the first paren opened after CREATE TABLE with an empty stack becomes the
                // definition list. The flag is consumed here.
                if (this._pendingColumnListParen && this._parenStack.Count == 0)
                {
                    kind = ParenKind.ColumnList;
                    this._pendingColumnListParen = false;
                }
                else
                {
                    // && binds tighter than ||. The paren counts as a function call when the
                    // previous token is a known function or a type keyword, or when it is an
                    // identifier touching the paren, as in `my_proc(`.
                    if (this._hasPrev
                        && (IsFunctionCallOpen(this._prev)
                            || tightBeforeParen
                                && this._prev.Kind == MySqlTokenKind.Identifier))
                    {
                        // Function calls and domain annotations (VARCHAR(10))
                        // ride tight.
                        kind = ParenKind.Function;
                    }
                    else if (this._addState != AddState.None && this._parenStack.Count == 0)
                    {
                        kind = ParenKind.ColumnList;
                        this._addState = AddState.None;
                    }
                    else
                    {
                        kind = ParenKind.Generic;
                    }
                }

                // Function parens and parens that touched a word in the source get no space before
                // them. For example, `COUNT(*)` stays tight while `IN (1, 2)` keeps its space.
                if (kind == ParenKind.Function || tightBeforeParen)
                {
                    this._sb.Append('(');
                }
                else
                {
                    if (this._hasPrev)
                    {
                        this.EmitSpace();
                    }

                    this._sb.Append('(');
                }

                this._atLineStart = false;
                this._parenStack.Push(kind);
                this._parenDepth++;
                // The column list's open paren stays at the end of the current line and its
                // contents start on the next line one level deeper. For example, `CREATE TABLE t
                // (id INT, name VARCHAR(10))` becomes `CREATE TABLE t (`, then `    id INT,` and `
                // name VARCHAR(10)`, then `)`.
                if (kind == ParenKind.ColumnList)
                {
                    this._indent++;
                    this.NewLine();
                    this.WriteIndent(0);
                    this._breakOnComma = false;
                }
            }

            private void EmitCloseParen()
            {
                // Pops the kind pushed by EmitOpenParen. A close paren with nothing open is
                // handled as Generic.
                var kind = this._parenStack.Count > 0 ? this._parenStack.Pop() : ParenKind.Generic;
                if (kind == ParenKind.ColumnList)
                {
                    if (this._indent > 0)
                    {
                        this._indent--;
                    }

                    // The closing paren of a column list goes on its own line at the parent's
                    // indentation.
                    this.NewLineIfNotEmpty();
                    this.WriteIndent(0);
                    this._sb.Append(')');
                    this._atLineStart = false;
                }
                else
                {
                    this._sb.Append(')');
                    this._atLineStart = false;
                }

                // Depth never drops below zero, even for a stray close paren.
                if (this._parenDepth > 0)
                {
                    this._parenDepth--;
                }
            }

            /// <summary>
            /// SELECT, SET and VALUES lists break only at depth zero. Inside a column list every
            /// comma breaks. For example, in `VALUES (1, 2), (3, 4)` only the comma between the
            /// tuples starts a new line.
            /// </summary>
            private bool ShouldBreakAfterComma()
            {
                if (this._breakOnComma && this._parenDepth == 0)
                {
                    return true;
                }

                return this._parenStack.Count > 0
                    && this._parenStack.Peek() == ParenKind.ColumnList;
            }

            private void EmitOperator(MySqlToken t, string text)
            {
                // The dot, `->` and `->>` attach to the token on their left. The next token's
                // spacing check sees a trailing '.' or '->' and adds no space.
                var dotLike = string.Equals(text, ".", StringComparison.Ordinal)
                    || string.Equals(text, "->", StringComparison.Ordinal)
                    || string.Equals(text, "->>", StringComparison.Ordinal);

                // Other operators get a space before them. The space after them comes from the
                // following token.
                if (this._hasPrev && !dotLike)
                {
                    this.EmitSpaceIfNeeded();
                }

                this._sb.Append(text);
                this._atLineStart = false;
            }

            /// <summary>
            /// The checks run in a fixed order and each branch returns. A keyword that matches none
            /// of them is written inline at the end.
            /// </summary>
            private void EmitKeyword(MySqlToken t, string text, IList<MySqlToken> all, int idx)
            {
                // Routing uppercases the already-cased text, so matching does not depend on
                // KeywordCase.
                var word = text.ToUpperInvariant();

                // CREATE/ALTER introduces a table. For CREATE the parenthesised
                // definition list that follows is emitted as a detached list,
                // one column per line. For ALTER the ALTER TABLE state is set.
                if (word == "TABLE" && this._lastDdlVerb != null)
                {
                    // CREATE TABLE arms the column-list paren, and ALTER TABLE switches on ALTER
                    // TABLE handling. The verb is then cleared so that a later TABLE does not
                    // trigger either again.
                    if (string.Equals(this._lastDdlVerb, "CREATE", StringComparison.OrdinalIgnoreCase))
                    {
                        this._pendingColumnListParen = true;
                    }
                    else if (string.Equals(this._lastDdlVerb, "ALTER", StringComparison.OrdinalIgnoreCase))
                    {
                        this._inAlterTable = true;
                    }

                    this._lastDdlVerb = null;
                }

                // ADD starts the next member after a depth-zero comma. COLUMN
                // makes a bare ADD COLUMN explicit; full-text/spatial keywords
                // mean the following definition list is an index constraint,
                // not a new column.
                if (this._inAlterTable && this._parenDepth == 0)
                {
                    if (string.Equals(word, "ADD", StringComparison.Ordinal))
                    {
                        this._addState = AddState.AfterAdd;
                    }
                    else if (this._addState == AddState.AfterAdd
                        && string.Equals(word, "COLUMN", StringComparison.Ordinal))
                    {
                        this._addState = AddState.AfterAddColumn;
                    }
                    else if (AddListBlockers.Contains(word))
                    {
                        this._addState = AddState.None;
                    }
                }

                // `BETWEEN <low> AND <hi>` keeps its conjunction in the
                // inline stream.
                if (word == "BETWEEN" && this._parenDepth == 0)
                {
                    this._betweenPending = true;
                }
                else if (word == "AND" && this._betweenPending && this._parenDepth == 0)
                {
                    this._betweenPending = false;
                    this.EmitInlineWord(text);
                    return;
                }

                // An OR after a word that cannot precede a disjunction is not
                // a logical connective and stays inline.
                if (word == "OR" && this._hasPrev && IsWord(this._prev)
                    && ContextKeywords.NonLogicalOrPredecessors.Contains(this._prev.Text))
                {
                    this.EmitInlineWord(text);
                    return;
                }

                // With Leading, `WHERE a = 1 AND b = 2` becomes `WHERE a = 1`, then `    AND b =
                // 2` one level deeper than _indent. Any other AndOrPosition keeps the connective
                // on the current line. Trailing then also breaks after it, so b = 2 starts the
                // next line one level in.
                if (LogicalConnectives.Contains(word) && this._parenDepth == 0)
                {
                    if (this._options.AndOrPosition == AndOrPosition.Leading)
                    {
                        this.NewLineIfNotEmpty();
                        this.WriteIndent(1);
                    }
                    else
                    {
                        this.EmitSpaceIfNeeded();
                    }

                    this._sb.Append(text);
                    this._atLineStart = false;
                    if (this._options.AndOrPosition == AndOrPosition.Trailing)
                    {
                        this.NewLine();
                        this.WriteIndent(1);
                    }

                    return;
                }

                // NewLineIfNotEmpty ends the current line and AppendLine adds a blank one. _indent
                // is then set to zero, not to _blockDepth.
                if (UnionKeywords.Contains(word) && this._parenDepth == 0)
                {
                    this.NewLineIfNotEmpty();
                    this._sb.AppendLine();
                    this._atLineStart = true;
                    this._indent = 0;
                    this.WriteIndent(0);
                    this._sb.Append(text);
                    this._atLineStart = false;
                    this._breakOnComma = false;
                    return;
                }

                // LEFT or RIGHT directly followed by "(" is the string function. It skips join
                // handling and is usually written inline.
                if (JoinKeywords.Contains(word) && this._parenDepth == 0
                    && !((word == "LEFT" || word == "RIGHT") && IsNextTokenOpenParen(all, idx)))
                {
                    // A join word following another join word other than JOIN stays on the same
                    // line. In `a JOIN b INNER JOIN c`, INNER follows the identifier `b`, so it
                    // starts a new indented line.
                    var chainedToPriorJoin = this._hasPrev
                        && this._prev.Kind == MySqlTokenKind.Keyword
                        && JoinKeywords.Contains(this._prev.Text.ToUpperInvariant())
                        && !string.Equals(this._prev.Text, "JOIN", StringComparison.OrdinalIgnoreCase);

                    if (chainedToPriorJoin)
                    {
                        this.EmitSpaceIfNeeded();
                    }
                    else
                    {
                        this.NewLineIfNotEmpty();
                        this.WriteIndent(1);
                    }

                    this._sb.Append(text);
                    this._atLineStart = false;
                    return;
                }

                // `ORDER BY a, b` starts at block depth and clears _breakOnComma, so its list
                // stays on one line.
                if (CompoundLeads.Contains(word) && this._parenDepth == 0
                    && IsNextTokenBy(all, idx))
                {
                    this.NewLineIfNotEmpty();
                    this._indent = this._blockDepth;
                    this.WriteIndent();
                    this._sb.Append(text);
                    this._atLineStart = false;
                    this._breakOnComma = false;
                    return;
                }

                if (TopLevel.Contains(word) && this._parenDepth == 0)
                {
                    // Any depth-zero clause keyword cancels a pending CREATE TABLE column list. A
                    // paren after the clause keyword is then not treated as the definition list.
                    this._pendingColumnListParen = false;

                    // DELETE FROM keeps its two keywords together; every other
                    // clause starts a fresh line.
                    if (string.Equals(word, "FROM", StringComparison.Ordinal)
                        && this._hasPrev
                        && this._prev.Kind == MySqlTokenKind.Keyword
                        && string.Equals(this._prev.Text, "DELETE", StringComparison.OrdinalIgnoreCase))
                    {
                        this.EmitSpaceIfNeeded();
                        this._sb.Append(text);
                        this._atLineStart = false;
                        this._breakOnComma = false;
                        return;
                    }

                    this.NewLineIfNotEmpty();
                    this._indent = this._blockDepth;
                    this.WriteIndent();
                    this._sb.Append(text);
                    this._atLineStart = false;
                    // Only SELECT, SET and VALUES turn on comma breaking. FROM, WHERE and the rest
                    // clear it, so `FROM a, b` stays on one line.
                    this._breakOnComma = word == "SELECT" || word == "SET" || word == "VALUES";
                    return;
                }

                if (DdlVerbs.Contains(word) && this._parenDepth == 0)
                {
                    // Inside ALTER TABLE, these verbs begin sub-clauses such as a column drop, so
                    // they stay inline instead of starting a statement line.
                    if (this._inAlterTable
                        && (word == "DROP" || word == "RENAME" || word == "ALTER"))
                    {
                        this.EmitInlineWord(text);
                        return;
                    }

                    this.NewLineIfNotEmpty();
                    this._indent = this._blockDepth;
                    this.WriteIndent();
                    this._sb.Append(text);
                    this._atLineStart = false;

                    // Only CREATE and ALTER are remembered for TABLE. DROP and the other verbs
                    // clear any earlier verb.
                    if (word == "CREATE" || word == "ALTER")
                    {
                        this._lastDdlVerb = word;
                    }
                    else
                    {
                        this._lastDdlVerb = null;
                    }

                    return;
                }

                if (word == "END")
                {
                    // NextWordUpper returns the uppercased next word, ";" for a semicolon, or
                    // null.
                    var after = NextWordUpper(all, idx);
                    var compoundEnd = after != null
                        && ContextKeywords.CompoundEndQualifiers.Contains(after);

                    // For END CASE, one CASE level is closed and the following CASE word is marked
                    // to be skipped. Control then continues to the checks below.
                    if (string.Equals(after, "CASE", StringComparison.OrdinalIgnoreCase))
                    {
                        // END CASE closes a CASE; the CASE that follows is
                        // consumed so it does not open a new one.
                        if (this._caseDepth > 0)
                        {
                            this._caseDepth--;
                        }

                        this._skipNextCase = true;
                    }
                    else if (!compoundEnd && this._caseDepth > 0)
                    {
                        // Inline CASE ... END joins a surrounding predicate or
                        // projection rather than closing a statement block:
                        // `... ELSE b END`, not `... ELSE b\nEND`.
                        this._caseDepth--;
                        this.EmitInlineWord(text);
                        return;
                    }

                    // END followed by a word from ContextKeywords.CompoundEndQualifiers gets its
                    // own line at block depth and leaves _blockDepth unchanged.
                    if (compoundEnd && this._parenDepth == 0)
                    {
                        this.NewLineIfNotEmpty();
                        this._indent = this._blockDepth;
                        this.WriteIndent();
                        this._sb.Append(text);
                        this._atLineStart = false;
                        return;
                    }
                }

                if (word == "BEGIN")
                {
                    var nextWord = NextWordUpper(all, idx) ?? string.Empty;
                    // A BEGIN whose next word is in ContextKeywords.TransactionBeginFollowers is a
                    // transaction statement. It starts a line without opening a block.
                    if (ContextKeywords.TransactionBeginFollowers.Contains(nextWord) && this._parenDepth == 0)
                    {
                        // A BEGIN that starts a transaction is a statement, not
                        // a block: it starts a line without changing the depth.
                        this.NewLineIfNotEmpty();
                        this._indent = this._blockDepth;
                        this.WriteIndent();
                        this._sb.Append(text);
                        this._atLineStart = false;
                        return;
                    }
                }

                // Block BEGIN is written at the current indent, then both _indent and _blockDepth
                // rise by one and a new line starts. The block body is therefore indented one
                // level deeper.
                if (word == "BEGIN" && this._parenDepth == 0)
                {
                    this.NewLineIfNotEmpty();
                    this.WriteIndent();
                    this._sb.Append(text);
                    this._indent++;
                    this._blockDepth++;
                    this.NewLine();
                    return;
                }

                // Both depths are lowered before the write, so END lines up with its BEGIN. For
                // example, BEGIN at column zero gives a body at four spaces and END back at column
                // zero.
                if (word == "END" && this._parenDepth == 0)
                {
                    if (this._blockDepth > 0)
                    {
                        this._blockDepth--;
                    }

                    if (this._indent > 0)
                    {
                        this._indent--;
                    }

                    this.NewLineIfNotEmpty();
                    this.WriteIndent();
                    this._sb.Append(text);
                    this._atLineStart = false;
                    return;
                }

                this.EmitInlineWord(text);
            }

            /// <summary>
            /// Skips whitespace and comments. It returns the next word in upper case, ";" for a
            /// semicolon, and null for any other token or the end of the list.
            /// </summary>
            private static string NextWordUpper(IList<MySqlToken> all, int idx)
            {
                for (var i = idx + 1; i < all.Count; i++)
                {
                    var kind = all[i].Kind;
                    if (kind == MySqlTokenKind.Whitespace
                        || kind == MySqlTokenKind.LineComment
                        || kind == MySqlTokenKind.BlockComment)
                    {
                        continue;
                    }

                    if (IsWord(all[i]))
                    {
                        return all[i].Text.ToUpperInvariant();
                    }

                    if (kind == MySqlTokenKind.Punctuation && all[i].Text == ";")
                    {
                        return ";";
                    }

                    return null;
                }

                return null;
            }

            /// <summary>
            /// Backtick identifiers and literals do not count as words here.
            /// </summary>
            private static bool IsWord(MySqlToken t)
            {
                return t.Kind == MySqlTokenKind.Keyword || t.Kind == MySqlTokenKind.Identifier;
            }

            /// <summary>
            /// True when the next non-whitespace token is the keyword BY, so a
            /// GROUP/ORDER/PARTITION lead starts its clause.
            /// </summary>
            private static bool IsNextTokenBy(IList<MySqlToken> all, int idx)
            {
                // Skips only whitespace, not comments. A comment between the lead and BY makes
                // this return false.
                for (var i = idx + 1; i < all.Count; i++)
                {
                    var kind = all[i].Kind;
                    if (kind == MySqlTokenKind.Whitespace)
                    {
                        continue;
                    }

                    if (kind == MySqlTokenKind.EndOfFile)
                    {
                        return false;
                    }

                    return kind == MySqlTokenKind.Keyword && string.Equals(all[i].Text, "BY", StringComparison.OrdinalIgnoreCase);
                }

                return false;
            }

            /// <summary>
            /// True when the next non-whitespace token is an opening
            /// parenthesis, so LEFT/RIGHT is the string function, not a join.
            /// </summary>
            private static bool IsNextTokenOpenParen(IList<MySqlToken> all, int idx)
            {
                // Compares only the text of the first non-whitespace token, so a comment in
                // between gives false.
                for (var i = idx + 1; i < all.Count; i++)
                {
                    if (all[i].Kind != MySqlTokenKind.Whitespace)
                    {
                        return all[i].Text == "(";
                    }
                }

                return false;
            }

            /// <summary>
            /// Identifiers, literals and other non-keyword tokens all share the inline rule.
            /// </summary>
            private void EmitWord(MySqlToken t, string text)
            {
                this.EmitInlineWord(text);
            }

            /// <summary>
            /// At the start of a line with a positive indent, indentation is written first. For
            /// example, the first word after a block BEGIN is indented one level.
            /// </summary>
            private void EmitInlineWord(string text)
            {
                if (this._atLineStart && this._indent > 0)
                {
                    this.WriteIndent(0);
                }

                if (this._hasPrev)
                {
                    this.EmitSpaceIfNeeded();
                }

                this._sb.Append(text);
                this._atLineStart = false;
            }

            /// <summary>
            /// The line break after a line comment keeps later tokens from being commented out.
            /// Block comments stay inline with a space before them.
            /// </summary>
            private void EmitComment(MySqlToken t, string text)
            {
                if (t.Kind == MySqlTokenKind.LineComment)
                {
                    if (this._atLineStart && this._indent > 0)
                    {
                        this.WriteIndent(0);
                    }
                    else if (this._hasPrev && !this._atLineStart)
                    {
                        this.EmitSpace();
                    }

                    this._sb.Append(text);
                    this.NewLine();
                    return;
                }

                if (this._hasPrev && !this._atLineStart)
                {
                    this.EmitSpace();
                }

                this._sb.Append(text);
                this._atLineStart = false;
            }

            /// <summary>
            /// Space before the next token unless the output already ends in
            /// whitespace, an opening paren, a dot or an arrow.
            /// </summary>
            private void EmitSpaceIfNeeded()
            {
                if (this._atLineStart)
                {
                    return;
                }

                if (this._sb.Length > 0)
                {
                    var last = this._sb[this._sb.Length - 1];
                    if (last == ' ' || last == '\t' || last == '\n' || last == '(' || last == '.')
                    {
                        return;
                    }

                    if (last == '>' && this._sb.Length >= 2 && this._sb[this._sb.Length - 2] == '-')
                    {
                        return;
                    }
                }

                this._sb.Append(' ');
            }

            /// <summary>
            /// A narrower check used before parens and comments. Only a trailing space or '('
            /// suppresses the space, so a space can follow a '.'.
            /// </summary>
            private void EmitSpace()
            {
                if (this._atLineStart)
                {
                    return;
                }

                if (this._sb.Length > 0 && (this._sb[this._sb.Length - 1] == ' ' || this._sb[this._sb.Length - 1] == '('))
                {
                    return;
                }

                this._sb.Append(' ');
            }

            private void NewLine()
            {
                // AppendLine writes Environment.NewLine. When that is "\r\n" the buffer still ends
                // in '\n', which EmitSpaceIfNeeded checks.
                this._sb.AppendLine();
                this._atLineStart = true;
            }

            /// <summary>
            /// On an empty buffer it only marks the line start, so the output never begins with a
            /// blank line. It also never adds a second break onto an already empty line.
            /// </summary>
            private void NewLineIfNotEmpty()
            {
                if (this._sb.Length == 0)
                {
                    this._atLineStart = true;
                    return;
                }

                if (!this._atLineStart)
                {
                    this.NewLine();
                }
            }

            /// <summary>
            /// For example, with _indent 1, an extraDepth of 1 and a four-space unit, this writes
            /// eight spaces. _atLineStart stays true only at depth zero, so the next token gets no
            /// stray space at column zero.
            /// </summary>
            private void WriteIndent(int extraDepth = 0)
            {
                var depth = this._indent + extraDepth;
                for (var i = 0; i < depth; i++)
                {
                    this._sb.Append(this._indentUnit);
                }

                this._atLineStart = depth == 0;
            }

            /// <summary>
            /// Keywords count as function openers if MySqlKeywords lists them as functions or they
            /// are type names in TightParenKeywords. Identifiers count only when
            /// MySqlKeywords.IsFunction accepts them.
            /// </summary>
            private static bool IsFunctionCallOpen(MySqlToken prev)
            {
                if (prev.Kind == MySqlTokenKind.Keyword)
                {
                    if (MySqlKeywords.IsFunction(prev.Text))
                    {
                        // Keyword functions (DATE_ADD, CAST, COUNT) ride tight
                        // with their opening parenthesis.
                        return true;
                    }

                    // Type names with size annotations such as VARCHAR(10).
                    return TightParenKeywords.Contains(prev.Text);
                }

                return prev.Kind == MySqlTokenKind.Identifier
                       && MySqlKeywords.IsFunction(prev.Text);
            }
        }

        /// <summary>One line, minimal spaces; line comments and delimiter directives are dropped.</summary>
        private sealed class OneLineEmitter
        {
            private readonly FormatOptions _options;
            private readonly StringBuilder _sb = new StringBuilder();

            private MySqlToken _prev;
            private bool _hasPrev;

            public OneLineEmitter(FormatOptions options)
            {
                this._options = options;
            }

            public string Emit(IList<MySqlToken> tokens)
            {
                // Qualifiers are collected from the full token list, including line comments that
                // are dropped below, so keyword case matches the block layout.
                var qualifiers = CollectQualifiers(tokens);
                for (var i = 0; i < tokens.Count; i++)
                {
                    var token = tokens[i];
                    if (token.Kind == MySqlTokenKind.Whitespace)
                    {
                        continue;
                    }

                    if (token.Kind == MySqlTokenKind.EndOfFile)
                    {
                        break;
                    }

                    // Line comments are dropped because anything after them on the same line would
                    // become part of the comment. Block comments are kept.
                    if (token.Kind == MySqlTokenKind.LineComment)
                    {
                        continue;
                    }

                    if (token.Kind == MySqlTokenKind.DelimiterDirective)
                    {
                        continue;
                    }

                    // Non-standard punctuation is rewritten as ";" with its original position, so
                    // any custom statement terminator comes out as a semicolon.
                    if (token.Kind == MySqlTokenKind.Punctuation
                        && !IsStandardPunctuation(token.Text))
                    {
                        token = new MySqlToken(
                            MySqlTokenKind.Punctuation,
                            ";",
                            token.Line,
                            token.Column,
                            token.Position);
                    }

                    var text = token.Text;
                    if (token.Kind == MySqlTokenKind.Keyword
                        && ShouldApplyKeywordCase(tokens, i, qualifiers))
                    {
                        text = ApplyKeywordCase(token.Text, this._options);
                    }

                    // Spacing depends only on the previous and current tokens, as decided by
                    // NeedsSpaceBetween.
                    if (this._hasPrev && NeedsSpaceBetween(this._prev, token))
                    {
                        this._sb.Append(' ');
                    }

                    this._sb.Append(text);
                    // _prev holds the rewritten token, so a custom terminator is spaced like ";".
                    this._prev = token;
                    this._hasPrev = true;
                }

                // Leading and trailing whitespace is trimmed, and no newline is appended.
                return this._sb.ToString().Trim();
            }

            private static bool IsStandardPunctuation(string text)
            {
                // These eight punctuation texts pass through unchanged. Any other punctuation text
                // is rewritten as ";".
                return text == "," || text == ";" || text == "("
                    || text == ")" || text == "[" || text == "]"
                    || text == "{" || text == "}";
            }

            private static bool NeedsSpaceBetween(MySqlToken prev, MySqlToken curr)
            {
                // Only "." is treated as tight here. The arrows fall through to the default, so
                // `a->b` becomes `a -> b`.
                var dotLike = (prev.Kind == MySqlTokenKind.Operator && string.Equals(prev.Text, ".", StringComparison.Ordinal))
                    || (curr.Kind == MySqlTokenKind.Operator && string.Equals(curr.Text, ".", StringComparison.Ordinal));
                if (dotLike)
                {
                    return false;
                }

                // Nothing follows an opening bracket with a space. A comma or semicolon is always
                // followed by one.
                if (prev.Kind == MySqlTokenKind.Punctuation)
                {
                    if (prev.Text == "(" || prev.Text == "[" || prev.Text == "{")
                    {
                        return false;
                    }

                    if (prev.Text == "," || prev.Text == ";")
                    {
                        return true;
                    }
                }

                if (curr.Kind == MySqlTokenKind.Punctuation)
                {
                    // A paren attaches when it touched the previous word in the source, when it
                    // follows an identifier or backtick identifier, or when it follows a function
                    // keyword. For example, `count (*)` with `count` as an identifier becomes
                    // `count(*)`, while `IN (1)` keeps its space.
                    if (curr.Text == "(")
                    {
                        // CAST(x): function opens directly against its name.
                        // count (): hand-keyed aggregate, still a call.
                        if (IsAdjacentToWord(prev, curr))
                        {
                            return false;
                        }

                        if (prev.Kind == MySqlTokenKind.Identifier)
                        {
                            return false;
                        }

                        if (prev.Kind == MySqlTokenKind.BacktickIdentifier)
                        {
                            return false;
                        }

                        return !(prev.Kind == MySqlTokenKind.Keyword
                                 && MySqlKeywords.IsFunction(prev.Text));
                    }

                    // Closing parens, commas and semicolons attach to the previous token.
                    if (curr.Text == ")")
                    {
                        return false;
                    }

                    if (curr.Text == "," || curr.Text == ";")
                    {
                        return false;
                    }
                }

                // All other pairs get exactly one space. For example, `a=1` tokenized as three
                // tokens becomes `a = 1`.
                return true;
            }
        }
    }
}
