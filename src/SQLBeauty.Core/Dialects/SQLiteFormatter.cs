/*
 * Formats SQLite statements by tokenizing the input with SQLiteTokenizer and passing the token
 * list to one of two emitters: BlockEmitter for multi-line output or OneLineEmitter for a single
 * line. BlockEmitter walks the tokens once and holds per-statement state, such as the paren kinds,
 * indent depth, pending CREATE/ALTER TABLE context and CASE/BETWEEN tracking. A ";" clears that
 * state, while BEGIN…END block depth carries across statements. Both emitters skip whitespace
 * tokens, stop at EndOfFile and apply the shared keyword-case option. The static keyword sets at
 * the end decide which words start clauses, joins or statements.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using SQLBeauty.Core.Dialects.Formatting;
using SQLBeauty.Core.Dialects.SQLite;

namespace SQLBeauty.Core.Dialects
{
    /// <summary>SQLite の独自整形エンジン。</summary>
    public sealed class SQLiteFormatter : IDialectFormatter
    {
        public string DialectName
        {
            get { return "SQLite"; }
        }

        /// <summary>
        /// Produces indented multi-line output through BlockEmitter.
        /// </summary>
        public FormatResult Format(string input, FormatOptions options)
        {
            return Run(input, options, false);
        }

        /// <summary>
        /// Produces single-line output through OneLineEmitter, which drops line comments.
        /// </summary>
        public FormatResult OneLine(string input, FormatOptions options)
        {
            return Run(input, options, true);
        }

        private static FormatResult Run(string input, FormatOptions options, bool oneLine)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }
            
            // The stopwatch covers the blank-input exit and the failure path too, so Duration is
            // set on every returned result.
            Stopwatch sw = Stopwatch.StartNew();
            FormatResult result = new FormatResult();
            result.FormattedSql = input;
            result.Success = false;

            // Blank or whitespace-only input is returned unchanged and counts as a success; the
            // tokenizer is never called for it.
            if (string.IsNullOrWhiteSpace(input))
            {
                result.FormattedSql = input;
                result.Success = true;
                sw.Stop();
                result.Duration = sw.Elapsed;
                return result;
            }

            try
            {
                SQLiteTokenizer tokenizer = new SQLiteTokenizer();
                IList<SQLiteToken> tokens = tokenizer.Tokenize(input);

                string formatted;
                if (oneLine)
                {
                    OneLineEmitter emitter = new OneLineEmitter(options);
                    formatted = emitter.Emit(tokens);
                }
                else
                {
                    BlockEmitter emitter = new BlockEmitter(options);
                    formatted = emitter.Emit(tokens);
                }

                result.FormattedSql = formatted;
                result.Success = true;
            }
            catch (Exception ex)
            {
                result.FormattedSql = input;
                result.Success = false;
                result.Errors.Add(new ParseErrorInfo { Message = "予期せぬエラー: " + ex.Message, Line = 1, Column = 1, Number = -1 });
            }

            sw.Stop();
            result.Duration = sw.Elapsed;

            return result;
        }

        /// <summary>
        /// Any KeywordCase value other than Lower or Preserve, including an unknown enum value,
        /// falls to upper case.
        /// </summary>
        private static string ApplyKeywordCase(string text, FormatOptions options)
        {
            switch (options.KeywordCase)
            {
                case KeywordCaseOption.Lower:
                    return text.ToLowerInvariant();

                case KeywordCaseOption.Preserve:
                    return text;

                case KeywordCaseOption.Upper:
                default:
                    return text.ToUpperInvariant();
            }
        }

        /// <summary>
        /// Builds the multi-line layout in one forward pass over the token list. For example,
        /// "CREATE TABLE t (a INT, b TEXT)" becomes "CREATE TABLE t (", then "    a INT,", "    b
        /// TEXT" and ")" on separate lines.
        /// </summary>
        private sealed class BlockEmitter
        {
            private readonly FormatOptions _options;
            private readonly string _indentUnit;
            private readonly StringBuilder _sb = new StringBuilder();
            /// <summary>
            /// Records what kind of paren each open "(" was, so the matching ")" knows whether to
            /// undo the column-list indent; _parenDepth counts the same nesting.
            /// </summary>
            private readonly Stack<ParenKind> _parenStack = new Stack<ParenKind>();
            private int _indent;
            private int _parenDepth;
            /// <summary>
            /// True while nothing but indentation has been written on the current line; the spacing
            /// helpers check it to avoid a leading space.
            /// </summary>
            private bool _atLineStart;
            /// <summary>
            /// Set by SELECT, SET and VALUES so that commas at paren depth 0 start a new line; it
            /// is cleared by the next clause keyword or ";".
            /// </summary>
            private bool _breakOnComma;
            private SQLiteToken _prev;
            private bool _hasPrev;
            /// <summary>
            /// Set by CREATE TABLE so that the next "(" at depth 0 becomes the column list.
            /// </summary>
            private bool _pendingColumnListParen;
            /// <summary>
            /// Holds CREATE or ALTER until the following TABLE keyword consumes it.
            /// </summary>
            private string _lastDdlVerb;
            private bool _inAlterTable;
            private AddState _addState;
            /// <summary>
            /// Number of open BEGIN blocks; statement and clause keywords reset _indent to this
            /// value, so code inside a block stays indented.
            /// </summary>
            private int _blockDepth;
            private int _caseDepth;
            /// <summary>
            /// Set when END is followed by CASE, so that CASE token is not counted as a new CASE
            /// expression.
            /// </summary>
            private bool _skipNextCase;
            /// <summary>
            /// Set by BETWEEN at depth 0 so that its matching AND stays inline instead of breaking
            /// like a logical connective.
            /// </summary>
            private bool _betweenPending;

            public BlockEmitter(FormatOptions options)
            {
                _options = options;
                // An IndentSize of zero or less falls back to four spaces per level.
                int size = options.IndentSize > 0 ? options.IndentSize : 4;
                _indentUnit = new string(' ', size);
                _atLineStart = true;
            }

            public string Emit(IList<SQLiteToken> tokens)
            {
                for (int i = 0; i < tokens.Count; i++)
                {
                    SQLiteToken t = tokens[i];
                    if (t.Kind == SQLiteTokenKind.Whitespace)
                    {
                        continue;
                    }
                    if (t.Kind == SQLiteTokenKind.EndOfFile)
                    {
                        break;
                    }

                    EmitToken(t, tokens, i);
                }

                // Trailing spaces and newlines are trimmed, then exactly one line break is
                // appended, so the output always ends with a single newline.
                return _sb.ToString().TrimEnd() + Environment.NewLine;
            }

            private void EmitToken(SQLiteToken t, IList<SQLiteToken> all, int idx)
            {
                string text = t.Text;
                if (t.Kind == SQLiteTokenKind.Keyword)
                {
                    text = ApplyKeywordCase(t.Text, _options);
                }

                // CASE is counted before dispatch so the END handling in EmitKeyword can tell
                // whether an END closes a CASE expression.
                if (IsWord(t) && string.Equals(t.Text, "CASE", StringComparison.OrdinalIgnoreCase))
                {
                    if (_skipNextCase)
                    {
                        _skipNextCase = false;
                    }
                    else
                    {
                        _caseDepth++;
                    }
                }

                switch (t.Kind)
                {
                    case SQLiteTokenKind.Punctuation:
                        EmitPunctuation(t, text);
                        break;

                    case SQLiteTokenKind.Operator:
                        EmitOperator(t, text);
                        break;

                    case SQLiteTokenKind.Keyword:
                        EmitKeyword(t, text, all, idx);
                        break;

                    case SQLiteTokenKind.LineComment:
                    case SQLiteTokenKind.BlockComment:
                        EmitComment(t, text);
                        break;

                    default:
                        EmitWord(t, text);
                        break;
                }

                // _prev holds only emitted tokens, because whitespace is skipped before EmitToken
                // is called; spacing and paren decisions look at the last real token.
                _prev = t;
                _hasPrev = true;
            }

            private void EmitPunctuation(SQLiteToken t, string text)
            {
                switch (text)
                {
                    case "(":
                        EmitOpenParen();
                        return;

                    case ")":
                        EmitCloseParen();
                        return;

                    case ",":
                        _sb.Append(',');
                        _atLineStart = false;
                        if (ShouldBreakAfterComma())
                        {
                            NewLine();
                            // Inside a column list _indent has already been raised by the open
                            // paren, so no extra level is added. Elsewhere, list items sit one
                            // level deeper than their clause keyword.
                            bool insideColumnParen = _parenStack.Count > 0 && _parenStack.Peek() == ParenKind.ColumnList;
                            WriteIndent(insideColumnParen ? 0 : 1);
                        }
                        
                        // In ALTER TABLE, a comma at depth 0 ends the ADD context, so a later "("
                        // is not taken as a column list.
                        if (_inAlterTable && _addState != AddState.None && _parenDepth == 0)
                        {
                            _addState = AddState.None;
                        }
                        break;

                    case ";":
                        EmitStatementTerminator(";");
                        return;

                    case "[":
                    case "]":
                    case "{":
                    case "}":
                        _sb.Append(text);
                        _atLineStart = false;
                        break;

                    default:
                        _sb.Append(text);
                        _atLineStart = false;
                        break;
                }
            }

            private void EmitOpenParen()
            {
                ParenKind kind;
                // The checks run in order: a pending CREATE TABLE list, then a function or sized
                // type name, then an ALTER TABLE ADD list, and otherwise a generic paren. Only the
                // first two kinds depend on state before the paren.
                if (_pendingColumnListParen && _parenStack.Count == 0)
                {
                    kind = ParenKind.ColumnList;
                    _pendingColumnListParen = false;
                }
                else if (_hasPrev && IsFunctionCallOpen(_prev))
                {
                    kind = ParenKind.Function;
                }
                else if (_addState != AddState.None && _parenStack.Count == 0)
                {
                    kind = ParenKind.ColumnList;
                    _addState = AddState.None;
                }
                else
                {
                    kind = ParenKind.Generic;
                }

                // Function parens attach directly to the name, as in "VARCHAR(20)". Other parens
                // get a space before them, as in "IN (1, 2)".
                if (kind == ParenKind.Function)
                {
                    _sb.Append('(');
                }
                else
                {
                    if (_hasPrev)
                    {
                        EmitSpace();
                    }

                    _sb.Append('(');
                }
                
                _atLineStart = false;

                _parenStack.Push(kind);
                _parenDepth++;

                // A column list opens a new indented line. Its commas break because of the stack
                // check in ShouldBreakAfterComma, so _breakOnComma is cleared.
                if (kind == ParenKind.ColumnList)
                {
                    _indent++;
                    NewLine();
                    WriteIndent(0);
                    _breakOnComma = false;
                }
            }

            private void EmitCloseParen()
            {
                // A ")" with no recorded opener is treated as generic, and both counters are
                // floored at zero, so unbalanced input does not make the depths negative.
                ParenKind kind = _parenStack.Count > 0 ? _parenStack.Pop() : ParenKind.Generic;
                if (kind == ParenKind.ColumnList)
                {
                    if (_indent > 0)
                    {
                        _indent--;
                    }

                    // The closing paren of a column list goes on its own line at the outer indent.
                    NewLineIfNotEmpty();
                    WriteIndent(0);
                    _sb.Append(')');
                    _atLineStart = false;
                }
                else
                {
                    _sb.Append(')');
                    _atLineStart = false;
                }

                if (_parenDepth > 0)
                {
                    _parenDepth--;
                }
            }

            /// <summary>
            /// Commas break at the top level of a SELECT/SET/VALUES list, or directly inside a
            /// column list. Commas inside function calls or generic parens stay inline; for
            /// example, VALUES rows break only between tuples.
            /// </summary>
            private bool ShouldBreakAfterComma()
            {
                if (_breakOnComma && _parenDepth == 0)
                {
                    return true;
                }

                if (_parenStack.Count > 0 && _parenStack.Peek() == ParenKind.ColumnList)
                {
                    return true;
                }

                return false;
            }

            private void EmitStatementTerminator(string text)
            {
                _sb.Append(text);
                _breakOnComma = false;
                // Each ";" resets the statement-level state, but the indent returns to the
                // enclosing BEGIN block depth instead of zero.
                _indent = _blockDepth;
                _pendingColumnListParen = false;
                _lastDdlVerb = null;
                _inAlterTable = false;
                _addState = AddState.None;
                _parenStack.Clear();
                _parenDepth = 0;
                _betweenPending = false;
                NewLine();
            }

            private void EmitOperator(SQLiteToken t, string text)
            {
                // Member access and the JSON arrow operators get no space before them;
                // EmitSpaceIfNeeded also omits the space after them.
                bool tightAround = text == "." || text == "->" || text == "->>";

                if (_hasPrev && !tightAround)
                {
                    EmitSpaceIfNeeded();
                }

                _sb.Append(text);
                _atLineStart = false;
            }

            private void EmitKeyword(SQLiteToken t, string text, IList<SQLiteToken> all, int idx)
            {
                // "up" is only used for comparisons; the emitted text keeps the case chosen by
                // ApplyKeywordCase.
                string up = text.ToUpperInvariant();

                if (up == "TABLE" && _lastDdlVerb != null)
                {
                    if (_lastDdlVerb == "CREATE")
                    {
                        _pendingColumnListParen = true;
                    }
                    else if (_lastDdlVerb == "ALTER")
                    {
                        _inAlterTable = true;
                    }
                    _lastDdlVerb = null;
                }

                // A small ALTER TABLE state machine at depth 0: ADD, then optionally COLUMN. A "("
                // that follows becomes a column list, and any keyword in AddListBlockers cancels
                // the state.
                if (_inAlterTable && _parenDepth == 0)
                {
                    if (up == "ADD")
                    {
                        _addState = AddState.AfterAdd;
                    }
                    else if (up == "COLUMN" && _addState == AddState.AfterAdd)
                    {
                        _addState = AddState.AfterAddColumn;
                    }
                    else if (AddListBlockers.Contains(up))
                    {
                        _addState = AddState.None;
                    }
                }

                // For "x BETWEEN 1 AND 5 AND y = 2", the first AND stays inline and clears the
                // flag, so the second AND breaks as a connective.
                if (up == "BETWEEN" && _parenDepth == 0)
                {
                    _betweenPending = true;
                }
                else if (up == "AND" && _betweenPending && _parenDepth == 0)
                {
                    _betweenPending = false;
                    EmitInlineWord(text);
                    return;
                }

                // OR after a word listed in NonLogicalOrPredecessors is part of that clause, not a
                // logical OR, so it stays inline.
                if (up == "OR" && _hasPrev && IsWord(_prev)
                    && ContextKeywords.NonLogicalOrPredecessors.Contains(_prev.Text))
                {
                    EmitInlineWord(text);
                    return;
                }

                // Top-level AND/OR go one level deeper than the clause. With Leading they start a
                // new line; with Trailing they end the line and the next condition starts on a new
                // line; any other setting keeps them inline.
                if (LogicalConnectives.Contains(up) && _parenDepth == 0)
                {
                    if (_options.AndOrPosition == AndOrPosition.Leading)
                    {
                        NewLineIfNotEmpty();
                        WriteIndent(1);
                    }
                    else
                    {
                        EmitSpaceIfNeeded();
                    }

                    _sb.Append(text);
                    _atLineStart = false;
                    if (_options.AndOrPosition == AndOrPosition.Trailing)
                    {
                        NewLine();
                        WriteIndent(1);
                    }
                    return;
                }

                // Set operators get a blank line before them: NewLineIfNotEmpty ends the current
                // line and AppendLine adds an empty one. They are written at the block indent.
                if (UnionKeywords.Contains(up) && _parenDepth == 0)
                {
                    NewLineIfNotEmpty();
                    _sb.AppendLine();
                    _atLineStart = true;
                    _indent = _blockDepth;
                    WriteIndent(0);
                    _sb.Append(text);
                    _atLineStart = false;
                    _breakOnComma = false;
                    return;
                }

                if (JoinKeywords.Contains(up) && _parenDepth == 0)
                {
                    // A join word that follows another join word other than JOIN stays on the same
                    // line, so "LEFT OUTER JOIN" starts one new indented line rather than three.
                    if (_hasPrev && _prev.Kind == SQLiteTokenKind.Keyword
                        && JoinKeywords.Contains(_prev.Text.ToUpperInvariant())
                        && !string.Equals(_prev.Text, "JOIN", StringComparison.OrdinalIgnoreCase))
                    {
                        EmitSpaceIfNeeded();
                    }
                    else
                    {
                        NewLineIfNotEmpty();
                        WriteIndent(1);
                    }

                    _sb.Append(text);
                    _atLineStart = false;
                    return;
                }

                // GROUP, ORDER and PARTITION start a clause only when the next non-whitespace
                // token is BY. BY itself then falls through to inline output, and commas in these
                // clauses do not break.
                if (CompoundLeads.Contains(up) && _parenDepth == 0 && IsNextTokenBy(all, idx))
                {
                    NewLineIfNotEmpty();
                    _indent = _blockDepth;
                    WriteIndent(0);
                    _sb.Append(text);
                    _atLineStart = false;
                    _breakOnComma = false;
                    return;
                }

                if (TopLevel.Contains(up) && _parenDepth == 0)
                {
                    _pendingColumnListParen = false;

                    // "DELETE FROM" is kept on one line. In other cases FROM starts its own line
                    // like every other top-level clause.
                    if (up == "FROM" && _hasPrev && _prev.Kind == SQLiteTokenKind.Keyword
                        && string.Equals(_prev.Text, "DELETE", StringComparison.OrdinalIgnoreCase))
                    {
                        EmitSpaceIfNeeded();
                        _sb.Append(text);
                        _atLineStart = false;
                        _breakOnComma = false;
                        return;
                    }

                    NewLineIfNotEmpty();
                    _indent = _blockDepth;
                    WriteIndent(0);
                    _sb.Append(text);
                    _atLineStart = false;
                    _breakOnComma = up == "SELECT" || up == "SET" || up == "VALUES";
                    return;
                }

                if (DdlVerbs.Contains(up) && _parenDepth == 0)
                {
                    // Inside ALTER TABLE, DROP, RENAME and ALTER are subclauses, as in "ALTER
                    // TABLE t RENAME TO u", and stay inline.
                    if (_inAlterTable)
                    {
                        if (up == "DROP" || up == "RENAME" || up == "ALTER")
                        {
                            EmitInlineWord(text);
                            return;
                        }

                        // Fall through and treat it as a new top-level DDL statement
                    }

                    NewLineIfNotEmpty();
                    _indent = _blockDepth;
                    WriteIndent(0);
                    _sb.Append(text);
                    _atLineStart = false;

                    // Only CREATE and ALTER are remembered, because only they change how the
                    // following TABLE keyword is handled.
                    if (up == "CREATE" || up == "ALTER")
                    {
                        _lastDdlVerb = up;
                    }
                    else
                    {
                        _lastDdlVerb = null;
                    }
                    return;
                }

                if (up == "END")
                {
                    // END's role depends on the next word. It can close a CASE expression, be
                    // followed by CASE, be followed by a word from CompoundEndQualifiers, or close
                    // a BEGIN block.
                    string nextWord = NextWordUpper(all, idx);
                    bool compound = nextWord != null && ContextKeywords.CompoundEndQualifiers.Contains(nextWord);

                    // END followed by CASE decrements the CASE count and marks the next CASE to be
                    // skipped. Unless CASE is a compound qualifier, it then falls through to the
                    // block-closing branch below.
                    if (nextWord == "CASE")
                    {
                        if (_caseDepth > 0)
                        {
                            _caseDepth--;
                        }
                        _skipNextCase = true;
                    }
                    else if (!compound && _caseDepth > 0)
                    {
                        _caseDepth--;
                        EmitInlineWord(text);
                        return;
                    }

                    // END with a qualifier starts its own line at the block indent, without
                    // changing the block depth.
                    if (compound && _parenDepth == 0)
                    {
                        NewLineIfNotEmpty();
                        _indent = _blockDepth;
                        WriteIndent(0);
                        _sb.Append(text);
                        _atLineStart = false;
                        return;
                    }
                }

                if (up == "BEGIN" && _parenDepth == 0)
                {
                    // BEGIN followed by a word from TransactionBeginFollowers starts a statement
                    // and opens no block. A missing next word is looked up as an empty string.
                    if (ContextKeywords.TransactionBeginFollowers.Contains(NextWordUpper(all, idx) ?? string.Empty))
                    {
                        NewLineIfNotEmpty();
                        _indent = _blockDepth;
                        WriteIndent(0);
                        _sb.Append(text);
                        _atLineStart = false;
                        return;
                    }
                }

                // Any other BEGIN at depth 0 opens a block: both _indent and _blockDepth rise by
                // one, and the body starts on the next line.
                if (up == "BEGIN" && _parenDepth == 0)
                {
                    NewLineIfNotEmpty();
                    WriteIndent(0);
                    _sb.Append(text);
                    _indent++;
                    _blockDepth++;
                    NewLine();
                    return;
                }

                // Block END lowers both depths, floored at zero, and is written on its own line at
                // the outer indent.
                if (up == "END" && _parenDepth == 0)
                {
                    if (_blockDepth > 0)
                    {
                        _blockDepth--;
                    }
                    if (_indent > 0)
                    {
                        _indent--;
                    }
                    NewLineIfNotEmpty();
                    WriteIndent(0);
                    _sb.Append(text);
                    _atLineStart = false;
                    return;
                }

                EmitInlineWord(text);
            }

            /// <summary>
            /// Skips whitespace and comments and returns the next word upper-cased, ";" for a
            /// semicolon, or null for anything else or end of input. For "END;" it returns ";".
            /// </summary>
            private static string NextWordUpper(IList<SQLiteToken> all, int idx)
            {
                for (int k = idx + 1; k < all.Count; k++)
                {
                    SQLiteToken tok = all[k];
                    if (tok.Kind == SQLiteTokenKind.Whitespace
                        || tok.Kind == SQLiteTokenKind.LineComment
                        || tok.Kind == SQLiteTokenKind.BlockComment)
                    {
                        continue;
                    }

                    if (IsWord(tok))
                    {
                        return tok.Text.ToUpperInvariant();
                    }

                    if (tok.Kind == SQLiteTokenKind.Punctuation && tok.Text == ";")
                    {
                        return ";";
                    }

                    return null;
                }

                return null;
            }

            private static bool IsWord(SQLiteToken t)
            {
                return t.Kind == SQLiteTokenKind.Keyword || t.Kind == SQLiteTokenKind.Identifier;
            }

            private static bool IsNextTokenBy(IList<SQLiteToken> all, int idx)
            {
                for (int k = idx + 1; k < all.Count; k++)
                {
                    SQLiteToken tok = all[k];
                    if (tok.Kind == SQLiteTokenKind.Whitespace)
                    {
                        continue;
                    }
                    if (tok.Kind == SQLiteTokenKind.EndOfFile)
                    {
                        return false;
                    }
                    return tok.Kind == SQLiteTokenKind.Keyword
                        && string.Equals(tok.Text, "BY", StringComparison.OrdinalIgnoreCase);
                }

                return false;
            }

            private void EmitWord(SQLiteToken t, string text)
            {
                EmitInlineWord(text);
            }

            private void EmitInlineWord(string text)
            {
                // After a NewLine the indent has not been written yet, so the first word on an
                // indented line writes it here.
                if (_atLineStart && _indent > 0)
                {
                    WriteIndent(0);
                }

                if (_hasPrev)
                {
                    EmitSpaceIfNeeded();
                }

                _sb.Append(text);
                _atLineStart = false;
            }

            private void EmitComment(SQLiteToken t, string text)
            {
                // A line comment always ends the line, because anything placed after it on that
                // line would become part of the comment.
                if (t.Kind == SQLiteTokenKind.LineComment)
                {
                    if (_atLineStart && _indent > 0)
                    {
                        WriteIndent(0);
                    }
                    else if (_hasPrev && !_atLineStart)
                    {
                        EmitSpace();
                    }

                    _sb.Append(text);
                    NewLine();
                    return;
                }

                if (_hasPrev && !_atLineStart)
                {
                    EmitSpace();
                }

                _sb.Append(text);
                _atLineStart = false;
            }

            /// <summary>
            /// Omits the space at line start and after a space, tab, newline, "(" or ".". It also
            /// omits it right after "-&gt;" or "-&gt;&gt;", where the last characters are "-"
            /// "&gt;" or "-" "&gt;" "&gt;".
            /// </summary>
            private void EmitSpaceIfNeeded()
            {
                if (_atLineStart)
                {
                    return;
                }

                if (_sb.Length > 0)
                {
                    char last = _sb[_sb.Length - 1];
                    if (last == ' ' || last == '\t' || last == '\n' || last == '(' || last == '.')
                    {
                        return;
                    }

                    if (last == '>')
                    {
                        if (_sb.Length >= 2 && _sb[_sb.Length - 2] == '-')
                        {
                            return;
                        }
                        if (_sb.Length >= 3 && _sb[_sb.Length - 2] == '>' && _sb[_sb.Length - 3] == '-')
                        {
                            return;
                        }
                    }
                }

                _sb.Append(' ');
            }

            /// <summary>
            /// A simpler check than EmitSpaceIfNeeded: it only avoids doubling a space or adding
            /// one after "(".
            /// </summary>
            private void EmitSpace()
            {
                if (_atLineStart)
                {
                    return;
                }

                if (_sb.Length > 0 && (_sb[_sb.Length - 1] == ' ' || _sb[_sb.Length - 1] == '('))
                {
                    return;
                }

                _sb.Append(' ');
            }

            private void NewLine()
            {
                _sb.AppendLine();
                _atLineStart = true;
            }

            /// <summary>
            /// At the very start of output no newline is written, so the first statement has no
            /// leading blank line.
            /// </summary>
            private void NewLineIfNotEmpty()
            {
                if (_sb.Length == 0)
                {
                    _atLineStart = true;
                    return;
                }

                if (!_atLineStart)
                {
                    NewLine();
                }
            }

            /// <summary>
            /// Writes (_indent + extraDepth) indent units; with _indent 1, extraDepth 1 and size 4
            /// that is 8 spaces. _atLineStart stays true only when nothing was written, so an
            /// indented line counts as started.
            /// </summary>
            private void WriteIndent(int extraDepth = 0)
            {
                int total = _indent + extraDepth;
                for (int i = 0; i < total; i++)
                {
                    _sb.Append(_indentUnit);
                }
                _atLineStart = total == 0;
            }

            /// <summary>
            /// Keywords that are known functions or sized type names take a tight paren.
            /// Identifiers do only when they are known function names.
            /// </summary>
            private static bool IsFunctionCallOpen(SQLiteToken prev)
            {
                if (prev.Kind == SQLiteTokenKind.Keyword)
                {
                    if (SQLiteKeywords.IsFunction(prev.Text))
                    {
                        return true;
                    }

                    if (TightParenKeywords.Contains(prev.Text))
                    {
                        return true;
                    }

                    return false;
                }

                return prev.Kind == SQLiteTokenKind.Identifier
                    && SQLiteKeywords.IsFunction(prev.Text);
            }
        }

        /// <summary>
        /// Joins tokens on one line, putting single spaces between them according to the token
        /// pair. Line comments are dropped because they would comment out everything after them;
        /// block comments are kept.
        /// </summary>
        private sealed class OneLineEmitter
        {
            private readonly FormatOptions _options;
            private readonly StringBuilder _sb = new StringBuilder();
            private SQLiteToken _prev;
            private bool _hasPrev;

            public OneLineEmitter(FormatOptions options)
            {
                _options = options;
            }

            public string Emit(IList<SQLiteToken> tokens)
            {
                for (int i = 0; i < tokens.Count; i++)
                {
                    SQLiteToken t = tokens[i];
                    if (t.Kind == SQLiteTokenKind.Whitespace)
                    {
                        continue;
                    }

                    if (t.Kind == SQLiteTokenKind.EndOfFile)
                    {
                        break;
                    }

                    if (t.Kind == SQLiteTokenKind.LineComment)
                    {
                        continue;
                    }

                    string text = t.Text;
                    if (t.Kind == SQLiteTokenKind.Keyword)
                    {
                        text = ApplyKeywordCase(t.Text, _options);
                    }

                    if (_hasPrev && NeedsSpaceBetween(_prev, t))
                    {
                        _sb.Append(' ');
                    }

                    _sb.Append(text);
                    _prev = t;
                    _hasPrev = true;
                }

                // For example, "f ( a , b )" with f an identifier becomes "f(a, b)".
                return _sb.ToString().Trim();
            }

            /// <summary>
            /// The rules are checked in order and the first match wins. No space goes after "(",
            /// "[" or "{"; a space always goes after "," or ";". A "(" attaches to identifiers and
            /// known function keywords. No space goes before ")", "," or ";", or on either side of
            /// ".", "-&gt;" or "-&gt;&gt;". Otherwise a single space is used.
            /// </summary>
            private static bool NeedsSpaceBetween(SQLiteToken prev, SQLiteToken curr)
            {
                if (prev.Kind == SQLiteTokenKind.Punctuation)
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

                if (curr.Kind == SQLiteTokenKind.Punctuation)
                {
                    if (curr.Text == "(")
                    {
                        if (prev.Kind == SQLiteTokenKind.Identifier
                            || prev.Kind == SQLiteTokenKind.QuotedIdentifier
                            || prev.Kind == SQLiteTokenKind.BracketIdentifier
                            || prev.Kind == SQLiteTokenKind.BacktickIdentifier)
                        {
                            return false;
                        }

                        if (prev.Kind == SQLiteTokenKind.Keyword && SQLiteKeywords.IsFunction(prev.Text))
                        {
                            return false;
                        }

                        return true;
                    }

                    if (curr.Text == ")")
                    {
                        return false;
                    }

                    if (curr.Text == "," || curr.Text == ";")
                    {
                        return false;
                    }
                }

                if (prev.Kind == SQLiteTokenKind.Operator)
                {
                    if (prev.Text == "." || prev.Text == "->" || prev.Text == "->>")
                    {
                        return false;
                    }
                }

                if (curr.Kind == SQLiteTokenKind.Operator)
                {
                    if (curr.Text == "." || curr.Text == "->" || curr.Text == "->>")
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Clause and statement keywords that start a new line at the block indent when they appear
        /// at paren depth 0.
        /// </summary>
        private static readonly HashSet<string> TopLevel = new HashSet<string>(
            new[]
            {
                "SELECT", "FROM", "WHERE", "HAVING", "LIMIT", "OFFSET",
                "INSERT", "UPDATE", "DELETE", "VALUES", "SET", "RETURNING",
                "PRAGMA"
            },
            StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// These start a clause only when followed by BY; see IsNextTokenBy.
        /// </summary>
        private static readonly HashSet<string> CompoundLeads = new HashSet<string>(
            new[] { "GROUP", "ORDER", "PARTITION" },
            StringComparer.OrdinalIgnoreCase);

        private static readonly HashSet<string> JoinKeywords = new HashSet<string>(
            new[] { "JOIN", "INNER", "LEFT", "RIGHT", "FULL", "OUTER", "CROSS", "NATURAL" },
            StringComparer.OrdinalIgnoreCase);

        private static readonly HashSet<string> UnionKeywords = new HashSet<string>(
            new[] { "UNION", "INTERSECT", "EXCEPT" },
            StringComparer.OrdinalIgnoreCase);

        private static readonly HashSet<string> LogicalConnectives = new HashSet<string>(
            new[] { "AND", "OR" },
            StringComparer.OrdinalIgnoreCase);

        private static readonly HashSet<string> DdlVerbs = new HashSet<string>(
            new[]
            {
                "CREATE", "ALTER", "DROP", "RENAME", "ATTACH", "DETACH", "VACUUM", "ANALYZE", "REINDEX"
            },
            StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Type names whose size argument attaches without a space, as in "DECIMAL(10,2)".
        /// </summary>
        private static readonly HashSet<string> TightParenKeywords = new HashSet<string>(
            new[]
            {
                "VARCHAR", "CHAR", "DECIMAL", "NUMERIC", "INT", "INTEGER"
            },
            StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Keywords that cancel the ALTER TABLE ADD state before a column-list paren appears.
        /// </summary>
        private static readonly HashSet<string> AddListBlockers = AddBlockers.Combine();
    }
}
