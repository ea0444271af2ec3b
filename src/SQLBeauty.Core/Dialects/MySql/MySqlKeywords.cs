/*
 * Provides case-insensitive word sets that the MySQL dialect uses to classify identifiers.
 * OfficialReserved holds the reserved words; Reserved starts as a copy of them and adds the
 * non-reserved keywords, data types, table options and interval units that are also tokenized as
 * keywords. Functions is a separate set of built-in function names, and many words belong to both
 * it and Reserved, such as "left", "replace", "date", "if" and "hour", so membership alone does
 * not decide between keyword and function. All lookups use OrdinalIgnoreCase, so "SELECT",
 * "Select" and "select" match alike. The three Is methods are the guarded entry points.
 */
using System;
using System.Collections.Generic;

namespace SQLBeauty.Core.Dialects.MySql
{
    /// <summary>
    /// MySQL keyword and built-in function sets. Reference:
    /// https://dev.mysql.com/doc/refman/8.0/en/keywords.html
    /// </summary>
    public static class MySqlKeywords
    {
        /// <summary>MySQL 8.0 reserved words (marked (R) in the manual).</summary>
        public static readonly HashSet<string> OfficialReserved = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "accessible", "add", "all", "alter", "analyze", "and", "as", "asc", "asensitive",
            "before", "between", "bigint", "binary", "blob", "both", "by",
            "call", "cascade", "case", "change", "char", "character", "check", "collate",
            "column", "condition", "constraint", "continue", "convert", "create", "cross",
            "cube", "cume_dist", "current_date", "current_time", "current_timestamp",
            "current_user", "cursor",
            "database", "databases", "day_hour", "day_microsecond", "day_minute", "day_second",
            "dec", "decimal", "declare", "default", "delayed", "delete", "dense_rank", "desc",
            "describe", "deterministic", "distinct", "distinctrow", "div", "double", "drop", "dual",
            "each", "else", "elseif", "empty", "enclosed", "escaped", "except", "exists", "exit",
            "explain",
            "false", "fetch", "first_value", "float", "float4", "float8", "for", "force",
            "foreign", "from", "fulltext", "function",
            "generated", "get", "grant", "group", "grouping", "groups",
            "having", "high_priority", "hour_microsecond", "hour_minute", "hour_second",
            "if", "ignore", "in", "index", "infile", "inner", "inout", "insensitive", "insert",
            "int", "int1", "int2", "int3", "int4", "int8", "integer", "intersect", "interval",
            "into", "io_after_gtids", "io_before_gtids", "is", "iterate",
            "join", "json_table", "key", "keys", "kill",
            "lag", "last_value", "lateral", "lead", "leading", "leave", "left", "like", "limit",
            "linear", "lines", "load", "localtime", "localtimestamp", "lock", "long", "longblob",
            "longtext", "loop", "low_priority",
            "master_bind", "master_ssl_verify_server_cert", "match", "maxvalue", "mediumblob",
            "mediumint", "mediumtext", "middleint", "minute_microsecond", "minute_second", "mod",
            "modifies",
            "natural", "not", "no_write_to_binlog", "nth_value", "ntile", "null", "numeric",
            "of", "on", "optimize", "optimizer_costs", "option", "optionally", "or", "order",
            "out", "outer", "outfile", "over",
            "partition", "percent_rank", "precision", "primary", "procedure", "purge",
            "range", "rank", "read", "reads", "read_write", "real", "recursive", "references",
            "regexp", "release", "rename", "repeat", "replace", "require", "resignal", "restrict",
            "return", "revoke", "right", "rlike", "row", "rows", "row_number",
            "schema", "schemas", "second_microsecond", "select", "sensitive", "separator", "set",
            "show", "signal", "smallint", "spatial", "specific", "sql", "sqlexception", "sqlstate",
            "sqlwarning", "sql_big_result", "sql_calc_found_rows", "sql_small_result", "ssl",
            "starting", "stored", "straight_join", "system",
            "table", "terminated", "then", "tinyblob", "tinyint", "tinytext", "to", "trailing",
            "trigger", "true",
            "undo", "union", "unique", "unlock", "unsigned", "update", "usage", "use", "using",
            "utc_date", "utc_time", "utc_timestamp",
            "values", "varbinary", "varchar", "varcharacter", "varying", "virtual",
            "when", "where", "while", "window", "with", "write",
            "xor", "year_month", "zerofill"
        };

