namespace SQLBeauty.Core;

/// <summary>
/// One token-based formatter per dialect. Keeping the surface area this small lets the UI swap
/// formatters when the user changes the dialect without the host having to know the specifics.
/// </summary>
public interface IDialectFormatter
{
    /// <summary>Name of the dialect this formatter handles.</summary>
    string DialectName { get; }

    FormatResult Format(string input, FormatOptions options);
    /// <summary>
    /// Same signature as Format, so callers can switch between the two modes with no other change.
    /// </summary>
    FormatResult OneLine(string input, FormatOptions options);
}
