namespace SQLBeauty.Core;

/// <summary>
/// Output indent unit character. Exposed on the public API.
/// </summary>
public enum IndentChar
{
    /// <summary>
    /// Member zero, so an unset IndentChar defaults to Space.
    /// </summary>
    Space,
    Tab,
}

/// <summary>
/// How a keyword (or special token) is cased/normalized when the engine has a known appearance to
/// compare against. <see cref="Upper"/>, <see cref="Lower"/>, and <see cref="Preserve"/> are
/// self-explanatory.
/// </summary>
public enum KeywordCaseOption
{
    /// <summary>
    /// Member zero, so an unset KeywordCaseOption defaults to Upper.
    /// </summary>
    Upper,
    Lower,
    Preserve
}
