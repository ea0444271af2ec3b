/*
 * Stands in for a dialect that has no real formatter. Format and OneLine both return the input
 * unchanged and mark it unsuccessful. They add one error message built from the subclass's
 * DialectName and PhaseLabel, and subclasses supply only those two strings.
 */
using System;

namespace SQLBeauty.Core.Dialects {
    /// <summary>
    /// 未対応方言向けのプレースホルダ実装の基底であり、入力 SQL を変更せずに返すことで
    /// UI の方言切替を成立させる。
    /// </summary>
    public abstract class PlaceholderFormatterBase : IDialectFormatter {
        protected PlaceholderFormatterBase() {
        }

        /// <summary>方言名（UI 表示用）。</summary>
        public abstract string DialectName { get; }

        /// <summary>本実装がいつ対応予定か等を示す短いラベル。</summary>
        protected abstract string PhaseLabel { get; }

        /// <summary>
        /// 入力をそのまま FormattedSql に格納した結果を返す。Success は false とし、
        /// 対応予定を示す説明メッセージを Errors に残す。
        /// </summary>
        public FormatResult Format(string input, FormatOptions options) {
            return CreatePlaceholderResult(input, options);
        }

        /// <summary>同上。</summary>
        public FormatResult OneLine(string input, FormatOptions options) {
            return CreatePlaceholderResult(input, options);
        }

        private FormatResult CreatePlaceholderResult(string input, FormatOptions options) {
            // Both arguments are checked even though options is never read, so a null argument
            // fails the same way it does in the PostgreSQL formatter.
            if (input == null) {
                throw new ArgumentNullException("input");
            }

            if (options == null) {
                throw new ArgumentNullException("options");
            }

            FormatResult result = new FormatResult();
            // Passing the text through keeps something to display, while Success false tells the
            // caller that nothing was formatted.
            result.FormattedSql = input;
            result.Success = false;
            result.Errors.Add(
                new ParseErrorInfo {
                    Message = DialectName + " の整形は " + PhaseLabel + " で対応予定です。今は元 SQL をそのまま表示しています。",
                    Line = 1,
                    Column = 1,
                    Number = -100
                });
            return result;
        }
    }
}
