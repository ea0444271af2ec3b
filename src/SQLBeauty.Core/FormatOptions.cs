namespace SQLBeauty.Core
{
    /// <summary>
    /// Configuration options that control the T-SQL formatting behavior.
    /// </summary>
    public sealed class FormatOptions
    {
        /// <summary>
        /// Defaults: four spaces per level, upper-case keywords, function names as written,
        /// trailing commas, leading AND/OR, JOIN on its own line, CASE expanded, IN and BETWEEN
        /// inline.
        /// </summary>
        public FormatOptions()
        {
            IndentChar = IndentChar.Space;
            // Counted in IndentChar units, so 4 with Tab means four tab characters per level.
            IndentSize = 4;
            KeywordCase = KeywordCaseOption.Upper;
            FunctionCase = KeywordCaseOption.Preserve;
            CommaPosition = CommaPosition.Trailing;
            AndOrPosition = AndOrPosition.Leading;
            AsOnNewLine = false;
            JoinOnNewLine = true;
            ExpandInList = false;
            ExpandBetween = false;
            ExpandCase = true;
            // Nothing here rejects zero or negative values for this or IndentSize.
            MaxLineWidth = 100;
        }

        /// <summary>Whether to use spaces or tabs for indentation.</summary>
        public IndentChar IndentChar { get; set; }

        /// <summary>Number of indent characters per indentation level.</summary>
        public int IndentSize { get; set; }

        /// <summary>Case transformation for keywords.</summary>
        public KeywordCaseOption KeywordCase { get; set; }

        /// <summary>Case transformation for function names.</summary>
        public KeywordCaseOption FunctionCase { get; set; }

        /// <summary>Where commas are placed (trailing or leading style).</summary>
        public CommaPosition CommaPosition { get; set; }

        /// <summary>Where AND/OR operators are placed in WHERE clauses.</summary>
        public AndOrPosition AndOrPosition { get; set; }

        /// <summary>Place AS keyword on a new line.</summary>
        public bool AsOnNewLine { get; set; }

        /// <summary>Place each JOIN and its ON clause on a new line.</summary>
        public bool JoinOnNewLine { get; set; }

        /// <summary>Expand IN lists to multi-line format.</summary>
        public bool ExpandInList { get; set; }

        /// <summary>Expand BETWEEN expressions to multi-line format.</summary>
        public bool ExpandBetween { get; set; }

        /// <summary>Expand CASE expressions across multiple lines.</summary>
        public bool ExpandCase { get; set; }

        /// <summary>Maximum preferred line width before forcing a line break.</summary>
        public int MaxLineWidth { get; set; }

        /// <summary>Creates a new FormatOptions with all default values.</summary>
        public static FormatOptions CreateDefault()
        {
            // Returns a fresh instance each call, so callers may mutate it freely.
            return new FormatOptions();
        }
    }
}