        /// <summary>
        /// Words tokenized as keywords: the reserved words, the non-reserved keywords the
        /// formatter's tables and emitters name, and MySQL's common non-reserved keywords.
        /// </summary>
        public static readonly HashSet<string> Reserved = new HashSet<string>(OfficialReserved, StringComparer.OrdinalIgnoreCase)
        {
            // Non-reserved words the formatter lays out or compares with.
            "offset", "returning", "full", "truncate", "any", "some", "unknown", "signed",
            "unbounded", "preceding", "following", "current", "begin", "end", "commit",
            "rollback", "savepoint", "start", "do", "open", "close", "deallocate", "handler",
            "until", "modify", "tables", "view", "after", "transaction", "work", "deferred",
            "immediate", "exclusive", "isolation",
            // Data types.
            "bit", "bool", "boolean", "date", "datetime", "time", "timestamp", "year", "text",
            "enum", "json", "serial", "geometry", "point",
            // Table options and other common non-reserved keywords.
            "engine", "charset", "auto_increment", "comment", "temporary", "algorithm",
            "definer", "invoker", "security", "sql_security", "returns", "language", "contains",
            "no", "data", "action", "first", "last", "next", "prepare", "execute", "local",
            "global", "session", "level", "committed", "uncommitted", "repeatable",
            "serializable", "duplicate", "event", "schedule", "every", "at", "storage",
            "columns", "nulls", "partitions", "value", "invisible", "visible", "btree", "hash",
            "fields", "escape",
            // Interval units.
            "microsecond", "second", "minute", "hour", "day", "week", "month", "quarter"
        };

        /// <summary>MySQL built-in functions.</summary>
        public static readonly HashSet<string> Functions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            // Aggregates and window functions.
            "count", "sum", "avg", "min", "max", "group_concat", "bit_and", "bit_or", "bit_xor",
            "std", "stddev", "stddev_pop", "stddev_samp", "variance", "var_pop", "var_samp",
            "json_arrayagg", "json_objectagg", "row_number", "rank", "dense_rank", "percent_rank",
            "cume_dist", "ntile", "lead", "lag", "first_value", "last_value", "nth_value",
            // String functions.
            "ascii", "bin", "bit_length", "char_length", "character_length", "concat",
            "concat_ws", "elt", "export_set", "field", "find_in_set", "format", "from_base64",
            "hex", "instr", "lcase", "left", "length", "locate", "lower", "lpad", "ltrim",
            "make_set", "mid", "oct", "octet_length", "ord", "position", "quote", "regexp_instr",
            "regexp_like", "regexp_replace", "regexp_substr", "repeat", "replace", "reverse",
            "right", "rpad", "rtrim", "soundex", "space", "strcmp", "substr", "substring",
            "substring_index", "to_base64", "trim", "ucase", "unhex", "upper", "weight_string",
            "char", "convert", "cast", "md5", "sha1", "sha2", "uuid",
            // Date and time functions.
            "adddate", "addtime", "convert_tz", "curdate", "current_date", "current_time",
            "current_timestamp", "curtime", "date", "date_add", "date_format", "date_sub",
            "datediff", "day", "dayname", "dayofmonth", "dayofweek", "dayofyear", "extract",
            "from_days", "from_unixtime", "get_format", "hour", "last_day", "localtime",
            "localtimestamp", "makedate", "maketime", "microsecond", "minute", "month",
            "monthname", "now", "period_add", "period_diff", "quarter", "sec_to_time", "second",
            "str_to_date", "subdate", "subtime", "sysdate", "time", "time_format", "time_to_sec",
            "timediff", "timestamp", "timestampadd", "timestampdiff", "to_days", "to_seconds",
            "unix_timestamp", "utc_date", "utc_time", "utc_timestamp", "week", "weekday",
            "weekofyear", "year", "yearweek",
            // JSON functions.
            "json_array", "json_array_append", "json_array_insert", "json_contains",
            "json_contains_path", "json_depth", "json_extract", "json_insert", "json_keys",
            "json_length", "json_merge_patch", "json_merge_preserve", "json_object",
            "json_overlaps", "json_pretty", "json_quote", "json_remove", "json_replace",
            "json_search", "json_set", "json_table", "json_type", "json_unquote", "json_valid",
            "json_value", "member",
            // Math functions.
            "abs", "acos", "asin", "atan", "atan2", "ceil", "ceiling", "conv", "cos", "cot",
            "crc32", "degrees", "exp", "floor", "ln", "log", "log10", "log2", "mod", "pi",
            "pow", "power", "radians", "rand", "round", "sign", "sin", "sqrt", "tan", "truncate",
            // Control flow and miscellaneous.
            "if", "ifnull", "nullif", "coalesce", "greatest", "least", "isnull",
            "database", "schema", "user", "current_user", "session_user", "system_user",
            "version", "connection_id", "last_insert_id", "found_rows", "row_count",
            "benchmark", "sleep", "uuid_short", "inet_aton", "inet_ntoa", "any_value"
        };

        /// <summary>
        /// Null and empty words return false before any lookup. "Offset" gives false here but true
        /// from IsReserved, because "offset" is added only to the wider Reserved set.
        /// </summary>
        public static bool IsOfficialReserved(string word)
            => !string.IsNullOrEmpty(word) && OfficialReserved.Contains(word);
        /// <summary>
        /// This checks the wider set, so it is true both for reserved words such as "select" and
        /// for added words such as "engine" or "week"; null or empty gives false.
        /// </summary>
        public static bool IsReserved(string word)
            => !string.IsNullOrEmpty(word) && Reserved.Contains(word);
        /// <summary>
        /// This is independent of IsReserved: "LEFT" is true from both, "now" only from this one,
        /// and "offset" only from IsReserved; null or empty gives false.
        /// </summary>
        public static bool IsFunction(string word)
            => !string.IsNullOrEmpty(word) && Functions.Contains(word);
    }
}
