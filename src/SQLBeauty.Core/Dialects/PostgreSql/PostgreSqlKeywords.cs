/*
 * Holds two case-insensitive PostgreSQL word sets, one of keywords and one of built-in function
 * names, with a null-safe lookup for each. The two lookups are independent. A word such as "left",
 * "right", "replace", "format" or "cast" is in both sets, so a caller that asks IsReserved first
 * will treat it as a keyword. Membership is all either set records; no category or arity is
 * stored.
 */
using System;
using System.Collections.Generic;

namespace SQLBeauty.Core.Dialects.PostgreSql
{
    /// <summary>
    /// PostgreSQL reserved + non-reserved keyword set. Reference:
    /// https://www.postgresql.org/docs/current/sql-keywords-appendix.html
    /// </summary>
    public static class PostgreSqlKeywords
    {
        /// <summary>
        /// Compared with OrdinalIgnoreCase, so "SELECT", "Select" and "select" all match one entry.
        /// Several words are listed more than once ("first", "in", "if", "with", "to" and others).
        /// The collection initializer calls Add for each, and HashSet.Add returns false on a
        /// repeat, so duplicates collapse to one entry rather than throwing. Entries mix statement
        /// words, type names, PL/pgSQL words and literal words such as "true" and "null", all in
        /// one flat set.
        /// </summary>
        public static readonly HashSet<string> Reserved = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            // Standard SQL.
            "select", "from", "where", "group", "by", "having", "order", "limit", "offset",
            "fetch", "first", "next", "insert", "into", "values", "value", "update", "set",
            "delete", "returning", "union", "intersect", "except", "all", "distinct",
            "join", "inner", "left", "right", "outer", "full", "cross", "natural", "on",
            "using", "lateral", "create", "alter", "drop", "rename", "truncate",
            "table", "index", "view", "materialized", "database", "schema", "sequence",
            "type", "domain", "extension", "function", "procedure", "trigger", "event",
            "rule", "operator", "aggregate", "cast", "conversion", "collation",
            "tablespace", "publication", "subscription", "policy",
            "temporary", "temp", "unlogged", "if", "exists", "or", "replace", "in", "out",
            "inout", "add", "column", "modify", "change", "after", "first",
            "primary", "key", "foreign", "references", "unique", "check", "default",
            "constraint", "deferrable", "initially", "deferred", "immediate",
            "match", "simple", "partial", "full", "exclude",
            "generated", "always", "identity", "stored",
            "int", "integer", "int2", "int4", "int8", "smallint", "bigint",
            "serial", "bigserial", "smallserial",
            "decimal", "numeric", "real", "double", "precision", "float",
            "char", "varchar", "character", "varying", "text", "bytea", "bit",
            "date", "time", "timestamp", "timestamptz", "interval",
            "with", "without", "zone", "boolean", "bool",
            "json", "jsonb", "xml", "uuid", "money",
            "array", "anyarray", "anyelement",
            "begin", "end", "declare", "exception", "perform", "raise",
            "notice", "warning", "info", "loop", "while", "for", "foreach", "in",
            "exit", "continue", "return", "next", "if", "elsif", "else", "then",
            "case", "when", "language", "plpgsql", "sql",
            "immutable", "stable", "volatile", "strict", "deterministic",
            "definer", "invoker", "security", "leakproof",
            "start", "transaction", "commit", "rollback", "savepoint", "release",
            "to", "isolation", "level", "repeatable", "read", "write", "only",
            "serializable", "uncommitted", "committed",
            "and", "or", "not", "in", "like", "ilike", "similar", "between", "is",
            "null", "exists", "any", "some",
            "asc", "desc", "nulls", "last",
            "with", "recursive", "over", "partition", "rows", "range", "groups",
            "preceding", "following", "unbounded", "current", "row", "exclude",
            "ties", "others", "filter", "within", "respect", "ignore",
            "conflict", "do", "nothing", "constraint",
            "as", "use", "show", "describe", "explain", "analyze", "verbose",
            "grant", "revoke", "privileges", "to", "from",
            "comment", "vacuum", "cluster", "reindex",
            "true", "false", "unknown",
            "lock", "unlock", "tables", "share", "exclusive", "access",
            "concurrently", "ordinality",
            "tablesample",
            "copy", "stdin", "stdout", "csv", "header", "format", "delimiter", "encoding"
        };

