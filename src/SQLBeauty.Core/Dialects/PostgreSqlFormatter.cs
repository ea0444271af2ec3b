/*
 * Supplies the PostgreSQL dialect name and the case-insensitive keyword sets that BlockEmitter
 * checks to decide line breaks, indentation and parenthesis layout. The formatting logic itself
 * lives in the emitter and helper parts of this class.
 */
using System;
using System.Collections.Generic;
using SQLBeauty.Core.Dialects.Formatting;
using SQLBeauty.Core.Dialects.PostgreSql;

namespace SQLBeauty.Core.Dialects {
    /// <summary>
    /// PostgreSQL 方言の SQL 整形器。エントリポイントとテーブル定義で構成し、実装本体は partial class に分割している。
    /// </summary>
    public sealed partial class PostgreSqlFormatter : IDialectFormatter {

        /// <summary>方言名（UI 表示用）。</summary>
        public string DialectName {
            get { return "PostgreSQL"; }
        }

        /// <summary>
        /// Clause keywords that start a new line at block indentation when outside parentheses.
        /// SELECT, SET and VALUES also enable comma breaking.
        /// </summary>
        private static readonly HashSet<string> TopLevel = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            "SELECT",
            "FROM",
            "WHERE",
            "HAVING",
            "LIMIT",
            "OFFSET",
            "INSERT",
            "UPDATE",
            "DELETE",
            "VALUES",
            "SET",
            "RETURNING",
            "FETCH"
        };

        /// <summary>
        /// These start a clause only when the next token is BY.
        /// </summary>
        private static readonly HashSet<string> CompoundLeads = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            "GROUP",
            "ORDER",
            "PARTITION"
        };

        /// <summary>
        /// Join words start a line under FROM, and consecutive join words stay together on it.
        /// </summary>
        private static readonly HashSet<string> JoinKeywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            "JOIN",
            "INNER",
            "LEFT",
            "RIGHT",
            "FULL",
            "OUTER",
            "CROSS",
            "NATURAL",
            "LATERAL"
        };

        /// <summary>
        /// Set operators, each set off by a blank line.
        /// </summary>
        private static readonly HashSet<string> UnionKeywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            "UNION",
            "INTERSECT",
            "EXCEPT"
        };

        /// <summary>
        /// Top-level AND/OR, placed according to AndOrPosition.
        /// </summary>
        private static readonly HashSet<string> LogicalConnectives = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            "AND",
            "OR"
        };

        /// <summary>
        /// Statement-level DDL verbs. CREATE and ALTER are remembered for a following TABLE.
        /// </summary>
        private static readonly HashSet<string> DdlVerbs = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            "CREATE",
            "ALTER",
            "DROP",
            "TRUNCATE",
            "RENAME"
        };

        /// <summary>
        /// Type names whose '(' is attached without a space, for example NUMERIC(10,2).
        /// </summary>
        private static readonly HashSet<string> TightParenKeywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            "VARCHAR",
            "CHAR",
            "CHARACTER",
            "VARYING",
            "BIT",
            "DECIMAL",
            "NUMERIC",
            "FLOAT",
            "TIMESTAMP",
            "TIMESTAMPTZ",
            "TIME",
            "INTERVAL",
            "INT",
            "INTEGER",
            "SMALLINT",
            "BIGINT"
        };

        /// <summary>
        /// Keywords that cancel a pending ALTER TABLE ... ADD column list.
        /// </summary>
        private static readonly HashSet<string> AddListBlockers =
            AddBlockers.Combine("EXCLUDE");

    }
}
