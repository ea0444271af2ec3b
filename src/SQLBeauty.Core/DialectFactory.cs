using System;
using System.Collections.Generic;
using SQLBeauty.Core.Dialects;

namespace SQLBeauty.Core
{
    /// <summary>
    /// Central registry that resolves a dialect ID string to the appropriate IDialectFormatter.
    /// Unknown IDs fall back to TSqlFormatter.
    /// </summary>
    public static class DialectFactory
    {
        public const string DefaultDialectId = "tsql";

        /// <summary>All dialect IDs supported by this factory.</summary>
        public static readonly string[] AllDialectIds = new[]
        {
            "tsql", "mysql", "postgresql", "sqlite", "oracle"
        };

        /// <summary>
        /// Lookup ignores case, so "TSQL" and "tsql" resolve alike. Each entry builds a new
        /// formatter per call, so callers never share one. AllDialectIds and ImplementedDialectIds
        /// repeat these keys; a new dialect must be added to all three.
        /// </summary>
        private static readonly Dictionary<string, Func<IDialectFormatter>> Factories =
            new Dictionary<string, Func<IDialectFormatter>>(StringComparer.OrdinalIgnoreCase)
            {
                { "tsql",       () => new TSqlFormatter() },
                { "mysql",      () => new MySqlFormatter() },
                { "postgresql", () => new PostgreSqlFormatter() },
                { "sqlite",     () => new SQLiteFormatter() },
                { "oracle",     () => new OracleFormatter() },
            };

        /// <summary>
        /// Set of dialect IDs that have a dedicated implementation.
        /// Unknown IDs fall back to TSqlFormatter via <see cref="Create"/>.
        /// </summary>
        private static readonly HashSet<string> ImplementedDialectIds =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "tsql", "mysql", "postgresql", "sqlite", "oracle",
            };

        /// <summary>
        /// Creates the formatter for the given dialect ID.
        /// Returns TSqlFormatter for null, empty, or unknown IDs.
        /// </summary>
        public static IDialectFormatter Create(string dialectId)
        {
            // The empty check also keeps null away from TryGetValue, which throws on a null key.
            if (!string.IsNullOrEmpty(dialectId) && Factories.TryGetValue(dialectId, out Func<IDialectFormatter> factory))
            {
                return factory();
            }

            // DefaultDialectId must remain a key here, or this indexer throws KeyNotFoundException
            // instead of falling back.
            return Factories[DefaultDialectId]();
        }

        /// <summary>Returns true if the given dialect ID is recognized.</summary>
        public static bool IsKnown(string dialectId)
        {
            return !string.IsNullOrEmpty(dialectId) && Factories.ContainsKey(dialectId);
        }

        /// <summary>Returns true if the given dialect ID has a dedicated implementation.</summary>
        public static bool IsImplemented(string dialectId)
        {
            return !string.IsNullOrEmpty(dialectId) && ImplementedDialectIds.Contains(dialectId);
        }

        /// <summary>Returns true if the given formatter has a dedicated implementation.</summary>
        public static bool IsImplemented(IDialectFormatter formatter)
        {
            // Null reports false, as does any formatter deriving from PlaceholderFormatterBase,
            // even when its dialect ID is listed as implemented.
            return formatter != null && !(formatter is PlaceholderFormatterBase);
        }
    }
}
