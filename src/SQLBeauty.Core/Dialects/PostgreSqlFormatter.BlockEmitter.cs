/*
 * Lays out a PostgreSQL token list as multi-line, indented text in a single pass. Emit skips
 * whitespace and hands each token to EmitToken, which routes it by kind. Keywords go through
 * EmitKeyword, whose ordered checks decide whether a word starts a line, changes indentation or
 * stays inline. These decisions rest on mutable fields shared across calls: the indent and BEGIN
 * block depth, a stack of open parenthesis kinds, CASE nesting, the comma-breaking mode, and flags
 * for CREATE TABLE, ALTER TABLE ... ADD and BETWEEN. Nothing is reset when Emit returns, so each
 * input needs a fresh instance.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SQLBeauty.Core.Dialects.Formatting;
using SQLBeauty.Core.Dialects.PostgreSql;

namespace SQLBeauty.Core.Dialects {
    public sealed partial class PostgreSqlFormatter {
        private sealed class BlockEmitter {
            private readonly FormatOptions _options;
            private readonly StringBuilder _sb = new StringBuilder();
            private readonly string _indentUnit;
            /// <summary>
            /// The innermost open parenthesis kind is on top of the stack. A ColumnList entry makes
            /// commas break lines and puts its ')' on a line of its own.
            /// </summary>
            private readonly Stack<ParenKind> _parenStack = new Stack<ParenKind>();

            /// <summary>
            /// Current indentation level, counted in _indentUnit steps. Clause keywords and
            /// semicolons reset it to _blockDepth.
            /// </summary>
            private int _indent;
            /// <summary>
            /// Most clause, join and connective rules apply only while this is zero, so keywords
            /// inside subqueries or calls are written inline.
            /// </summary>
            private int _parenDepth;
            /// <summary>
            /// True right after a newline, and still true after a zero-width indent. Any written
            /// text or any non-empty indent clears it.
            /// </summary>
            private bool _atLineStart;
            /// <summary>
            /// Set by SELECT, SET and VALUES so that each top-level comma starts a new line for the
            /// next item.
            /// </summary>
            private bool _breakOnComma;
            private PostgreSqlToken _prev;
            private bool _hasPrev;
            /// <summary>
            /// Armed by CREATE TABLE so that the next outermost '(' becomes a column list.
            /// </summary>
            private bool _pendingColumnListParen;
            /// <summary>
            /// Holds CREATE or ALTER until a following TABLE keyword consumes it.
            /// </summary>
            private string _lastDdlVerb;
            private bool _inAlterTable;
            /// <summary>
            /// Tracks ALTER TABLE ... ADD [COLUMN] so that a following outermost '(' is laid out as
            /// a column list.
            /// </summary>
            private AddState _addState;
            private int _blockDepth;
            /// <summary>
            /// Counts open CASE expressions so that their END stays inline.
            /// </summary>
            private int _caseDepth;
            /// <summary>
            /// Stops the CASE word of END CASE from being counted as a new CASE.
            /// </summary>
            private bool _skipNextCase;
            /// <summary>
            /// Set by a top-level BETWEEN so that the next top-level AND acts as the range
            /// separator, not as a logical connective.
            /// </summary>
            private bool _betweenPending;

            // 末尾空白の刈り込みをここで止める位置（直近の verbatim トークンの末尾）
            private int _verbatimEnd;

            public BlockEmitter(FormatOptions options) {
                _options = options;
                // A non-positive IndentSize falls back to 4. For example, IndentSize 2 gives a
                // two-space unit.
                int size = options.IndentSize > 0 ? options.IndentSize : 4;
                _indentUnit = new string(' ', size);
                _atLineStart = true;
            }

            public string Emit(IList<PostgreSqlToken> tokens) {
                int i = 0;

                while (i < tokens.Count) {
                    PostgreSqlToken t = tokens[i];

                    // Source whitespace is dropped, and all spacing and line breaks are rebuilt
                    // from the token stream.
                    if (t.Kind == PostgreSqlTokenKind.Whitespace) {
                        i++;
                        continue;
                    }

                    if (t.Kind == PostgreSqlTokenKind.EndOfFile) {
                        break;
                    }

                    // The full list and the index are passed along so the lookahead and lookbehind
                    // helpers can inspect neighbouring tokens, including the whitespace skipped
                    // here.
                    EmitToken(t, tokens, i);
                    i++;
                }

                // Trailing whitespace is trimmed only past the last verbatim token, then exactly
                // one newline is appended, so 'SELECT 1;' ends with a single line break.
                return TrimEndKeeping(_sb, _verbatimEnd) + Environment.NewLine;
            }

            private void EmitToken(PostgreSqlToken t, IList<PostgreSqlToken> all, int idx) {
                string text = t.Text;

                if (t.Kind == PostgreSqlTokenKind.Keyword) {
                    text = ApplyKeywordCase(t.Text, _options);
                }

                // CASE counts whether it was tokenized as a keyword or as an identifier. The count
                // is raised before dispatch, so END handling later sees it.
                bool isCase = IsWord(t) && String.Equals(t.Text, "CASE", StringComparison.OrdinalIgnoreCase);

                if (isCase) {
                    // After END CASE, this CASE token belongs to that END, so the depth stays
                    // where END left it.
                    if (_skipNextCase) {
                        _skipNextCase = false;
                    }
                    else {
                        _caseDepth++;
                    }
                }

                switch (t.Kind) {
                    case PostgreSqlTokenKind.PsqlMetaCommand:
                    case PostgreSqlTokenKind.CopyData:
                        EmitVerbatimLines(text);
                        break;

                    case PostgreSqlTokenKind.StringLiteral:
                        // A literal that is separated from the previous literal by a newline is a
                        // PostgreSQL string-constant continuation. It goes on its own line, one
                        // level deeper.
                        if (IsStringContinuation(all, idx)) {
                            NewLineIfNotEmpty();
                            WriteIndent(1);
                            _sb.Append(text);
                            _atLineStart = false;
                        }
                        else {
                            EmitWord(t, text);
                        }
                        break;

                    case PostgreSqlTokenKind.Punctuation:
                        EmitPunctuation(t, text);
                        break;

                    case PostgreSqlTokenKind.Operator:
                        EmitOperator(t, text);
                        break;

                    case PostgreSqlTokenKind.Keyword:
                        EmitKeyword(t, text, all, idx);
                        break;

                    case PostgreSqlTokenKind.LineComment:
                    case PostgreSqlTokenKind.BlockComment:
                        EmitComment(t, text);
                        break;

                    default:
                        EmitWord(t, text);
                        break;
                }

                _prev = t;
                _hasPrev = true;
            }

            private void EmitPunctuation(PostgreSqlToken t, string text) {
                if (text == "(") {
                    EmitOpenParen();
                    return;
                }

                if (text == ")") {
                    EmitCloseParen();
                    return;
                }

                if (text == ",") {
                    _sb.Append(',');
                    _atLineStart = false;

                    // Items of SELECT/SET/VALUES indent one level past the clause. Inside a column
                    // list no extra level is added, because its '(' already raised _indent.
                    if (ShouldBreakAfterComma()) {
                        NewLine();
                        bool inColumnList = _parenStack.Count > 0 && _parenStack.Peek() == ParenKind.ColumnList;
                        WriteIndent(inColumnList ? 0 : 1);
                    }
                    // A top-level comma in ALTER TABLE ends the current ADD action, so a later '('
                    // is not mistaken for that action's column list.
                    if (_inAlterTable && _addState != AddState.None && _parenDepth == 0) {
                        _addState = AddState.None;
                    }
                    return;
                }

                if (text == ";") {
                    EmitStatementTerminator(";");
                    return;
                }

                if (text == "[" || text == "]" || text == "{" || text == "}") {
                    _sb.Append(text);
                    _atLineStart = false;
                    return;
                }

                _sb.Append(text);
                _atLineStart = false;
            }

            private void EmitOpenParen() {
                ParenKind kind;

                // Only an outermost '(' after CREATE TABLE becomes the column list. The flag is
                // consumed, so later parentheses are ordinary.
                if (_pendingColumnListParen && _parenStack.Count == 0) {
                    kind = ParenKind.ColumnList;
                    _pendingColumnListParen = false;
                }
                else if (_hasPrev && IsFunctionCallOpen(_prev)) {
                    kind = ParenKind.Function;
                }
                else if (_addState != AddState.None && _parenStack.Count == 0) {
                    kind = ParenKind.ColumnList;
                    _addState = AddState.None;
                }
                else {
                    kind = ParenKind.Generic;
                }

                if (kind == ParenKind.Function) {
                    _sb.Append('(');
                }
                else {
                    if (_hasPrev) {
                        EmitSpace();
                    }
                    _sb.Append('(');
                }

                _atLineStart = false;
                _parenStack.Push(kind);
                _parenDepth++;

                // A column list puts its first item on a new line one level deeper and turns off
                // SELECT-style comma breaking. Its commas then break through the ColumnList stack
                // check instead.
                if (kind == ParenKind.ColumnList) {
                    _indent++;
                    NewLine();
                    WriteIndent(0);
                    _breakOnComma = false;
                }
            }

            private void EmitCloseParen() {
                // An unmatched ')' is treated as generic, and the depth guard below keeps
                // _parenDepth from going negative.
                ParenKind kind = _parenStack.Count > 0 ? _parenStack.Pop() : ParenKind.Generic;

                // The indent is undone first so that ')' lines up with the line that opened the
                // list.
                if (kind == ParenKind.ColumnList) {
                    if (_indent > 0) {
                        _indent--;
                    }

                    NewLineIfNotEmpty();
                    WriteIndent(0);
                    _sb.Append(')');
                    _atLineStart = false;
                }
                else {
                    _sb.Append(')');
                    _atLineStart = false;
                }

                if (_parenDepth > 0) {
                    _parenDepth--;
                }
            }

            /// <summary>
            /// Commas break at top level in SELECT/SET/VALUES mode, or anywhere the innermost
            /// parenthesis is a column list. Commas in calls and other parentheses stay inline.
            /// </summary>
            private bool ShouldBreakAfterComma() {
                if (_breakOnComma && _parenDepth == 0) {
                    return true;
                }

                if (_parenStack.Count > 0 && _parenStack.Peek() == ParenKind.ColumnList) {
                    return true;
                }

                return false;
            }

            private void EmitStatementTerminator(string text) {
                _sb.Append(text);
                _breakOnComma = false;
                // Indentation returns to the enclosing BEGIN block's level, and all per-statement
                // flags and the paren stack are cleared, so the next statement starts clean.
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

            /// <summary>
            /// Tight operators such as '.', '::' and '-&gt;&gt;' get no space before them, and
            /// EmitSpaceIfNeeded drops the space after them, giving a.b or x::int.
            /// </summary>
            private void EmitOperator(PostgreSqlToken t, string text) {
                bool tight = IsTightOperator(text);

                if (_hasPrev && !tight) {
                    EmitSpaceIfNeeded();
                }

                _sb.Append(text);
                _atLineStart = false;
            }

            /// <summary>
            /// The state updates at the top never return early. After them, the first matching
            /// layout rule wins, so BETWEEN ... AND and the OR exception must stay ahead of the
            /// connective, clause and block rules.
            /// </summary>
            private void EmitKeyword(PostgreSqlToken t, string text, IList<PostgreSqlToken> all, int idx) {
                string upper = text.ToUpperInvariant();

                // TABLE consumes the preceding verb. CREATE TABLE arms the column-list paren, and
                // ALTER TABLE stays in ALTER TABLE mode until the next semicolon.
                if (upper == "TABLE" && _lastDdlVerb != null) {
                    if (_lastDdlVerb == "CREATE") {
                        _pendingColumnListParen = true;
                    }
                    else if (_lastDdlVerb == "ALTER") {
                        _inAlterTable = true;
                    }

                    _lastDdlVerb = null;
                }

                // Inside ALTER TABLE, ADD and then an optional COLUMN arm column-list handling.
                // Any keyword in AddListBlockers cancels it.
                if (_inAlterTable && _parenDepth == 0) {
                    if (upper == "ADD") {
                        _addState = AddState.AfterAdd;
                    }
                    else if (upper == "COLUMN" && _addState == AddState.AfterAdd) {
                        _addState = AddState.AfterAddColumn;
                    }
                    else if (AddListBlockers.Contains(upper)) {
                        _addState = AddState.None;
                    }
                }

                // In 'x BETWEEN 1 AND 5' the AND is written inline. Only the first top-level AND
                // after BETWEEN is consumed this way; later ones are logical connectives again.
                if (upper == "BETWEEN" && _parenDepth == 0) {
                    _betweenPending = true;
                }
                else if (upper == "AND" && _betweenPending && _parenDepth == 0) {
                    _betweenPending = false;
                    EmitInlineWord(text);
                    return;
                }

                // 直前の語が論理演算ではない OR を導く場合は改行せずインラインに保つ
                if (upper == "OR" && _hasPrev && IsWord(_prev) && ContextKeywords.NonLogicalOrPredecessors.Contains(_prev.Text)) {
                    EmitInlineWord(text);
                    return;
                }

                // With Leading, each top-level AND/OR starts a line one level past the clause.
                // With Trailing, it ends the current line and the next condition starts indented.
                if (LogicalConnectives.Contains(upper) && _parenDepth == 0) {
                    if (_options.AndOrPosition == AndOrPosition.Leading) {
                        NewLineIfNotEmpty();
                        WriteIndent(1);
                    }
                    else {
                        EmitSpaceIfNeeded();
                    }

                    _sb.Append(text);
                    _atLineStart = false;
                    if (_options.AndOrPosition == AndOrPosition.Trailing) {
                        NewLine();
                        WriteIndent(1);
                    }
                    return;
                }

                // UNION, INTERSECT and EXCEPT get a blank line before them and reset indentation
                // and comma breaking for the next query.
                if (UnionKeywords.Contains(upper) && _parenDepth == 0) {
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

                // Join words start a line one level under FROM. LEFT or RIGHT followed by '(' is
                // the string function and falls through to inline handling.
                if (JoinKeywords.Contains(upper) && _parenDepth == 0
                        && !((upper == "LEFT" || upper == "RIGHT") && IsNextTokenOpenParen(all, idx))) {
                    // A join word that follows another join word (other than JOIN) continues the
                    // phrase, so LEFT OUTER JOIN stays on one line.
                    bool chained = _hasPrev &&
                            _prev.Kind == PostgreSqlTokenKind.Keyword &&
                            JoinKeywords.Contains(_prev.Text.ToUpperInvariant()) &&
                            !String.Equals(_prev.Text, "JOIN", StringComparison.OrdinalIgnoreCase);

                    if (chained) {
                        EmitSpaceIfNeeded();
                    }
                    else {
                        NewLineIfNotEmpty();
                        WriteIndent(1);
                    }

                    _sb.Append(text);
                    _atLineStart = false;
                    return;
                }

                // GROUP, ORDER and PARTITION start a clause only when the next token is BY. Only
                // whitespace is skipped here, so a comment in between keeps them inline.
                if (CompoundLeads.Contains(upper) && _parenDepth == 0 && IsNextTokenBy(all, idx)) {
                    NewLineIfNotEmpty();
                    _indent = _blockDepth;
                    WriteIndent(0);
                    _sb.Append(text);
                    _atLineStart = false;
                    _breakOnComma = false;
                    return;
                }

                if (TopLevel.Contains(upper) && _parenDepth == 0) {
                    _pendingColumnListParen = false;

                    // DELETE FROM stays on one line instead of FROM opening a new clause line.
                    bool deleteFrom = upper == "FROM" &&
                            _hasPrev &&
                            _prev.Kind == PostgreSqlTokenKind.Keyword &&
                            String.Equals(_prev.Text, "DELETE", StringComparison.OrdinalIgnoreCase);

                    if (deleteFrom) {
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
                    // Only clauses whose items form comma lists enable per-item breaking. Any
                    // other clause, such as FROM or WHERE, turns it off.
                    _breakOnComma = upper == "SELECT" || upper == "SET" || upper == "VALUES";
                    return;
                }

                if (DdlVerbs.Contains(upper) && _parenDepth == 0) {
                    // Within ALTER TABLE, DROP, RENAME and ALTER are subcommands and stay inline.
                    if (_inAlterTable && (upper == "DROP" || upper == "RENAME" || upper == "ALTER")) {
                        EmitInlineWord(text);
                        return;
                    }

                    NewLineIfNotEmpty();
                    _indent = _blockDepth;
                    WriteIndent(0);
                    _sb.Append(text);
                    _atLineStart = false;

                    // CREATE or ALTER is remembered for a following TABLE, while TRUNCATE, DROP
                    // and RENAME clear it.
                    if (upper == "CREATE" || upper == "ALTER") {
                        _lastDdlVerb = upper;
                    }
                    else {
                        _lastDdlVerb = null;
                    }
                    return;
                }

                if (upper == "END") {
                    // The next significant word decides which END this is: END CASE, the end of a
                    // CASE expression, an END qualified by a word in CompoundEndQualifiers, or a
                    // block END.
                    string next = NextWordUpper(all, idx);
                    bool compound = next != null && ContextKeywords.CompoundEndQualifiers.Contains(next);

                    // END CASE lowers the count by one and makes the following CASE skip its
                    // increment. This END then continues to the later rules.
                    if (next == "CASE") {
                        if (_caseDepth > 0) {
                            _caseDepth--;
                        }

                        _skipNextCase = true;
                    }
                    else if (!compound && _caseDepth > 0) {
                        _caseDepth--;
                        EmitInlineWord(text);
                        return;
                    }

                    // A qualified END at top level gets its own line at block indentation and
                    // leaves the block depth unchanged.
                    if (compound && _parenDepth == 0) {
                        NewLineIfNotEmpty();
                        _indent = _blockDepth;
                        WriteIndent(0);
                        _sb.Append(text);
                        _atLineStart = false;
                        return;
                    }
                }

                if (upper == "BEGIN" && _parenDepth == 0) {
                    string next = NextWordUpper(all, idx);

                    // BEGIN followed by a word in TransactionBeginFollowers is written as a
                    // statement and opens no block. A missing next word is looked up as an empty
                    // string.
                    if (ContextKeywords.TransactionBeginFollowers.Contains(next ?? String.Empty)) {
                        NewLineIfNotEmpty();
                        _indent = _blockDepth;
                        WriteIndent(0);
                        _sb.Append(text);
                        _atLineStart = false;
                        return;
                    }
                }

                // Any other top-level BEGIN opens a block. Later statements and clauses indent one
                // level deeper until the matching END.
                if (upper == "BEGIN" && _parenDepth == 0) {
                    NewLineIfNotEmpty();
                    WriteIndent(0);
                    _sb.Append(text);
                    _indent++;
                    _blockDepth++;
                    NewLine();
                    return;
                }

                // A remaining top-level END closes a block, with both counters clamped at zero,
                // and is written at the outer level.
                if (upper == "END" && _parenDepth == 0) {
                    if (_blockDepth > 0) {
                        _blockDepth--;
                    }

                    if (_indent > 0) {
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
            /// Skips whitespace and comments. A ';' is returned as itself, and any other token, or
            /// running out of tokens, gives null.
            /// </summary>
            private static string NextWordUpper(IList<PostgreSqlToken> all, int idx) {
                for (int i = idx + 1; i < all.Count; i++) {
                    PostgreSqlToken t = all[i];

                    if (t.Kind == PostgreSqlTokenKind.Whitespace ||
                            t.Kind == PostgreSqlTokenKind.LineComment ||
                            t.Kind == PostgreSqlTokenKind.BlockComment) {
                        continue;
                    }

                    if (IsWord(t)) {
                        return t.Text.ToUpperInvariant();
                    }

                    if (t.Kind == PostgreSqlTokenKind.Punctuation && t.Text == ";") {
                        return ";";
                    }

                    return null;
                }

                return null;
            }

            private static bool IsWord(PostgreSqlToken t) {
                return t.Kind == PostgreSqlTokenKind.Keyword || t.Kind == PostgreSqlTokenKind.Identifier;
            }

            /// <summary>
            /// Returns true only when the very next non-whitespace token is the keyword BY.
            /// EndOfFile or any other token, including a comment, gives false.
            /// </summary>
            private static bool IsNextTokenBy(IList<PostgreSqlToken> all, int idx) {
                for (int i = idx + 1; i < all.Count; i++) {
                    PostgreSqlToken t = all[i];

                    if (t.Kind == PostgreSqlTokenKind.Whitespace) {
                        continue;
                    }

                    if (t.Kind == PostgreSqlTokenKind.EndOfFile) {
                        return false;
                    }

                    return t.Kind == PostgreSqlTokenKind.Keyword &&
                            String.Equals(t.Text, "BY", StringComparison.OrdinalIgnoreCase);
                }

                return false;
            }

            // LEFT/RIGHT followed by "(" is the string function, not a join
            private static bool IsNextTokenOpenParen(IList<PostgreSqlToken> all, int idx) {
                for (int i = idx + 1; i < all.Count; i++) {
                    if (all[i].Kind != PostgreSqlTokenKind.Whitespace) {
                        return all[i].Text == "(";
                    }
                }

                return false;
            }

            private void EmitWord(PostgreSqlToken t, string text) {
                EmitInlineWord(text);
            }

            private void EmitInlineWord(string text) {
                // A line begun by NewLine with _indent above zero gets its indentation here, so
                // words after a break line up with the current level.
                if (_atLineStart && _indent > 0) {
                    WriteIndent(0);
                }

                if (_hasPrev) {
                    EmitSpaceIfNeeded();
                }

                _sb.Append(text);
                _atLineStart = false;
            }

            private void EmitComment(PostgreSqlToken t, string text) {
                // Line comments are followed by a newline so the next token cannot fall inside the
                // comment. Block comments stay inline after one space.
                if (t.Kind == PostgreSqlTokenKind.LineComment) {
                    if (_atLineStart && _indent > 0) {
                        WriteIndent(0);
                    }
                    else if (_hasPrev && !_atLineStart) {
                        EmitSpace();
                    }

                    _sb.Append(text);
                    NewLine();
                    return;
                }

                if (_hasPrev && !_atLineStart) {
                    EmitSpace();
                }

                _sb.Append(text);
                _atLineStart = false;
            }

            private void EmitVerbatimLines(string text) {
                NewLineIfNotEmpty();
                _sb.Append(text);
                // _verbatimEnd marks the end of psql or COPY text so the final trim cannot cut
                // whitespace out of it.
                _verbatimEnd = _sb.Length;
                NewLine();
            }

            /// <summary>
            /// Adds one space unless the line is empty, the previous token is a tight operator, or
            /// the output ends in whitespace, an opening bracket or a dot.
            /// </summary>
            private void EmitSpaceIfNeeded() {
                if (_atLineStart) {
                    return;
                }

                if (_hasPrev &&
                        _prev.Kind == PostgreSqlTokenKind.Operator &&
                        IsTightOperator(_prev.Text)) {
                    return;
                }

                if (_sb.Length > 0) {
                    char last = _sb[_sb.Length - 1];

                    if (last == ' ' || last == '\t' || last == '\n' || last == '(' || last == '[' || last == '{' || last == '.') {
                        return;
                    }
                }

                _sb.Append(' ');
            }

            private void EmitSpace() {
                if (_atLineStart) {
                    return;
                }

                if (_sb.Length > 0 && (_sb[_sb.Length - 1] == ' ' || _sb[_sb.Length - 1] == '(')) {
                    return;
                }

                _sb.Append(' ');
            }

            private void NewLine() {
                _sb.AppendLine();
                _atLineStart = true;
            }

            /// <summary>
            /// At the very start of output no newline is written, so the first line does not start
            /// blank.
            /// </summary>
            private void NewLineIfNotEmpty() {
                if (_sb.Length == 0) {
                    _atLineStart = true;
                    return;
                }

                if (!_atLineStart) {
                    NewLine();
                }
            }

            /// <summary>
            /// With _indent 1, extraDepth 1 and a 4-space unit, 8 spaces are written. A non-empty
            /// indent counts as line content for the spacing helpers.
            /// </summary>
            private void WriteIndent(int extraDepth = 0) {
                int depth = _indent + extraDepth;

                for (int i = 0; i < depth; i++) {
                    _sb.Append(_indentUnit);
                }

                _atLineStart = depth == 0;
            }

            /// <summary>
            /// Keywords count as function calls when known as functions or listed in
            /// TightParenKeywords. Identifiers count only when known as functions; others fall to
            /// the later '(' rules.
            /// </summary>
            private static bool IsFunctionCallOpen(PostgreSqlToken prev) {
                if (prev.Kind == PostgreSqlTokenKind.Keyword) {
                    if (PostgreSqlKeywords.IsFunction(prev.Text)) {
                        return true;
                    }

                    if (TightParenKeywords.Contains(prev.Text)) {
                        return true;
                    }

                    return false;
                }

                return prev.Kind == PostgreSqlTokenKind.Identifier && PostgreSqlKeywords.IsFunction(prev.Text);
            }
        }
    }
}
