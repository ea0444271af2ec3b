/*
 * Renders the token list as a single line for OneLine. Whitespace tokens are dropped and spacing
 * is rebuilt by NeedsSpaceBetween, which looks only at the previous and current token. Line
 * comments are dropped, while block comments stay inline. psql meta-commands, COPY data and
 * continued string literals are the only tokens that introduce line breaks. A verbatim token also
 * makes the next token start a new line.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SQLBeauty.Core.Dialects.Formatting;
using SQLBeauty.Core.Dialects.PostgreSql;

namespace SQLBeauty.Core.Dialects {
    public sealed partial class PostgreSqlFormatter {
        private sealed class OneLineEmitter {
            private readonly FormatOptions _options;
            private readonly StringBuilder _sb = new StringBuilder();
            private PostgreSqlToken _prev;
            private bool _hasPrev;

            public OneLineEmitter(FormatOptions options) {
                _options = options;
            }

            public string Emit(IList<PostgreSqlToken> tokens) {
                bool verbatimJustEmitted = false;
                // verbatimEnd shields verbatim text from the final trim, and verbatimJustEmitted
                // forces the next token onto a new line.
                int verbatimEnd = 0;

                for (int i = 0; i < tokens.Count; i++) {
                    PostgreSqlToken t = tokens[i];

                    if (t.Kind == PostgreSqlTokenKind.Whitespace) {
                        continue;
                    }

                    if (t.Kind == PostgreSqlTokenKind.EndOfFile) {
                        break;
                    }

                    // A line comment would swallow everything after it on a single line, so it is
                    // dropped.
                    if (t.Kind == PostgreSqlTokenKind.LineComment) {
                        continue;
                    }

                    if (t.Kind == PostgreSqlTokenKind.PsqlMetaCommand || t.Kind == PostgreSqlTokenKind.CopyData) {
                        // Verbatim text starts on a fresh line unless the output is empty or
                        // already ends with a newline.
                        if (_sb.Length > 0 && _sb[_sb.Length - 1] != '\n') {
                            _sb.Append(Environment.NewLine);
                        }

                        _sb.Append(t.Text);
                        verbatimEnd = _sb.Length;
                        verbatimJustEmitted = true;
                        _prev = t;
                        _hasPrev = true;
                        continue;
                    }

                    string text = t.Text;

                    if (t.Kind == PostgreSqlTokenKind.Keyword) {
                        text = ApplyKeywordCase(t.Text, _options);
                    }

                    // After verbatim text, or before a literal that continues the previous one, a
                    // line break replaces the space. This keeps the newline PostgreSQL requires
                    // between concatenated literals.
                    if (verbatimJustEmitted || (t.Kind == PostgreSqlTokenKind.StringLiteral && IsStringContinuation(tokens, i))) {
                        if (_sb.Length > 0) {
                            _sb.Append(Environment.NewLine);
                        }

                        verbatimJustEmitted = false;
                    }
                    else if (_hasPrev && NeedsSpaceBetween(_prev, t)) {
                        _sb.Append(' ');
                    }

                    _sb.Append(text);
                    _prev = t;
                    _hasPrev = true;
                }

                // Trailing whitespace past the verbatim text is trimmed first, then any leading
                // whitespace.
                return TrimEndKeeping(_sb, verbatimEnd).TrimStart();
            }

            /// <summary>
            /// Rules are checked in order: no space after an opening bracket; a space after ',' or
            /// ';'; none before closing brackets, ',' or ';'; none around tight operators;
            /// otherwise one space. If f is an identifier, f ( a , b ) becomes f(a, b).
            /// </summary>
            private static bool NeedsSpaceBetween(PostgreSqlToken prev, PostgreSqlToken curr) {
                if (prev.Kind == PostgreSqlTokenKind.Punctuation) {
                    if (prev.Text == "(" || prev.Text == "[" || prev.Text == "{") {
                        return false;
                    }

                    if (prev.Text == "," || prev.Text == ";") {
                        return true;
                    }
                }

                if (curr.Kind == PostgreSqlTokenKind.Punctuation) {
                    if (curr.Text == "(") {
                        // No space before '(' after an identifier, a quoted identifier or a
                        // function keyword, since these are taken as calls.
                        if (prev.Kind == PostgreSqlTokenKind.Identifier) {
                            return false;
                        }

                        if (prev.Kind == PostgreSqlTokenKind.QuotedIdentifier) {
                            return false;
                        }

                        if (prev.Kind == PostgreSqlTokenKind.Keyword && PostgreSqlKeywords.IsFunction(prev.Text)) {
                            return false;
                        }

                        // Any other '(' gets a space, for example after a keyword that is not a
                        // function name.
                        return true;
                    }

                    if (curr.Text == ")" || curr.Text == "]" || curr.Text == "}" || curr.Text == "," || curr.Text == ";") {
                        return false;
                    }
                }

                if (prev.Kind == PostgreSqlTokenKind.Operator && IsTightOperator(prev.Text)) {
                    return false;
                }

                if (curr.Kind == PostgreSqlTokenKind.Operator && IsTightOperator(curr.Text)) {
                    return false;
                }

                return true;
            }
        }
    }
}
