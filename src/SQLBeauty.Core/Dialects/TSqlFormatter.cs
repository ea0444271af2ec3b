/*
 * Formats T-SQL through ScriptDom, with Format and OneLine both delegating to Run. Run rejects
 * null arguments, returns blank input unchanged as a success, and otherwise parses the whole
 * script. It regenerates tokens only when the parse produced no errors, optionally restores the
 * input's keyword spelling, and joins the tokens either as generated or flattened to one line.
 * Whenever parsing or generation fails, the original input is returned with Success false and
 * Errors filled in, and Duration is set on every path that returns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SQLBeauty.Core.Dialects
{
    /// <summary>
    /// T-SQL formatter on Microsoft.SqlServer.TransactSql.ScriptDom: <see cref="TSql170Parser"/>
    /// parses the script and <see cref="Sql170ScriptGenerator"/> writes it back out. Options that
    /// ScriptDom has no setting for (IndentChar, FunctionCase, CommaPosition, AndOrPosition,
    /// ExpandBetween, ExpandCase, MaxLineWidth) are not applied.
    /// </summary>
    public sealed class TSqlFormatter : IDialectFormatter
    {
        public string DialectName => "T-SQL";

        public FormatResult Format(string input, FormatOptions options)
        {
            return Run(input, options, oneLine: false);
        }

        public FormatResult OneLine(string input, FormatOptions options)
        {
            return Run(input, options, oneLine: true);
        }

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

            // The timing covers parsing, generation and joining, but not the null checks.
            var stopwatch = Stopwatch.StartNew();
            var result = new FormatResult
            {
                FormattedSql = input,
                Success = false,
            };

            // Blank input is never parsed and is returned exactly as given, including its
            // whitespace.
            if (string.IsNullOrWhiteSpace(input))
            {
                result.Success = true;
                stopwatch.Stop();
                result.Duration = stopwatch.Elapsed;
                return result;
            }

            try
            {
                // The true argument starts the parser with QUOTED_IDENTIFIER on.
                var parser = new TSql170Parser(true);
                TSqlFragment fragment;
                using (var reader = new StringReader(input))
                {
                    fragment = parser.Parse(reader, out IList<ParseError> errors);
                    foreach (var error in errors)
                    {
                        result.Errors.Add(new ParseErrorInfo
                        {
                            Message = error.Message,
                            Line = error.Line,
                            Column = error.Column,
                            Number = error.Number,
                        });
                    }
                }

                // If any parse error exists, no tokens are generated, and FormattedSql keeps the
                // original input with Success still false.
                if (result.Errors.Count == 0)
                {
                    var tokens = new Sql170ScriptGenerator(CreateGeneratorOptions(options)).GenerateTokens(fragment);
                    // For Preserve, CreateGeneratorOptions asks the generator for upper case, and
                    // this step then restores the input's spellings.
                    if (options.KeywordCase == KeywordCaseOption.Preserve)
                    {
                        PreserveKeywordSpelling(fragment.ScriptTokenStream, tokens);
                    }

                    result.FormattedSql = oneLine ? JoinOneLine(tokens) : Join(tokens);
                    result.Success = true;
                }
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

            stopwatch.Stop();
            result.Duration = stopwatch.Elapsed;
            return result;
        }

        private static SqlScriptGeneratorOptions CreateGeneratorOptions(FormatOptions options)
        {
            // Every KeywordCase except Lower, Preserve included, maps to Uppercase; comments are
            // always kept.
            return new SqlScriptGeneratorOptions
            {
                IndentationSize = options.IndentSize,
                KeywordCasing = options.KeywordCase == KeywordCaseOption.Lower ? KeywordCasing.Lowercase : KeywordCasing.Uppercase,
                AsKeywordOnOwnLine = options.AsOnNewLine,
                NewLineBeforeJoinClause = options.JoinOnNewLine,
                MultilineInValuesList = options.ExpandInList,
                PreserveComments = true,
            };
        }

        /// <summary>
        /// Gives each keyword of the output the spelling that keyword first had in the input;
        /// keywords the input never wrote keep the generator's upper case.
        /// </summary>
        private static void PreserveKeywordSpelling(IList<TSqlParserToken> input, IList<TSqlParserToken> output)
        {
            // Keys compare case-insensitively and the first spelling wins: for input "Select ...
            // SELECT", every SELECT in the output becomes "Select".
            var spellings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var token in input)
            {
                if (token.IsKeyword() && !spellings.ContainsKey(token.Text))
                {
                    spellings.Add(token.Text, token.Text);
                }
            }

            foreach (var token in output)
            {
                if (token.IsKeyword() && spellings.TryGetValue(token.Text, out string spelling))
                {
                    token.Text = spelling;
                }
            }
        }

        /// <summary>
        /// The generated tokens include whitespace and newlines, so plain concatenation reproduces
        /// the generator's layout.
        /// </summary>
        private static string Join(IList<TSqlParserToken> tokens)
        {
            var sb = new StringBuilder();
            foreach (var token in tokens)
            {
                sb.Append(token.Text);
            }

            return sb.ToString();
        }

        /// <summary>
        /// One line: white space and line comments between tokens become one space; a GO batch
        /// separator keeps a line of its own.
        /// </summary>
        private static string JoinOneLine(IList<TSqlParserToken> tokens)
        {
            var sb = new StringBuilder();
            var pendingSpace = false;
            foreach (var token in tokens)
            {
                // A run of whitespace and line comments collapses to one pending space. Line
                // comments are dropped, because a "--" left inline would comment out everything
                // after it; whitespace before the first token adds nothing.
                if (token.TokenType == TSqlTokenType.WhiteSpace || token.TokenType == TSqlTokenType.SingleLineComment)
                {
                    pendingSpace = sb.Length > 0;
                    continue;
                }

                if (token.TokenType == TSqlTokenType.Go)
                {
                    // "SELECT 1 GO SELECT 2" becomes "SELECT 1", a newline, "GO", a newline, then
                    // "SELECT 2".
                    if (sb.Length > 0)
                    {
                        sb.Append(Environment.NewLine);
                    }

                    sb.Append(token.Text).Append(Environment.NewLine);
                    pendingSpace = false;
                    continue;
                }

                // After a GO line the last character is '\n', so the next statement does not start
                // with a space.
                if (pendingSpace && sb.Length > 0 && sb[sb.Length - 1] != '\n')
                {
                    sb.Append(' ');
                }

                pendingSpace = false;
                sb.Append(token.Text);
            }

            // TrimEnd removes the newline left after a trailing GO.
            return sb.ToString().TrimEnd();
        }
    }
}
