/*
 * Holds the SQLite keyword and function-name sets, both matched case-insensitively, with null-safe
 * lookups that only test membership. SQLiteTokenizer.ConsumeWord calls IsReserved to decide
 * whether a scanned word becomes a Keyword or an Identifier token, so adding or removing a word in
 * Reserved changes how the tokenizer tags it.
 */
using System;
using System.Collections.Generic;

namespace SQLBeauty.Core.Dialects.SQLite
{
    /// <summary>
    /// Keyword and function set for SQLite (3.x) SQL dialect. Reference:
    /// https://www.sqlite.org/lang.html
    /// </summary>
    public static class SQLiteKeywords
    {
        /// <summary>
        /// Every word here makes ConsumeWord emit a Keyword token, including names that are
        /// functions elsewhere, such as "count", "replace", "current_date" and the JSON1 names like
        /// "json_extract". Repeats ("or", "temp", "rollback", "-&gt;" and others) collapse to one
        /// entry, because HashSet.Add returns false on a duplicate instead of throwing.
        /// </summary>
        public static readonly HashSet<string> Reserved = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            // SQL standard.
            "select", "from", "where", "group", "by", "having", "order", "limit", "offset",
            "fetch", "first", "next", "insert", "into", "values", "value",
            "update", "set", "delete", "union", "intersect", "except", "all", "distinct",
            "join", "inner", "left", "right", "outer", "full", "cross", "natural", "on",
            "using", "create", "alter", "drop", "table", "index", "view", "trigger",
            "function", "procedure", "database", "schema", "sequence", "temporary",
            "temp", "if", "exists", "or", "in", "out", "add", "column", "modify",
            "change", "after", "first", "primary", "key", "foreign", "references",
            "unique", "check", "default", "constraint", "deferrable", "initially",
            "match", "simple", "partial", "full", "as", "use", "show", "describe",
            "explain", "analyze", "attach", "detach", "vacuum", "pragma", "begin",
            "end", "start", "commit", "rollback", "savepoint", "release", "to",
            "transaction", "deferred", "immediate", "exclusive", "isolation",
            "outer", "natural", "cross", "union", "intersect", "except",
            "asc", "desc", "distinct", "with", "groups", "collate", "nocase", "binary",
            "any", "between", "escape", "replace", "into", "or", "abort", "fail",
            "ignore", "rollback", "stack", "conflict", "on", "duplicate",
            "temp", "temporary", "virtual", "infinity", "-infinity", "-",
            "current_time", "current_date", "current_timestamp",
            // SQLite-specific.
            "alter", "add", "rename", "drop", "index", "trigger", "view", "virtual",
            "draft", "save", "attach", "pragma", "explain", "query", "plan", "count",
            "not", "is", "null", "and", "or", "unknown",
            // JSON1 extension.
            "json", "json_array", "json_array_length", "json_extract", "json_insert",
            "json_object", "json_patch", "json_quote", "json_remove", "json_replace",
            "json_set", "json_tree", "json_type", "json_valid", "jsonb",
            "->", "->>", "->", "->>",
            // Table-valued functions / virtual table support.
            "fts5", "rtrees"
        };

