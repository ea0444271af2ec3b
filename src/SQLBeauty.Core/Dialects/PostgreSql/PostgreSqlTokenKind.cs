namespace SQLBeauty.Core.Dialects.PostgreSql;

/// <summary>
/// Token kinds produced by <see cref="PostgreSqlTokenizer"/>. PostgreSQL has a few
/// lexical surfaces that don't have an SQL-Server counterpart:
///
/// <list type="bullet">
///   <item><see cref="QuotedIdentifier"/>: <c>"Quoted Identifier"</c> (case-preserved).</item>
///   <item><see cref="DollarQuotedString"/>: <c>$$body$$</c> or <c>$tag$body$tag$</c>; the body
///         is opaque (can contain anything, including apostrophes).</item>
///   <item><see cref="PsqlMetaCommand"/>: a top-level <c>\copy ...</c>, <c>\i ...</c>, etc. line.</item>
/// </list>
/// </summary>
public enum PostgreSqlTokenKind
{
    /// <summary>
    /// Zero, so a default-initialized kind means the token was never classified.
    /// </summary>
    Unknown = 0,
    Whitespace,
    LineComment,
    BlockComment,
    /// <summary>Recognized PostgreSQL keyword.</summary>
    Keyword,
    /// <summary>Unquoted bare identifier.</summary>
    Identifier,
    /// <summary>Double-quoted identifier (case-sensitive in PostgreSQL).</summary>
    QuotedIdentifier,
    /// <summary>Single-quoted <c>'literal'</c>; <c>''</c> is the only escape.</summary>
    StringLiteral,
    /// <summary>Dollar-quoted string: <c>$$...$$</c> or <c>$tag$...$tag$</c>.</summary>
    DollarQuotedString,
    Number,
    /// <summary>Bind variable: <c>:name</c>, <c>:'literal'</c>, <c>:"ident"</c>.</summary>
    Variable,
    /// <summary>Leading-backslash meta command on its own line (<c>\copy</c>, <c>\d</c>, <c>\i</c>...).</summary>
    PsqlMetaCommand,
    /// <summary>Opaque token for a <c>COPY ... FROM stdin</c> data block.</summary>
    CopyData,
    Punctuation,
    /// <summary>Operators including <c>::</c> cast, <c>-&gt;&gt;</c>, jsonb containment, etc.</summary>
    Operator,
    /// <summary>
    /// Values are implicit; adding a member anywhere but the end shifts the number of every later
    /// kind.
    /// </summary>
    EndOfFile,
}
