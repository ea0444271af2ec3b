using System;
using System.Collections.Generic;

namespace SQLBeauty.Core.Dialects.Formatting
{
    /// <summary>
    /// Shared list of words that start table constraint definitions (e.g. "PRIMARY KEY", "INDEX name").
    /// Dialect-specific additions can be combined at call time.
    /// </summary>
    public static class AddBlockers
    {
        public static readonly HashSet<string> Common = new HashSet<string>(
            new[] { "PRIMARY", "FOREIGN", "INDEX", "CONSTRAINT", "KEY", "UNIQUE", "CHECK" },
            StringComparer.OrdinalIgnoreCase);

        public static HashSet<string> Combine(params string[] dialectSpecific)
        {
            // Copy Common instead of adding to it, so each caller gets its own set and the shared
            // one stays unchanged; the comparer is passed again so the copy stays
            // case-insensitive.
            var combined = new HashSet<string>(Common, StringComparer.OrdinalIgnoreCase);
            // A null array, and null or empty entries, are skipped, so Combine() with no arguments
            // yields just the common words.
            if (dialectSpecific != null)
            {
                foreach (string w in dialectSpecific)
                {
                    if (!string.IsNullOrEmpty(w))
                    {
                        combined.Add(w);
                    }
                }
            }
            return combined;
        }
    }

    /// <summary>
    /// Shared predecessor / qualifier word sets used when deciding
    /// whether a reserved word is being consumed as a keyword.
    /// </summary>
    public static class ContextKeywords
    {
        public static readonly HashSet<string> TransactionBeginFollowers = new HashSet<string>(
            new[] { ";", "TRANSACTION", "WORK", "DEFERRED", "IMMEDIATE", "EXCLUSIVE", "ISOLATION", "READ" },
            StringComparer.OrdinalIgnoreCase);

        public static readonly HashSet<string> CompoundEndQualifiers = new HashSet<string>(
            new[] { "IF", "LOOP", "WHILE", "REPEAT", "FOR", "CASE" },
            StringComparer.OrdinalIgnoreCase);

        public static readonly HashSet<string> NonLogicalOrPredecessors = new HashSet<string>(
            new[] { "CREATE", "INSERT", "UPDATE", "DELETE" },
            StringComparer.OrdinalIgnoreCase);
    }
}
