namespace SQLBeauty.Core.Dialects.SQLite;

/// <summary>
/// SQLite has surprisingly unique lexical surfaces compared to other SQL dialects:
/// <list type="bullet">
///   <item><see cref="QuotedIdentifier"/>: <c>"Identifier"</c> (allows spaces and symbols).</item>
///   <item><see cref="BracketIdentifier"/>: <c>[Legacy MS Access]</c> syntax.</item>
///   <item><see cref="BacktickIdentifier"/>: <c>`Legacy MySQL`</c> syntax.</item>
///   <item><see cref="BlobLiteral"/>: <c>X'a3b2c1'</c> binary data.</item>
/// </list>
/// </summary>
public enum SQLiteTokenKind
{
    /// <summary>
    /// Zero, so a default-initialized kind reads as Unknown.
    /// </summary>
    Unknown = 0,
    Whitespace,
    LineComment,
    BlockComment,
    Keyword,
    Identifier,
    QuotedIdentifier,
    BracketIdentifier,
    BacktickIdentifier,
    StringLiteral,
    BlobLiteral,
    Number,
    Variable,
    Punctuation,
    Operator,
    EndOfFile,
}
