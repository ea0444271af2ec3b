namespace SQLBeauty.Core.Dialects.Oracle;

/// <summary>
/// Token kinds produced by <see cref="OracleTokenizer"/>.
///
/// <see cref="QQuoteString"/> covers Oracle's <c>q'[...]'</c> alternative-quoting form, where
/// the opening delimiter (<c>[</c>, <c>(</c>, <c>{</c>, <c>&lt;</c>, or any other character)
/// is followed by the body and closed by the matching delimiter.
/// </summary>
public enum OracleTokenKind
{
    Unknown = 0,
    Whitespace,
    LineComment,
    BlockComment,
    /// <summary>Oracle reserved + non-reserved word; the printer applies the case mode.</summary>
    Keyword,
    /// <summary>
    /// Unquoted, so Oracle folds it to upper case, unlike the case-preserving QuotedIdentifier
    /// below.
    /// </summary>
    Identifier,
    /// <summary><c>"quoted"</c> form.</summary>
    QuotedIdentifier,
    /// <summary><c>'single-quoted'</c> literal with <c>''</c> as the only escape.</summary>
    StringLiteral,
    /// <summary>Oracle alternative quoting: <c>q'[ ... ]'</c>, <c>q'{ ... }'</c>, <c>q'&lt; ... &gt;'</c>, etc.</summary>
    QQuoteString,
    Number,
    /// <summary>Substitution: <c>&amp;name</c>, <c>&amp;&amp;name</c>.</summary>
    Variable,
    Punctuation,
    Operator,
    /// <summary>Block label: <c>&lt;&lt;label&gt;&gt;</c>.</summary>
    Label,
    /// <summary>SQL*Plus directive (<c>SET</c>, <c>PROMPT</c>, <c>SHOW</c>, <c>DESC</c>, <c>VARIABLE</c>, ...).</summary>
    SqlPlusCommand,
    /// <summary>
    /// Values are implicit, so inserting a member above here renumbers every later kind; append new
    /// kinds just before EndOfFile.
    /// </summary>
    EndOfFile,
}
