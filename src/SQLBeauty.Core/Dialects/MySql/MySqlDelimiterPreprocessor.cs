#region Using Directives

using System.Collections.Generic;

#endregion

namespace SQLBeauty.Core.Dialects.MySql
{
    /// <summary>
    /// Front end for the mysql client&apos;s DELIMITER directive.
    /// </summary>
    /// <remarks>
    /// While a DELIMITER is active, a semicolon inside a stored program body (BEGIN ... END) is ordinary
    /// script text, so the statement splitter must wait for the delimiter. Rather than substituting text
    /// (which would fold the delimiter into statements inside literals and comments), the cooperative
    /// approach reuses the tokenizer's DELIMITER-aware mode: the tokenizer consumes the directive and owns
    /// the delimiter switch, the statement splitter cuts on whichever terminator is active, and the emitter
    /// regenerates the directive line at the right place.
    /// </remarks>
    public static class MySqlDelimiterPreprocessor
    {
        #region Constants

        /// <summary>The default statement terminator.</summary>
        public const string DefaultDelimiter = ";";

        #endregion

        #region Public Methods

        /// <summary>
        /// Tokenizes MySQL source with delimiter-aware tokenization enabled, emitting a DELIMITER
        /// token for every directive so the output stream round-trips byte-for-byte.
        /// </summary>
        /// <param name="sql">The SQL text to tokenize.</param>
        public static IList<MySqlToken> Tokenize(string sql)
        {
            // A new tokenizer is built for each call; the directive handling itself lives in the
            // tokenizer.
            return new MySqlTokenizer().Tokenize(sql);
        }

        /// <summary>
        /// Reports whether a token stream contains a DELIMITER directive.
        /// </summary>
        /// <param name="tokens">The token stream to inspect.</param>
        public static bool ContainsDelimiterDirective(IList<MySqlToken> tokens)
        {
            // A null stream counts as having no directive rather than raising, so callers may pass
            // an absent result straight through.
            if (tokens == null)
            {
                return false;
            }

            // The scan stops at the first directive; an empty stream falls through to false.
            for (int i = 0; i < tokens.Count; i++)
            {
                if (tokens[i].Kind == MySqlTokenKind.DelimiterDirective)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion
    }
}
