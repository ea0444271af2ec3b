/*
 * Shared entry path and helpers of the PostgreSQL formatter. Format and OneLine both go through
 * Run, which validates its arguments and returns blank input untouched. Otherwise Run tokenizes
 * with PostgreSqlTokenizer and passes the tokens to a new BlockEmitter or OneLineEmitter, timing
 * the whole call. Keyword casing, tight-operator detection, string-continuation detection and
 * verbatim-aware trimming are static helpers shared by both emitters.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using SQLBeauty.Core.Dialects.Formatting;
using SQLBeauty.Core.Dialects.PostgreSql;

namespace SQLBeauty.Core.Dialects {
    public sealed partial class PostgreSqlFormatter {
        /// <summary>入力 SQL を複数行に整形する。</summary>
        public FormatResult Format(string input, FormatOptions options) {
            return Run(input, options, false);
        }

        /// <summary>入力 SQL を改行・インデントなしの 1 行に整形する。</summary>
        public FormatResult OneLine(string input, FormatOptions options) {
            return Run(input, options, true);
        }

        private static FormatResult Run(string input, FormatOptions options, bool oneLine) {
            if (input == null) {
                throw new ArgumentNullException("input");
            }

            if (options == null) {
                throw new ArgumentNullException("options");
            }

            Stopwatch stopwatch = Stopwatch.StartNew();
            // The result starts as a failure that holds the original text, so a path that stops
            // before formatting still returns the input.
            FormatResult result = new FormatResult();
            result.FormattedSql = input;
            result.Success = false;

            // Empty or whitespace-only input counts as success and is returned as is, without
            // tokenizing.
            if (String.IsNullOrWhiteSpace(input)) {
                result.FormattedSql = input;
                result.Success = true;
                stopwatch.Stop();
                result.Duration = stopwatch.Elapsed;
                return result;
            }

            try {
                PostgreSqlTokenizer tokenizer = new PostgreSqlTokenizer();
                IList<PostgreSqlToken> tokens = tokenizer.Tokenize(input);

                // A new emitter is created per call, because emitters keep their layout state in
                // fields.
                string formatted = oneLine
                        ? new OneLineEmitter(options).Emit(tokens)
                        : new BlockEmitter(options).Emit(tokens);

                result.FormattedSql = formatted;
                result.Success = true;
            }
            catch (Exception ex) {
                result.FormattedSql = input;
                result.Success = false;
                result.Errors.Add(new ParseErrorInfo {
                        Message = "予期せぬエラー: " + ex.Message,
                        Line = 1,
                        Column = 1,
                        Number = -1
                });
            }

            stopwatch.Stop();
            result.Duration = stopwatch.Elapsed;
            return result;
        }

        /// <summary>
        /// Upper also serves as the fallback for any option value not listed.
        /// </summary>
        private static string ApplyKeywordCase(string text, FormatOptions options) {
            switch (options.KeywordCase) {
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
        /// These operators take no spaces on either side, for example a.b, x::int and
        /// doc-&gt;&gt;'k'.
        /// </summary>
        private static bool IsTightOperator(string text) {
            return text == "." ||
                    text == "::" ||
                    text == "->" ||
                    text == "->>" ||
                    text == "#>" ||
                    text == "#>>";
        }

        /// <summary>
        /// Walks backwards, ignoring whitespace and line comments, looking for a string literal
        /// with a newline in between. So 'a' newline 'b' is a continuation, but 'a' 'b' on one line
        /// is not.
        /// </summary>
        private static bool IsStringContinuation(IList<PostgreSqlToken> tokens, int idx) {
            bool sawNewline = false;

            for (int i = idx - 1; i >= 0; i--) {
                PostgreSqlToken t = tokens[i];
                switch (t.Kind) {
                    case PostgreSqlTokenKind.Whitespace:
                        if (t.Text.IndexOf('\n') >= 0) {
                            sawNewline = true;
                        }
                        continue;
                    case PostgreSqlTokenKind.LineComment:
                        continue;
                    case PostgreSqlTokenKind.StringLiteral:
                        return sawNewline;
                    default:
                        return false;
                }
            }

            return false;
        }

        // keepLength より後ろの末尾空白だけを刈り、verbatim トークン（COPY FROM STDIN のデータ or psql メタコマンド）の行には触らない
        private static string TrimEndKeeping(StringBuilder sb, int keepLength) {
            int length = sb.Length;

            // With keepLength 0, 'x;' followed by a newline becomes 'x;'. Characters at or before
            // keepLength are never removed.
            while (length > keepLength && Char.IsWhiteSpace(sb[length - 1])) {
                length--;
            }

            return sb.ToString(0, length);
        }
    }
}
