namespace SQLBeauty.Core.Dialects.MySql;

/// <summary>
/// Token kinds produced by <see cref="MySqlTokenizer"/>.
///
/// The naming mirrors what a SQL Server tokenizer would emit so the overall code reads the same
/// as the T-SQL path; see <c>MySqlTokenizer</c> for the specifics of how each MySQL construct is
/// classified.
/// </summary>
public enum MySqlTokenKind
{
    /// <summary>
    /// Zero, so a default-initialized token kind reads as Unknown, never as a real lexical class.
    /// </summary>
    Unknown = 0,
    Whitespace,
    LineComment,
    BlockComment,
    Keyword,
    Identifier,
    BacktickIdentifier,
    StringLiteral,
    Number,
    Variable,
    Punctuation,
    Operator,
    DelimiterDirective,
    EndOfFile,
}