        /// <summary>
        /// The many repeated names ("cast", "json_replace", "strpos" and others) leave one entry
        /// each, because the initializer's Add calls ignore duplicates; the set's Count is the
        /// number of distinct names, not the number of listed strings. Comparison ignores case, so
        /// "_USER_STATUS_" also matches "_user_status_". A name found both here and in Reserved,
        /// such as "count", "replace" or "json_extract", still tokenizes as a Keyword, because the
        /// tokenizer consults only IsReserved.
        /// </summary>
        public static readonly HashSet<string> Functions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            // Scalar.
            "abs", "changes", "glob", "hex", "iif", "instr", "lower", "upper",
            "ltrim", "rtrim", "trim", "ltrim", "rtrim", "trim", "trim",
            "max", "min", "nullif", "ifnull", "ifnotnull",
            "quote", "substr", "substr", "replace", "replace", "replace", "round",
            "round", "round", "round", "sign", "sin", "sinh", "asin", "asinh",
            "cos", "cosh", "acos", "acosh", "tan", "tanh", "atan", "atanh", "atan2",
            "sqrt", "exp", "ln", "log", "log2", "log10", "pow", "power", "mod", "mod",
            "float", "float", "float", "float", "substr", "substr", "substr",
            "replace", "replace", "replace", "format", "length", "length", "length",
            "string_agg", "strpos", "strpos", "strpos", "strpos", "strpos", "strpos",
            "strftime", "datetime", "julianday", "current_date", "current_time",
            "current_timestamp", "cast", "cast", "cast", "cast", "cast", "cast", "cast",
            "cast", "cast", "cast", "cast", "cast", "cast", "cast", "cast", "cast",
            "cast", "cast",
            // Aggregate.
            "avg", "count", "count", "group_concat", "group_concat", "max", "min",
            "sum", "total",
            // Window.
            "row_number", "rank", "dense_rank", "percent_rank", "cume_dist",
            "ntile", "lag", "lead", "first_value", "last_value", "nth_value",
            "array_agg", "string_agg",
            // Date/time.
            "date", "time", "datetime", "julianday", "strftime", "year", "month", "day",
            "hour", "minute", "second", "week", "unixepoch", "total_changes",
            // JSON.
            "json", "json_array", "json_array_length", "json_array_length", "json_array_length",
            "json_array_length", "json_extract", "json_insert", "json_insert", "json_insert",
            "json_insert", "json_insert", "json_insert", "json_insert", "json_object",
            "json_patch", "json_quote", "json_remove", "json_remove", "json_remove",
            "json_remove", "json_replace", "json_replace", "json_replace", "json_replace",
            "json_replace", "json_replace", "json_replace", "json_replace", "json_set",
            "json_set", "json_set", "json_set", "json_tree", "json_type", "json_type",
            "json_valid", "jsonb", "jsonb", "jsonb", "jsonb_array", "jsonb_array_length",
            "jsonb_extract", "jsonb_insert", "jsonb_object", "jsonb_pretty", "jsonb_remove",
            // Math.
            "acos", "acosh", "asin", "asinh", "atan", "atanh", "atan2", "cbrt", "ceil",
            "ceiling", "cos", "cosh", "degrees", "exp", "factorial", "floor", "gamma",
            "ln", "log", "log10", "log2", "poisson", "radians", "sin", "sinh", "sqrt",
            "tan", "tanh", "trunc", "sign", "abs", "cast", "exp", "exp",
            // String / regex.
            "char_from_unicode", "concat", "concat_ws", "format", "fts5query", "glob",
            "hex", "instr", "length", "like", "lower", "lpad", "rpad", "ltrim", "ltrim",
            "matchinfo", "ngram", "normalize", "replace", "reverse", "rtrim", "rtrim",
            "rtrim", "rtrim", "rtrim", "split_part", "string_to", "string_to", "string_to",
            "string_to", "string_to", "strpos", "strpos", "strpos", "strftime",
            "substr", "substr", "substr", "substr", "substr", "substr", "substr",
            "translate", "translate", "trim", "trim", "trim", "trim", "trim",
            "upper", "word_to", "word_to",
            // Internal.
            "_rowid_", "_USER_STATUS_", "changes", "total_changes"
        };

        public static bool IsReserved(string word)
            => !string.IsNullOrEmpty(word) && Reserved.Contains(word);
        /// <summary>
        /// Same guard over Functions: IsFunction("GLOB") is true, and IsFunction("") is false.
        /// </summary>
        public static bool IsFunction(string word)
            => !string.IsNullOrEmpty(word) && Functions.Contains(word);
    }
}
