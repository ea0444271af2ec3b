/*
 * Two case-insensitive lookup tables for Oracle words, one of reserved words and one of built-in
 * function names, each with a membership test that rejects null and empty input. Both sets compare
 * with StringComparer.OrdinalIgnoreCase, so "SELECT", "Select" and "select" all match the
 * lowercase entries without culture-specific case rules. The tables overlap: "dense_rank",
 * "first_value", "last_value", "replace" and "case" are in both, so one word can test true as
 * reserved and as a function at once.
 */
using System;
using System.Collections.Generic;

namespace SQLBeauty.Core.Dialects.Oracle
{
    /// <summary>
    /// Keyword and builtin-function lookup for the Oracle tokenizer.
    ///
    /// Keywords are stored lowercase and matched with OrdinalIgnoreCase.
    /// Oracle identifiers are case-insensitive and fold to uppercase when unquoted.
    /// </summary>
    public static class OracleKeywords
    {
        /// <summary>
        /// Several words are listed more than once, for example "exists", "into", "with" and "for".
        /// The collection initializer calls HashSet.Add, which returns false on a repeat instead of
        /// throwing, so each repeat leaves a single entry. Entries are grouped by use: queries,
        /// DML, hierarchical queries, DDL, constraints, data types, PL/SQL blocks, transactions,
        /// window clauses and utility statements.
        /// </summary>
        public static readonly HashSet<string> Reserved = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "select", "from", "where", "group", "by", "having", "order", "fetch", "first", "next", "rows", "only", "ties",
            "insert", "into", "values", "update", "set", "delete", "returning",
            "union", "intersect", "minus", "all", "distinct", "unique",
            "join", "inner", "left", "right", "outer", "full", "cross", "natural", "on", "using",
            "connect", "prior", "start", "level", "rownum", "rowid", "siblings", "nocycle",
            "with", "recursive", "as", "exists", "any", "some", "in",
            "create", "alter", "drop", "rename", "truncate", "purge",
            "table", "index", "view", "materialized", "sequence", "synonym", "package", "body", "procedure", "function", "trigger", "type",
            "tablespace", "database", "schema", "directory",
            "or", "replace", "force", "if", "exists",
            "primary", "key", "foreign", "references", "check", "default", "constraint",
            "deferrable", "initially", "deferred", "immediate", "enable", "disable", "validate", "novalidate",
            "cascade", "restrict",
            "number", "integer", "int", "smallint", "decimal", "numeric", "float", "real", "double", "precision",
            "varchar2", "varchar", "nvarchar2", "char", "nchar", "clob", "nclob", "blob", "raw", "long", "bfile",
            "date", "timestamp", "interval", "year", "month", "day", "hour", "minute", "second", "with", "local", "time", "zone",
            "binary_float", "binary_double", "boolean", "rowid", "urowid",
            "declare", "begin", "end", "exception", "raise", "return", "loop", "while", "for", "in", "out", "inout",
            "exit", "continue", "if", "elsif", "else", "then", "case", "when", "cursor", "open", "close", "fetch",
            "into", "is", "as", "language", "deterministic", "parallel_enable", "result_cache", "pragma",
            "exception_init", "autonomous_transaction", "raise_application_error", "others",
            "transaction", "commit", "rollback", "savepoint", "release", "to", "isolation", "level", "read", "write", "only", "serializable",
            "and", "not", "like", "between", "is", "null",
            "asc", "desc", "nulls", "last",
            "over", "partition", "range", "preceding", "following", "unbounded", "current", "row", "filter",
            "within", "group", "respect", "ignore", "keep", "dense_rank", "first_value", "last_value",
            "merge", "matched", "into", "using",
            "grant", "revoke", "privileges", "to", "from",
            "comment", "vacuum", "analyze",
            "true", "false", "unknown",
            "lock", "unlock", "tables", "share", "exclusive", "row",
            "explain", "plan", "for",
            "show", "describe", "savepoint",
            "add", "column", "modify", "change", "after", "first"
        };

        /// <summary>
        /// Tests membership in Reserved only and never consults Functions, so a caller that must
        /// tell a keyword from a function name has to check both.
        /// </summary>
        public static bool IsReserved(string word)
        {
            // Null or empty input returns false before the set is consulted. Otherwise only whole
            // entries match, ignoring case: IsReserved("FROM") is true and IsReserved("fromx") is
            // false.
            return !string.IsNullOrEmpty(word) && Reserved.Contains(word);
        }

        /// <summary>
        /// Oracle built-in functions. Lowercase.
        /// </summary>
        public static readonly HashSet<string> Functions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            // Aggregate
            "count", "sum", "avg", "min", "max", "listagg", "stddev", "variance", "var_pop", "var_samp", "stddev_pop", "stddev_samp",
            "corr", "covar_pop", "covar_samp", "median", "percentile_cont", "percentile_disc",
            "rank", "dense_rank", "percent_rank", "cume_dist", "ntile", "lead", "lag", "first_value", "last_value", "nth_value",
            "row_number",

            // String
            "substr", "instr", "length", "lengthb", "lengthc", "lower", "upper", "initcap", "trim", "ltrim", "rtrim",
            "lpad", "rpad", "replace", "translate", "concat",
            "regexp_substr", "regexp_replace", "regexp_like", "regexp_count", "regexp_instr",
            "ascii", "chr", "soundex",

            // Numeric
            "abs", "round", "trunc", "ceil", "ceiling", "floor", "mod", "remainder", "power", "sqrt", "exp", "ln", "log", "sign",
            "sin", "cos", "tan",

            // Date
            "sysdate", "systimestamp", "current_date", "current_timestamp", "localtimestamp",
            "to_date", "to_timestamp", "to_timestamp_tz", "to_yminterval", "to_dsinterval",
            "to_char", "to_number", "to_clob", "to_nchar", "to_blob", "to_lob",
            "add_months", "last_day", "months_between", "next_day",
            "extract", "trunc", "round", "from_tz", "tz_offset", "sessiontimezone", "dbtimezone",
            "numtodsinterval", "numtoyminterval",

            // NULL handling
            "nvl", "nvl2", "nullif", "coalesce", "decode", "case", "greatest", "least",

            // Miscellaneous
            "cast", "sys_connect_by_path", "connect_by_root", "connect_by_iscycle", "connect_by_isleaf",
            "user", "uid", "current_user", "session_user", "sys_context", "userenv",
            "sys_guid",
            "json_value", "json_query", "json_object", "json_array", "json_arrayagg", "json_objectagg",
            "json_table", "json_exists",

            // DML / DDL keyword-like
            "treat", "ref"
        };

        /// <summary>
        /// Membership test for Functions, kept independent of Reserved.
        /// </summary>
        public static bool IsFunction(string word)
        {
            // Same rule as IsReserved, applied to the function table: "NVL" and "nvl" both match,
            // and null or "" return false. "trunc" and "round" are listed under both the numeric
            // and the date groups, but the set holds one entry for each.
            return !string.IsNullOrEmpty(word) && Functions.Contains(word);
        }
    }
}
