/*
 * Formats Oracle SQL text by running OracleTokenizer and handing the token list to one of two
 * emitters: a multi-line BlockEmitter or a single-line OneLineEmitter. Run is the shared path. It
 * checks its arguments and times the work. Blank input is returned unchanged. Any exception turns
 * into a failed result that carries the original input. BlockEmitter makes one pass over the
 * tokens and keeps flags for parenthesis kinds, PL/SQL block depth, CASE nesting and DDL, ALTER
 * TABLE, MERGE, GRANT and BETWEEN context; a semicolon or SQL*Plus command resets the
 * per-statement part of that state. Both emitters share the static keyword sets,
 * IsAttributeIndicator and ApplyKeywordCase.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using SQLBeauty.Core.Dialects.Formatting;
using SQLBeauty.Core.Dialects.Oracle;

namespace SQLBeauty.Core.Dialects
{
    /// <summary>
    /// Oracle SQL (PL/SQL 含む) の書式整形。トークナイザの結果をエミッタが 1 パスで走査して文字列化する。
    /// </summary>
    public sealed class OracleFormatter : IDialectFormatter
    {
        public string DialectName
        {
            get { return "Oracle"; }
        }

        /// <summary>
        /// Multi-line formatting; it and OneLine differ only in the flag passed to Run, which picks
        /// the emitter.
        /// </summary>
        public FormatResult Format(string input, FormatOptions options)
        {
            return Run(input, options, false);
        }

        public FormatResult OneLine(string input, FormatOptions options)
        {
            return Run(input, options, true);
        }

        /// <summary>
        /// Throws ArgumentNullException for a null input or options. The result starts out echoing
        /// the input, so every early exit leaves the caller with the original text.
        /// </summary>
        private static FormatResult Run(string input, FormatOptions options, bool oneLine)
        {
            if (input == null) throw new ArgumentNullException("input");
            if (options == null) throw new ArgumentNullException("options");
            Stopwatch sw = Stopwatch.StartNew();
            FormatResult result = new FormatResult();
            result.FormattedSql = input;
            result.Success = false;
            // Whitespace-only or empty input skips tokenizing entirely and counts as success, with
            // Duration still filled in.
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
                OracleTokenizer tokenizer = new OracleTokenizer();
                IList<OracleToken> tokens = tokenizer.Tokenize(input);
                // A fresh emitter is built per call, so none of the emitter state carries over
                // between calls.
                string text = oneLine ? new OneLineEmitter(options).Emit(tokens) : new BlockEmitter(options).Emit(tokens);
                result.FormattedSql = text;
                result.Success = true;
            }
            catch (Exception ex)
            {
                result.FormattedSql = input;
                result.Success = false;
                result.Errors.Add(new ParseErrorInfo { Message = "予期せぬエラー: " + ex.Message, Line = 1, Column = 1, Number = -1 });
            }
            // Duration covers tokenizing plus emitting, on both the success and the failure path.
            sw.Stop();
            result.Duration = sw.Elapsed;
            return result;
        }

        // ===============================================================
        // トークン分類 (属性指示子判定)。エミッタと分類の責務を分離する。
        // ===============================================================
        private static bool IsAttributeIndicator(IList<OracleToken> all, int idx)
        {
            // A '%' operator counts as an attribute indicator only when the next non-whitespace
            // token is an identifier or keyword; comments are not skipped. For example, in
            // "emp.sal%TYPE" the '%' is followed by a word and yields true, while in "a % 2" the
            // next token is not a word and yields false. A trailing '%' yields false.
            OracleToken t = all[idx];
            if (t.Kind == OracleTokenKind.Operator && t.Text == "%")
            {
                for (int j = idx + 1; j < all.Count; j++)
                {
                    OracleToken n = all[j];
                    if (n.Kind != OracleTokenKind.Whitespace)
                    {
                        return n.Kind == OracleTokenKind.Identifier || n.Kind == OracleTokenKind.Keyword;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Lower and Preserve are handled explicitly; every other option value, including Upper,
        /// falls to upper case. Invariant casing keeps the result independent of the current
        /// culture.
        /// </summary>
        private static string ApplyKeywordCase(string text, FormatOptions options)
        {
            switch (options.KeywordCase)
            {
                case KeywordCaseOption.Lower: return text.ToLowerInvariant();
                case KeywordCaseOption.Preserve: return text;
                default: return text.ToUpperInvariant();
            }
        }

        // ===============================================================
        // Oracle の構造 (トップレベル句キーワードを改行、属性指示子では空白を付与しない等)
        // を表現するキーワード集合。トークナイザが分類結果を渡し、エミッタは文脈規則に従い
        // 文字列化する。
        // ===============================================================

        private static readonly HashSet<string> TopLevel = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "FROM", "WHERE", "HAVING", "INSERT", "UPDATE", "DELETE", "VALUES", "SET", "RETURNING", "FETCH"
        };

        /// <summary>
        /// These words start a new clause line only when the next non-whitespace token is the
        /// keyword BY or WITH (GROUP BY, ORDER BY, PARTITION BY, CONNECT BY, START WITH); otherwise
        /// they fall through to the later rules.
        /// </summary>
        private static readonly HashSet<string> CompoundLeads = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "GROUP", "ORDER", "PARTITION", "CONNECT", "START"
        };

        /// <summary>
        /// The first join word of a run opens an indented line. Later join words that follow a join
        /// word other than JOIN stay on that line, so LEFT OUTER JOIN is kept together.
        /// </summary>
        private static readonly HashSet<string> JoinKeywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "JOIN", "INNER", "LEFT", "RIGHT", "FULL", "OUTER", "CROSS", "NATURAL"
        };

        /// <summary>
        /// Set operators go on their own line after an empty line, at block indentation.
        /// </summary>
        private static readonly HashSet<string> UnionKeywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "UNION", "INTERSECT", "MINUS", "EXCEPT"
        };

        /// <summary>
        /// Top-level AND and OR are placed according to FormatOptions.AndOrPosition.
        /// </summary>
        private static readonly HashSet<string> LogicalConnectives = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "AND", "OR"
        };

        /// <summary>
        /// When the previous word is one of these, UPDATE, INSERT or DELETE is written inline
        /// instead of opening a clause, as in FOR UPDATE or a trigger's BEFORE INSERT OR UPDATE OF.
        /// </summary>
        private static readonly HashSet<string> DmlContextPredecessors = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "FOR", "ON", "OR", "BEFORE", "AFTER", "OF"
        };

        /// <summary>
        /// DDL verbs start a statement line; CREATE and ALTER are also remembered so that a
        /// following TABLE can arm column-list or ALTER TABLE handling.
        /// </summary>
        private static readonly HashSet<string> DdlVerbs = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "CREATE", "ALTER", "DROP", "RENAME", "TRUNCATE", "PURGE", "COMMENT"
        };

        /// <summary>
        /// Type names whose '(' is glued like a call, e.g. VARCHAR2(30) or NUMBER(10,2), whether or
        /// not OracleKeywords.IsFunction knows them.
        /// </summary>
        private static readonly HashSet<string> TightParenKeywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "VARCHAR2", "VARCHAR", "NVARCHAR2", "CHAR", "NCHAR", "NUMBER", "DECIMAL", "NUMERIC", "FLOAT", "TIMESTAMP",
            "INTERVAL", "RAW", "BLOB", "CLOB", "INT", "INTEGER", "SMALLINT"
        };

        // ALTER TABLE の ADD 句の状態を解除するキーワード。
        private static readonly HashSet<string> AddListBlockers = AddBlockers.Combine();

        // ===============================================================
        // Oracle 専用エミッタ。1 パスでトークンを走査しながら出力バッファを組み立てる。
        // ===============================================================
        private sealed class BlockEmitter
        {
            private readonly FormatOptions _options;
            private readonly StringBuilder _sb;
            /// <summary>
            /// One indentation step; an IndentSize of zero or less falls back to four spaces.
            /// </summary>
            private readonly string _indentUnit;

            /// <summary>
            /// Current indentation level in steps. Statement-level keywords and terminators reset
            /// it to _blockDepth, column lists and BEGIN raise it, and END and ')' of a column list
            /// lower it, never below zero.
            /// </summary>
            private int _indent;
            /// <summary>
            /// Most line-breaking rules require this to be zero, so keywords inside parentheses,
            /// such as a subquery's FROM, are written inline.
            /// </summary>
            private int _parenDepth;
            /// <summary>
            /// True right after a line break, or after WriteIndent wrote nothing; while true, no
            /// separating space is written.
            /// </summary>
            private bool _atLineStart;
            /// <summary>
            /// Set by SELECT, SET and VALUES so that commas at paren depth 0 break the line; other
            /// clause keywords and terminators clear it.
            /// </summary>
            private bool _breakOnComma;
            /// <summary>
            /// Last non-whitespace token passed to EmitToken; _hasPrev stays false until the first
            /// one, so the output never starts with a space.
            /// </summary>
            private OracleToken _prev;
            private bool _hasPrev;
            /// <summary>
            /// One entry per open '('; the top entry decides whether a comma breaks and whether ')'
            /// closes a column list.
            /// </summary>
            private readonly Stack<ParenKind> _parenStack;

            // PL/SQL のブロック深さ (BEGIN で増加し END で減少)。ブロック本体の各文を縦並びにするため、
            // BEGIN と END のインデントを別に管理する。
            private int _blockDepth;

            // CASE 式の入れ子深度。CASE で増加し、対応する END で減少する。
            // END をブロック終端と誤分類しないように使用する。
            private int _caseDepth;

            // END CASE の CASE を新たな CASE 式として数えないためのフラグ。
            private bool _skipNextCase;

            // CREATE TABLE の直後の最初の括弧を列リストとして扱うための状態。
            // _lastDdlVerb は直前の CREATE / ALTER を保持し、TABLE で消費される。
            private bool _pendingColumnListParen;
            private string _lastDdlVerb;

            // ALTER TABLE 内の ADD / ADD COLUMN の直後の括弧を列リストとして扱うための状態。
            private bool _inAlterTable;
            /// <summary>
            /// ADD sets AfterAdd and ADD COLUMN sets AfterAddColumn; any value other than None
            /// makes the next outermost '(' a column list.
            /// </summary>
            private AddState _addState;

            // BETWEEN <elem> AND <elem> の AND を分類するための 1 トークン先読みフラグ。
            private bool _betweenPending;

            // MERGE ... USING (...) ON (...) WHEN MATCHED THEN ... WHEN NOT MATCHED THEN ...
            // の WHEN キーワードを改行扱いとする状態。括弧内のテーブル参照 / 条件式と区別する。
            private bool _inMerge;

            // 属性指示子 % (%TYPE, %ROWTYPE, %FOUND, ...) の直後のトークンを空白なしで接続する状態。
            private bool _glueNext;

            // GRANT / REVOKE 文の中でトップレベル句キーワード (UPDATE / DELETE 等) を
            // 文中扱いにするための状態フラグ
            private bool _inGrant;

            public BlockEmitter(FormatOptions options)
            {
                _options = options;
                int size = options.IndentSize > 0 ? options.IndentSize : 4;
                _indentUnit = new string(' ', size);
                _sb = new StringBuilder();
                _atLineStart = true;
                _parenStack = new Stack<ParenKind>();
            }

            /// <summary>
            /// Whitespace tokens are dropped because the emitter decides all spacing itself; the
            /// loop stops at EndOfFile.
            /// </summary>
            public string Emit(IList<OracleToken> tokens)
            {
                for (int i = 0; i < tokens.Count; i++)
                {
                    OracleToken t = tokens[i];
                    if (t.Kind == OracleTokenKind.Whitespace) continue;
                    if (t.Kind == OracleTokenKind.EndOfFile) break;
                    EmitToken(t, tokens, i);
                }
                // Trailing spaces and line breaks are trimmed and exactly one line break is
                // appended, so the output ends with a single newline.
                return _sb.ToString().TrimEnd() + Environment.NewLine;
            }

            /// <summary>
            /// Keywords are cased by option. So is an identifier right after an attribute '%', so
            /// with Upper an identifier such as found in "cur%found" becomes FOUND.
            /// </summary>
            private void EmitToken(OracleToken t, IList<OracleToken> all, int idx)
            {
                string text = t.Text;
                if (t.Kind == OracleTokenKind.Keyword)
                {
                    text = ApplyKeywordCase(t.Text, _options);
                }
                else if (_glueNext && t.Kind == OracleTokenKind.Identifier)
                {
                    text = ApplyKeywordCase(t.Text, _options);
                }

                // CASE is counted for both keyword and identifier kinds before dispatch. For "CASE
                // ... END CASE", the first CASE raises the depth to 1. END then lowers it to 0 and
                // sets _skipNextCase. The trailing CASE clears the flag without counting a new
                // expression.
                if (IsWord(t) && string.Equals(t.Text, "CASE", StringComparison.OrdinalIgnoreCase))
                {
                    if (!_skipNextCase)
                    {
                        _caseDepth++;
                    }
                    else
                    {
                        _skipNextCase = false;
                    }
                }

                // All kinds other than those listed, such as identifiers and literals, are written
                // as inline words.
                switch (t.Kind)
                {
                    case OracleTokenKind.Punctuation:
                        EmitPunctuation(t, text);
                        break;
                    case OracleTokenKind.Operator:
                        EmitOperator(t, text, IsAttributeIndicator(all, idx));
                        break;
                    case OracleTokenKind.Keyword:
                        EmitKeyword(t, text, all, idx);
                        break;
                    case OracleTokenKind.LineComment:
                    case OracleTokenKind.BlockComment:
                        EmitComment(t, text);
                        break;
                    case OracleTokenKind.SqlPlusCommand:
                        EmitSqlPlusCommand(text);
                        break;
                    default:
                        EmitWord(t, text);
                        break;
                }

                // Computed after the token is written, so it affects only the next token's spacing
                // through EmitSpace and EmitSpaceIfNeeded.
                _glueNext = t.Kind == OracleTokenKind.Operator && IsAttributeIndicator(all, idx);
                _prev = t;
                _hasPrev = true;
            }

            // SQL*Plus コマンドは文ではないため、ブロック深さと CASE 深度をリセットしてから
            // SQL 文の終端と同じく処理する。
            private void EmitSqlPlusCommand(string text)
            {
                // The command starts on its own line. Resetting block and CASE depth makes
                // EmitStatementTerminator drop the indentation to zero, even after unbalanced
                // BEGIN/END or CASE.
                NewLineIfNotEmpty();
                _blockDepth = 0;
                _caseDepth = 0;
                _skipNextCase = false;
                EmitStatementTerminator(text);
            }

            private void EmitPunctuation(OracleToken t, string text)
            {
                switch (text)
                {
                    case "(":
                        EmitOpenParen();
                        break;
                    case ")":
                        EmitCloseParen();
                        break;
                    case ",":
                        // A comma never gets a space before it.
                        _sb.Append(',');
                        _atLineStart = false;
                        if (ShouldBreakAfterComma())
                        {
                            // The next item goes on a new line, one extra level deep. Inside a
                            // column list no extra level is added, because the '(' already raised
                            // _indent.
                            NewLine();
                            bool parentIsColumnList = _parenStack.Count > 0 && _parenStack.Peek() == ParenKind.ColumnList;
                            WriteIndent(parentIsColumnList ? 0 : 1);
                        }
                        // In ALTER TABLE, a top-level comma ends the ADD context, so a later '('
                        // is not taken as a column list.
                        if (_inAlterTable && _addState != AddState.None && _parenDepth == 0)
                        {
                            _addState = AddState.None;
                        }
                        break;
                    case ";":
                        EmitStatementTerminator(";");
                        break;
                    default:
                        // 角括弧 / 波括弧などはそのまま出力する。
                        _sb.Append(text);
                        _atLineStart = false;
                        break;
                }
            }

            private void EmitOpenParen()
            {
                // Classification order matters. A pending CREATE TABLE list wins, but only for the
                // outermost '('; then a call-like previous token; then ALTER TABLE ADD; else
                // generic. In "CREATE TABLE t (id NUMBER(10))", the first '(' becomes ColumnList
                // and the one after NUMBER becomes Function.
                ParenKind kind;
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

                // A call paren is glued to its name; other parens get a space unless EmitSpace
                // finds a line start, a space or '(' before them.
                if (kind == ParenKind.Function)
                {
                    _sb.Append('(');
                }
                else
                {
                    if (_hasPrev) EmitSpace();
                    _sb.Append('(');
                }
                _atLineStart = false;
                _parenStack.Push(kind);
                _parenDepth++;

                // A column list opens an indented block with its first item on the next line;
                // commas inside it break through the ColumnList check in ShouldBreakAfterComma, so
                // _breakOnComma is cleared.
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
                // An unmatched ')' with an empty stack is treated as Generic.
                ParenKind kind = _parenStack.Count > 0 ? _parenStack.Pop() : ParenKind.Generic;
                // Closing a column list lowers the indent and puts ')' on its own line at the
                // outer level. "CREATE TABLE t (id NUMBER(10), n INT)" thus becomes CREATE TABLE t
                // (, then "    id NUMBER(10),", then "    n INT", then ")".
                if (kind == ParenKind.ColumnList)
                {
                    if (_indent > 0) _indent--;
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
                // Depth is tracked apart from the stack and clamped at zero, so extra ')' tokens
                // cannot make it negative.
                if (_parenDepth > 0) _parenDepth--;
            }

            /// <summary>
            /// Breaks after a comma at paren depth 0 in a SELECT, SET or VALUES clause, or directly
            /// inside a column list; commas in calls and other parens stay inline.
            /// </summary>
            private bool ShouldBreakAfterComma()
            {
                if (_breakOnComma && _parenDepth == 0) return true;
                if (_parenStack.Count > 0 && _parenStack.Peek() == ParenKind.ColumnList) return true;
                return false;
            }

            /// <summary>
            /// Resets all per-statement context and returns the indent to the block depth, so
            /// statements inside BEGIN ... END stay indented. _blockDepth and _caseDepth are left
            /// alone because they span statements.
            /// </summary>
            private void EmitStatementTerminator(string text)
            {
                _sb.Append(text);
                _breakOnComma = false;
                _indent = _blockDepth;
                _pendingColumnListParen = false;
                _lastDdlVerb = null;
                _inAlterTable = false;
                _addState = AddState.None;
                _inMerge = false;
                _inGrant = false;
                _parenStack.Clear();
                _parenDepth = 0;
                _betweenPending = false;
                NewLine();
            }

            /// <summary>
            /// Member access, JSON arrows, the (+) outer-join marker, '..' and an attribute '%' are
            /// written with no space before them; other operators get one from EmitSpaceIfNeeded.
            /// No operator writes a space after itself, so "x=1" becomes "x = 1" through the next
            /// token's own spacing, while "a.b" stays glued.
            /// </summary>
            private void EmitOperator(OracleToken t, string text, bool isAttribute)
            {
                bool glue = text == "." || text == "->" || text == "->>" || text == "(+)" || text == ".."
                    || isAttribute;
                if (_hasPrev && !glue)
                {
                    EmitSpaceIfNeeded();
                }
                _sb.Append(text);
                _atLineStart = false;
            }

            /// <summary>
            /// The rules below run in a fixed order and the first match returns. Reordering changes
            /// results: for example, the BETWEEN check must see AND before the logical-connective
            /// rule does. A keyword that matches no rule is written inline.
            /// </summary>
            private void EmitKeyword(OracleToken t, string text, IList<OracleToken> all, int idx)
            {
                string upper = text.ToUpperInvariant();

                // TABLE consumes the remembered verb. CREATE TABLE arms the column-list paren,
                // ALTER TABLE enters ALTER TABLE mode, and any other TABLE leaves both untouched.
                if (upper == "TABLE" && _lastDdlVerb != null)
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

                // ALTER TABLE の ADD 系統: ADD / ADD COLUMN の直後の括弧を列リストとして出力する。
                if (_inAlterTable && _parenDepth == 0)
                {
                    if (upper == "ADD")
                    {
                        _addState = AddState.AfterAdd;
                    }
                    else if (upper == "COLUMN" && _addState == AddState.AfterAdd)
                    {
                        _addState = AddState.AfterAddColumn;
                    }
                    else if (AddListBlockers.Contains(upper))
                    {
                        _addState = AddState.None;
                    }
                }

                // MERGE 文の WHEN キーワード追跡
                if (upper == "MERGE" && _parenDepth == 0)
                {
                    // MERGE mode lasts until the statement terminator.
                    _inMerge = true;
                }

                // GRANT / REVOKE 文中のトップレベル句キーワードは文中扱いにする
                if ((upper == "GRANT" || upper == "REVOKE") && _parenDepth == 0)
                {
                    _inGrant = true;
                }
                else if (_inGrant && TopLevel.Contains(upper))
                {
                    EmitInlineWord(text);
                    return;
                }

                // In a MERGE, each top-level WHEN starts a line one level deeper than the current
                // indent and ends comma breaking.
                if (_inMerge && upper == "WHEN" && _parenDepth == 0)
                {
                    NewLineIfNotEmpty();
                    WriteIndent(1);
                    _sb.Append(text);
                    _atLineStart = false;
                    _breakOnComma = false;
                    return;
                }

                // BETWEEN ... AND の AND を論理接続として扱わず、文中に出力する
                if (upper == "BETWEEN" && _parenDepth == 0)
                {
                    _betweenPending = true;
                }
                else if (upper == "AND" && _betweenPending && _parenDepth == 0)
                {
                    _betweenPending = false;
                    EmitInlineWord(text);
                    return;
                }

                // 直前の語から論理演算子ではないと判断できる OR は改行・縦並びにせず、
                // AndOr 位置規則より優先して文中扱いにする。
                if (upper == "OR" && _hasPrev && IsWord(_prev)
                    && ContextKeywords.NonLogicalOrPredecessors.Contains(_prev.Text))
                {
                    EmitInlineWord(text);
                    return;
                }

                if (LogicalConnectives.Contains(upper) && _parenDepth == 0)
                {
                    // Leading puts the connective at the start of a line one level deeper.
                    // Trailing leaves it at the end of the line and then breaks and indents. Any
                    // other AndOrPosition value keeps it inline with a single space.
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

                // The extra AppendLine leaves an empty line before the set operator, and the
                // indent drops back to block depth for the next query.
                if (UnionKeywords.Contains(upper) && _parenDepth == 0)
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

                if (JoinKeywords.Contains(upper) && _parenDepth == 0)
                {
                    // Only a previous Keyword-kind join word other than JOIN keeps this word on
                    // the same line: in "LEFT OUTER JOIN", LEFT opens an indented line and OUTER
                    // and JOIN follow it; a join word after JOIN opens a new line.
                    if (_hasPrev && _prev.Kind == OracleTokenKind.Keyword &&
                        JoinKeywords.Contains(_prev.Text.ToUpperInvariant()) &&
                        !string.Equals(_prev.Text, "JOIN", StringComparison.OrdinalIgnoreCase))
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

                if (CompoundLeads.Contains(upper) && _parenDepth == 0)
                {
                    // The lookahead skips only whitespace, so a comment between GROUP and BY stops
                    // the line break.
                    if (IsNextTokenBy(all, idx) || IsNextTokenWith(all, idx))
                    {
                        NewLineIfNotEmpty();
                        _indent = _blockDepth;
                        WriteIndent(0);
                        _sb.Append(text);
                        _atLineStart = false;
                        _breakOnComma = false;
                        return;
                    }
                }

                if (TopLevel.Contains(upper) && _parenDepth == 0)
                {
                    // Clearing the flag here means a '(' after a clause keyword is not taken as a
                    // CREATE TABLE column list.
                    _pendingColumnListParen = false;

                    // MERGE の WHEN 句内の UPDATE / INSERT / VALUES / SET / DELETE は
                    // 文中扱いにして WHEN 句との並びを保つ。
                    if (_inMerge)
                    {
                        // Inside MERGE these keywords stay inline, even at depth 0, so WHEN
                        // MATCHED THEN UPDATE SET remains one line.
                        if (upper == "UPDATE" || upper == "INSERT" || upper == "VALUES" || upper == "SET" || upper == "DELETE")
                        {
                            EmitInlineWord(text);
                            return;
                        }
                    }

                    // DML の UPDATE / INSERT / DELETE の直前に FOR / ON / OR / BEFORE / AFTER / OF が並ぶ場合
                    // (FOR UPDATE やトリガー定義など) は文中扱いにする。
                    if (upper == "UPDATE" || upper == "INSERT" || upper == "DELETE")
                    {
                        // For example, "SELECT ... FOR UPDATE" keeps FOR UPDATE on the current
                        // line.
                        if (_hasPrev && IsWord(_prev) && DmlContextPredecessors.Contains(_prev.Text))
                        {
                            EmitInlineWord(text);
                            return;
                        }
                    }

                    // DELETE FROM stays on one line instead of FROM opening a clause.
                    if (upper == "FROM" && _hasPrev && _prev.Kind == OracleTokenKind.Keyword
                        && string.Equals(_prev.Text, "DELETE", StringComparison.OrdinalIgnoreCase))
                    {
                        EmitSpaceIfNeeded();
                        _sb.Append(text);
                        _atLineStart = false;
                        _breakOnComma = false;
                        return;
                    }

                    // Default clause handling: new line at block indent, with comma breaking only
                    // after SELECT, SET or VALUES. "SELECT a, b FROM t" becomes "SELECT a," then "
                    // b" then "FROM t"; the first column stays on the SELECT line.
                    NewLineIfNotEmpty();
                    _indent = _blockDepth;
                    WriteIndent(0);
                    _sb.Append(text);
                    _atLineStart = false;
                    _breakOnComma = (upper == "SELECT" || upper == "SET" || upper == "VALUES");
                    return;
                }

                if (DdlVerbs.Contains(upper) && _parenDepth == 0)
                {
                    // ALTER TABLE 内の DROP / RENAME / ALTER は改行せず文中扱いにする。
                    if (_inAlterTable)
                    {
                        if (upper == "DROP" || upper == "RENAME" || upper == "ALTER")
                        {
                            EmitInlineWord(text);
                            return;
                        }
                    }

                    NewLineIfNotEmpty();
                    _indent = _blockDepth;
                    WriteIndent(0);
                    _sb.Append(text);
                    _atLineStart = false;
                    // Only CREATE and ALTER are remembered for a later TABLE; any other verb
                    // clears a stale value.
                    if (upper == "CREATE" || upper == "ALTER")
                    {
                        _lastDdlVerb = upper;
                    }
                    else
                    {
                        _lastDdlVerb = null;
                    }
                    return;
                }

                // ブロック文脈のキーワード (BEGIN / END)。
                // END CASE や END IF などの複合終端と CASE 式の END を区別する。
                if (upper == "END")
                {
                    // The lookahead skips comments and returns ";" or null when the next token is
                    // not a word.
                    string nextWord = NextWordUpper(all, idx);
                    bool compound = nextWord != null && ContextKeywords.CompoundEndQualifiers.Contains(nextWord);

                    // END CASE closes a CASE counted earlier and sets the flag so the CASE after
                    // END is not counted again; it then continues to the compound check below.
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

                    // A qualified END at depth 0 starts a line at block indent without changing
                    // _blockDepth or _indent.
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

                // BEGIN の後に TRANSACTION 等が続く場合はブロック開始として扱わず、
                // インデントを増やさない。
                if (upper == "BEGIN" && _parenDepth == 0)
                {
                    // A missing next word is looked up as an empty string. A matching follower
                    // makes BEGIN an ordinary line-starting word that opens no block.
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

                // A block BEGIN sits on its own line. Indent and block depth both rise, and the
                // line break means the body starts on the next line.
                if (upper == "BEGIN" && _parenDepth == 0)
                {
                    NewLineIfNotEmpty();
                    WriteIndent(0);
                    _sb.Append(text);
                    _indent++;
                    _blockDepth++;
                    NewLine();
                    return;
                }

                // A plain END at depth 0 lowers both counters, clamped at zero, and is written on
                // its own line at the outer indent.
                if (upper == "END" && _parenDepth == 0)
                {
                    if (_blockDepth > 0) _blockDepth--;
                    if (_indent > 0) _indent--;
                    NewLineIfNotEmpty();
                    WriteIndent(0);
                    _sb.Append(text);
                    _atLineStart = false;
                    return;
                }

                EmitInlineWord(text);
            }

            // 次の有意なトークンを大文字で返す。空白とコメントをスキップし、単語トークンでも
            // ';' でもない場合、または見つからない場合は null を返す。
            private static string NextWordUpper(IList<OracleToken> all, int idx)
            {
                for (int j = idx + 1; j < all.Count; j++)
                {
                    OracleToken n = all[j];
                    if (n.Kind == OracleTokenKind.Whitespace) continue;
                    if (n.Kind == OracleTokenKind.LineComment) continue;
                    if (n.Kind == OracleTokenKind.BlockComment) continue;
                    if (IsWord(n)) return n.Text.ToUpperInvariant();
                    if (n.Kind == OracleTokenKind.Punctuation && n.Text == ";") return ";";
                    return null;
                }
                return null;
            }

            // Keyword 種別と Identifier 種別をまとめて「単語トークン」と扱う。
            private static bool IsWord(OracleToken t)
            {
                return t.Kind == OracleTokenKind.Keyword || t.Kind == OracleTokenKind.Identifier;
            }

            /// <summary>
            /// Both lookaheads skip only whitespace, not comments, and report false at EndOfFile or
            /// when the next token is not the expected keyword.
            /// </summary>
            private static bool IsNextTokenBy(IList<OracleToken> all, int idx)
            {
                for (int j = idx + 1; j < all.Count; j++)
                {
                    OracleToken n = all[j];
                    if (n.Kind == OracleTokenKind.Whitespace) continue;
                    if (n.Kind == OracleTokenKind.EndOfFile) return false;
                    return n.Kind == OracleTokenKind.Keyword && string.Equals(n.Text, "BY", StringComparison.OrdinalIgnoreCase);
                }
                return false;
            }

            private static bool IsNextTokenWith(IList<OracleToken> all, int idx)
            {
                for (int j = idx + 1; j < all.Count; j++)
                {
                    OracleToken n = all[j];
                    if (n.Kind == OracleTokenKind.Whitespace) continue;
                    if (n.Kind == OracleTokenKind.EndOfFile) return false;
                    return n.Kind == OracleTokenKind.Keyword && string.Equals(n.Text, "WITH", StringComparison.OrdinalIgnoreCase);
                }
                return false;
            }

            private void EmitWord(OracleToken t, string text)
            {
                EmitInlineWord(text);
            }

            /// <summary>
            /// At an indented line start the indent is written first; WriteIndent then clears
            /// _atLineStart, so the space check finds the trailing indent space and adds nothing.
            /// </summary>
            private void EmitInlineWord(string text)
            {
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

            private void EmitComment(OracleToken t, string text)
            {
                // A line comment is written with the indent at line start, or after a space
                // mid-line. It always ends with a line break so the next token cannot run into it.
                if (t.Kind == OracleTokenKind.LineComment)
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

                // A block comment stays inline, separated by a space from earlier text.
                if (_hasPrev && !_atLineStart) EmitSpace();
                _sb.Append(text);
                _atLineStart = false;
            }

            /// <summary>
            /// Skips the space at line start, after an attribute '%', and when the buffer already
            /// ends with whitespace, '(', '.', '-&gt;' or '-&gt;&gt;'; "f(x)" and "a.b" therefore
            /// stay tight.
            /// </summary>
            private void EmitSpaceIfNeeded()
            {
                if (_atLineStart) return;
                // 属性指示子 % の直後は先行する空白を付与しない。
                if (_glueNext) return;
                if (_sb.Length > 0)
                {
                    char last = _sb[_sb.Length - 1];
                    if (last == ' ' || last == '\t' || last == '\n' || last == '(' || last == '.') return;
                    if (last == '>')
                    {
                        if (_sb.Length >= 2 && _sb[_sb.Length - 2] == '-') return;
                        if (_sb.Length >= 3 && _sb[_sb.Length - 2] == '>' && _sb[_sb.Length - 3] == '-') return;
                    }
                }
                _sb.Append(' ');
            }

            /// <summary>
            /// Lighter check used before non-call parens and comments; it looks only for a trailing
            /// space or '('.
            /// </summary>
            private void EmitSpace()
            {
                if (_atLineStart) return;
                if (_glueNext) return;
                if (_sb.Length > 0 && (_sb[_sb.Length - 1] == ' ' || _sb[_sb.Length - 1] == '(')) return;
                _sb.Append(' ');
            }

            private void NewLine()
            {
                _sb.AppendLine();
                _atLineStart = true;
            }

            /// <summary>
            /// Avoids a blank first line and doubled breaks; on an empty buffer it only marks the
            /// line start.
            /// </summary>
            private void NewLineIfNotEmpty()
            {
                if (_sb.Length == 0)
                {
                    _atLineStart = true;
                    return;
                }
                if (!_atLineStart) NewLine();
            }

            /// <summary>
            /// Writes _indent plus extraDepth steps, e.g. _indent 1 and extra 1 with IndentSize 4
            /// gives eight spaces. _atLineStart stays true only when nothing was written, so an
            /// indented position counts as mid-line.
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
            /// A keyword opens a call when OracleKeywords.IsFunction or TightParenKeywords knows
            /// it. An identifier counts only if IsFunction knows it, so other names get a Generic
            /// paren with a space before it.
            /// </summary>
            private static bool IsFunctionCallOpen(OracleToken prev)
            {
                if (prev.Kind == OracleTokenKind.Keyword)
                {
                    if (OracleKeywords.IsFunction(prev.Text)) return true;
                    if (TightParenKeywords.Contains(prev.Text)) return true;
                    return false;
                }
                return prev.Kind == OracleTokenKind.Identifier && OracleKeywords.IsFunction(prev.Text);
            }
        }
        // ===============================================================
        // 「1 行整形」では各トークンを改行せずに空白で繋ぐ単純なエミッタを用いる。
        // ===============================================================
        private sealed class OneLineEmitter
        {
            private readonly FormatOptions _options;
            private OracleToken _prev;
            private bool _hasPrev;
            private readonly StringBuilder _sb;

            public OneLineEmitter(FormatOptions options)
            {
                _options = options;
                _sb = new StringBuilder();
            }

            /// <summary>
            /// Joins tokens with single spaces where NeedsSpaceBetween allows; block comments pass
            /// through unchanged.
            /// </summary>
            public string Emit(IList<OracleToken> tokens)
            {
                // 属性指示子 % の状態を保持する。
                // IsAttributeIndicator が true の Operator (% 等) を次の Identifier に空白が挿入されないようにする。
                bool glueNext = false;
                for (int i = 0; i < tokens.Count; i++)
                {
                    OracleToken t = tokens[i];
                    if (t.Kind == OracleTokenKind.Whitespace) continue;
                    if (t.Kind == OracleTokenKind.EndOfFile) break;

                    string text = t.Text;
                    if (t.Kind == OracleTokenKind.LineComment)
                    {
                        if (!text.StartsWith("--+", StringComparison.Ordinal) || text.Contains("*/"))
                        {
                            continue;
                        }
                        text = "/*+" + text.Substring(3).TrimEnd() + " */";
                    }

                    // A SQL*Plus command is put on its own line, with trailing spaces trimmed
                    // first and a break after it. Clearing _hasPrev keeps the next token from
                    // getting a leading space.
                    if (t.Kind == OracleTokenKind.SqlPlusCommand)
                    {
                        while (_sb.Length > 0 && _sb[_sb.Length - 1] == ' ')
                        {
                            _sb.Length--;
                        }
                        if (_sb.Length > 0 && _sb[_sb.Length - 1] != '\n')
                        {
                            _sb.AppendLine();
                        }
                        _sb.Append(text);
                        _sb.AppendLine();
                        _prev = t;
                        _hasPrev = false;
                        glueNext = false;
                        continue;
                    }

                    // The attribute '%' gets no space before it, and through glueNext the word
                    // after it gets none either.
                    bool isAttr = IsAttributeIndicator(tokens, i);

                    if (t.Kind == OracleTokenKind.Keyword
                        || (glueNext && t.Kind == OracleTokenKind.Identifier))
                    {
                        text = ApplyKeywordCase(t.Text, _options);
                    }

                    // glueNext が true の場合は、直前の Operator (%) と次の letter token の間に空白を付与しない。
                    bool needsSpace = _hasPrev && !isAttr && !glueNext && NeedsSpaceBetween(_prev, t);
                    if (needsSpace)
                    {
                        _sb.Append(' ');
                    }
                    _sb.Append(text);

                    glueNext = isAttr;
                    _prev = t;
                    _hasPrev = true;
                }
                // Trim removes outer whitespace, including the break after a final SQL*Plus
                // command, so unlike the block emitter there is no trailing newline.
                return _sb.ToString().Trim();
            }

            /// <summary>
            /// Rules are checked in order. Nothing goes after an opening bracket or before ')', ','
            /// or ';', and a space always follows ',' or ';'. '(' is glued after an identifier, a
            /// quoted identifier or a function keyword, so "IN (" keeps its space. '.', '-&gt;',
            /// '-&gt;&gt;' and '..' are glued on both sides.
            /// </summary>
            private static bool NeedsSpaceBetween(OracleToken prev, OracleToken curr)
            {
                if (prev.Kind == OracleTokenKind.Punctuation &&
                    (prev.Text == "(" || prev.Text == "[" || prev.Text == "{")) return false;
                if (prev.Kind == OracleTokenKind.Punctuation && (prev.Text == "," || prev.Text == ";")) return true;
                if (curr.Kind == OracleTokenKind.Punctuation)
                {
                    if (curr.Text == "(")
                    {
                        if (prev.Kind == OracleTokenKind.Identifier) return false;
                        if (prev.Kind == OracleTokenKind.QuotedIdentifier) return false;
                        if (prev.Kind == OracleTokenKind.Keyword && OracleKeywords.IsFunction(prev.Text)) return false;
                        return true;
                    }
                    if (curr.Text == ")") return false;
                    if (curr.Text == "," || curr.Text == ";") return false;
                }
                if (prev.Kind == OracleTokenKind.Operator && (prev.Text == "." || prev.Text == "->" || prev.Text == "->>" || prev.Text == "..")) return false;
                if (curr.Kind == OracleTokenKind.Operator && (curr.Text == "." || curr.Text == "->" || curr.Text == "->>" || curr.Text == "..")) return false;
                return true;
            }
        }
    }
}