        /// <summary>
        /// Also case-insensitive. The grouping comments are only for the reader; lookups see one
        /// flat set. Names that also appear in Reserved ("left", "right", "replace", "format",
        /// "cast") make both lookups return true for the same word, so the caller's order of checks
        /// decides how such a word is classed. Names such as "current_date" and "current_user" are
        /// only here, so IsReserved returns false for them.
        /// </summary>
        public static readonly HashSet<string> Functions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            // Aggregates.
            "count", "sum", "avg", "min", "max",
            "array_agg", "string_agg", "json_agg", "jsonb_agg", "json_object_agg",
            "jsonb_object_agg", "bool_and", "bool_or", "bit_and", "bit_or",
            "every", "stddev", "stddev_pop", "stddev_samp", "variance",
            "var_pop", "var_samp",
            // String functions.
            "concat", "concat_ws", "length", "char_length", "character_length",
            "octet_length", "substring", "substr", "left", "right", "lpad", "rpad",
            "trim", "ltrim", "rtrim", "upper", "lower", "initcap", "replace",
            "translate", "reverse", "position", "strpos", "split_part",
            "regexp_replace", "regexp_match", "regexp_matches",
            "regexp_split_to_array", "regexp_split_to_table",
            "format", "quote_ident", "quote_literal", "quote_nullable",
            // Math.
            "abs", "ceil", "ceiling", "floor", "round", "trunc", "mod", "power",
            "pow", "sqrt", "exp", "ln", "log", "sign", "div", "random", "setseed",
            // Date/time.
            "now", "current_date", "current_time", "current_timestamp",
            "localtime", "localtimestamp", "date_trunc", "date_part", "extract",
            "age", "to_char", "to_date", "to_timestamp", "to_number",
            "make_date", "make_time", "make_timestamp", "make_timestamptz",
            "make_interval", "justify_days", "justify_hours", "justify_interval",
            // Conditionals.
            "coalesce", "nullif", "greatest", "least", "nvl", "cast",
            // Arrays.
            "array_length", "array_lower", "array_upper", "array_dims", "array_ndims",
            "array_to_string", "string_to_array", "array_append", "array_prepend",
            "array_cat", "array_position", "array_positions", "array_remove",
            "array_replace", "unnest", "generate_series", "generate_subscripts",
            // Window.
            "row_number", "rank", "dense_rank", "percent_rank", "cume_dist", "ntile",
            "lead", "lag", "first_value", "last_value", "nth_value",
            // JSON.
            "to_json", "to_jsonb", "json_build_object", "jsonb_build_object",
            "json_build_array", "jsonb_build_array", "json_object", "jsonb_object",
            "json_array_elements", "jsonb_array_elements", "json_array_elements_text",
            "jsonb_array_elements_text", "json_each", "jsonb_each", "json_each_text",
            "jsonb_each_text", "json_extract_path", "jsonb_extract_path",
            "json_extract_path_text", "jsonb_extract_path_text",
            "json_array_length", "jsonb_array_length", "json_typeof", "jsonb_typeof",
            "json_strip_nulls", "jsonb_strip_nulls", "jsonb_set", "jsonb_insert",
            "jsonb_pretty", "json_to_record", "jsonb_to_record",
            // System.
            "current_user", "session_user", "user", "current_database",
            "current_schema", "version", "pg_typeof", "pg_relation_size",
            "pg_total_relation_size", "pg_size_pretty",
            "txid_current", "pg_backend_pid"
        };

        /// <summary>
        /// Returns false for null or "" before touching the set, so empty input is never a keyword.
        /// Any other string must match an entry exactly apart from case, with no trimming, so "
        /// select" with a leading space is not found.
        /// </summary>
        public static bool IsReserved(string word)
            => !string.IsNullOrEmpty(word) && Reserved.Contains(word);
        /// <summary>
        /// Same guard and lookup over Functions: IsFunction("NOW") is true, while IsFunction(null)
        /// and IsFunction("now()") are false because the set holds bare names only.
        /// </summary>
        public static bool IsFunction(string word)
            => !string.IsNullOrEmpty(word) && Functions.Contains(word);
    }
}
