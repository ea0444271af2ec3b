using System;
using System.Collections.Generic;

namespace SQLBeauty.Core
{
    /// <summary>
    /// Represents a parse error with location information.
    /// </summary>
    public sealed class ParseErrorInfo
    {
        public string Message { get; set; }
        public int Line { get; set; }
        public int Column { get; set; }
        public int Number { get; set; }
    }

    /// <summary>
    /// The result of a T-SQL formatting operation.
    /// </summary>
    public sealed class FormatResult
    {
        /// <summary>
        /// A new result reads as failed: Success stays false until set, and FormattedSql starts
        /// empty, not null.
        /// </summary>
        public FormatResult()
        {
            FormattedSql = string.Empty;
            Success = false;
            // Both lists start empty rather than null, so callers can enumerate or add at once.
            Errors = new List<ParseErrorInfo>();
            Warnings = new List<string>();
            Duration = TimeSpan.Zero;
        }

        /// <summary>The formatted SQL output text.</summary>
        public string FormattedSql { get; set; }

        /// <summary>True if parsing and formatting completed without critical errors.</summary>
        public bool Success { get; set; }

        /// <summary>Parse errors encountered, if any.</summary>
        public List<ParseErrorInfo> Errors { get; set; }

        /// <summary>Non-critical warnings generated during formatting.</summary>
        public List<string> Warnings { get; set; }

        /// <summary>Elapsed time for the formatting operation.</summary>
        public TimeSpan Duration { get; set; }
    }
}
