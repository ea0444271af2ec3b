/*
 * Checks the non-T-SQL dialect formatters and DialectFactory by comparing full formatted and
 * one-line output with exact expected strings. Run gets a formatter from the factory and fails the
 * test with the joined error messages if the result is unsuccessful. It also turns CRLF into LF so
 * the expectations can be written with "\n". Several theories run the same input through mysql,
 * sqlite, postgresql and oracle to pin layout rules the dialects share.
 */
using System;
using System.Linq;
using SQLBeauty.Core;
using SQLBeauty.Core.Dialects;
using SQLBeauty.Core.Dialects.SQLite;
using Xunit;

namespace SQLBeauty.Core.Tests
{
    public class DialectFormatterTests
    {
        internal static FormatResult Run(string dialectId, string sql, bool oneLine, FormatOptions options = null)
        {
            // Per the factory tests below, Create accepts ids in any letter case and falls back to
            // TSqlFormatter for unknown ones.
            var formatter = DialectFactory.Create(dialectId);
            var result = oneLine
                ? formatter.OneLine(sql, options ?? new FormatOptions())
                : formatter.Format(sql, options ?? new FormatOptions());
            Assert.True(result.Success, string.Join("; ", result.Errors.ConvertAll(e => e.Message)));
            // Normalizing here lets the expectations ignore which line break the formatter emits.
            result.FormattedSql = result.FormattedSql.Replace("\r\n", "\n");
            return result;
        }

        [Fact]
        public void PostgreSql_KeepsDollarQuotesMetaCommandsAndCopyData()
        {
            // The dollar-quoted function body, the psql backslash command and the COPY data up to
            // the "\." line must pass through as written, while the SQL around them is formatted.
            const string sql = "create function add_one(x int) returns int as $$\nbegin\n  return x + 1;\nend;\n$$ language plpgsql;\n"
                + "\\echo done\n"
                + "select id, data->>'name' as name from items where price::numeric > 10 order by id;\n"
                + "copy items (id, name) from stdin;\n1\tapple\n\\.\n";

            Assert.Equal(
                "CREATE FUNCTION add_one (x INT) returns INT AS $$\nbegin\n  return x + 1;\nend;\n$$ LANGUAGE PLPGSQL;\n"
                + "\\echo done\n"
                + "SELECT id,\n    data->>'name' AS name\nFROM items\nWHERE price::NUMERIC > 10\nORDER BY id;\n"
                + "COPY items (id, name)\nFROM STDIN;\n1\tapple\n\\.\n",
                Run("postgresql", sql, false).FormattedSql);
            // In one-line mode, statements are joined with a space. The function body, the
            // meta-command line and the COPY data keep their own line breaks, and the final
            // newline is dropped.
            Assert.Equal(
                "CREATE FUNCTION add_one(x INT) returns INT AS $$\nbegin\n  return x + 1;\nend;\n$$ LANGUAGE PLPGSQL;\n"
                + "\\echo done\n"
                + "SELECT id, data->>'name' AS name FROM items WHERE price::NUMERIC > 10 ORDER BY id; COPY items(id, name) FROM STDIN;\n"
                + "1\tapple\n\\.",
                Run("postgresql", sql, true).FormattedSql);
            // Array subscripts stay attached to the column in both modes. The one-line check only
            // requires "[1]," to appear somewhere.
            Assert.Contains("tags[1],", Run("postgresql", "select tags[1], id from items", false).FormattedSql);
            Assert.Contains("[1],", Run("postgresql", "select tags[1], id from items", true).FormattedSql);
        }

        [Fact]
        public void SQLite_FormatsDdlInsertAndSelect()
        {
            const string sql = "create table if not exists notes (id integer primary key autoincrement, body text not null);\n"
                + "insert into notes (body) values ('a'), ('b');\n"
                + "select id, upper(body) from notes where id between 1 and 10 order by id desc limit 5;\n";

            // Column definitions go one per line inside the parentheses. Further VALUES rows
            // continue on indented lines.
            Assert.Equal(
                "CREATE TABLE IF NOT EXISTS notes (\n    id integer PRIMARY KEY autoincrement,\n    body text NOT NULL\n);\n"
                + "INSERT INTO notes (body)\nVALUES ('a'),\n    ('b');\n"
                + "SELECT id,\n    upper(body)\nFROM notes\nWHERE id BETWEEN 1 AND 10\nORDER BY id DESC\nLIMIT 5;\n",
                Run("sqlite", sql, false).FormattedSql);
            Assert.Equal(
                "CREATE TABLE IF NOT EXISTS notes(id integer PRIMARY KEY autoincrement, body text NOT NULL); "
                + "INSERT INTO notes(body) VALUES ('a'), ('b'); "
                + "SELECT id, upper(body) FROM notes WHERE id BETWEEN 1 AND 10 ORDER BY id DESC LIMIT 5;",
                Run("sqlite", sql, true).FormattedSql);
        }

        [Fact]
        public void Oracle_KeepsQQuotesPlSqlBlocksAndSqlPlusCommands()
        {
            // With q'[...]' quoting, a single quote can appear inside without ending the literal,
            // so the whole literal must stay one token. The "/" line ends the PL/SQL block, and
            // the SQL*Plus SET line is kept as typed.
            const string sql = "select q'[it's]' as txt, e.ename from emp e where e.deptno = 10;\n"
                + "begin\n  update emp set sal = sal * 1.1 where empno = 7369;\n  commit;\nend;\n/\n"
                + "set serveroutput on\n";

            Assert.Equal(
                "SELECT q'[it's]' AS txt,\n    e.ename\nFROM emp e\nWHERE e.deptno = 10;\n"
                + "BEGIN\n    UPDATE emp\n    SET sal = sal * 1.1\n    WHERE empno = 7369;\n    COMMIT;\nEND;\n/\n"
                + "set serveroutput on\n",
                Run("oracle", sql, false).FormattedSql);
            // One-line output still puts "/" and the SQL*Plus command on their own lines, after
            // the flattened block.
            Assert.Equal(
                "SELECT q'[it's]' AS txt, e.ename FROM emp e WHERE e.deptno = 10; "
                + "BEGIN UPDATE emp SET sal = sal * 1.1 WHERE empno = 7369; COMMIT; END;\n/\nset serveroutput on",
                Run("oracle", sql, true).FormattedSql);
        }

        [Theory]
        [InlineData("mysql")]
        [InlineData("sqlite")]
        [InlineData("postgresql")]
        [InlineData("oracle")]
        public void OuterJoinsStayWholeAndTrailingAndOrBreaksAfterTheConnective(string id)
        {
            // With Trailing, AND and OR end the line they connect, and the next condition starts
            // on an indented line. "LEFT OUTER JOIN" stays together as one phrase.
            var options = new FormatOptions { AndOrPosition = AndOrPosition.Trailing };
            Assert.Equal(
                "SELECT a.id\nFROM a\n    LEFT OUTER JOIN b ON a.id = b.id\nWHERE a.x = 1 AND\n    b.y = 2 OR\n    b.z = 3\n",
                Run(id, "select a.id from a left outer join b on a.id = b.id where a.x = 1 and b.y = 2 or b.z = 3", false, options).FormattedSql);
        }

        [Theory]
        [InlineData("mysql")]
        [InlineData("sqlite")]
        [InlineData("postgresql")]
        [InlineData("oracle")]
        public void NestedParenthesesOpenWithoutASpaceBetween(string id)
        {
            // Nested parentheses are printed as "((" with no space between them.
            Assert.Equal(
                "SELECT a\nFROM t\nWHERE ((a = 1 OR b = 2))\n",
                Run(id, "select a from t where ((a = 1 or b = 2))", false).FormattedSql);
        }

        [Theory]
        [InlineData("mysql")]
        [InlineData("postgresql")]
        public void LeftAndRightStringFunctionsStayInTheSelectList(string id)
        {
            // LEFT and RIGHT here are string functions in the select list. They must stay on their
            // lines as calls, not start join clauses.
            Assert.Equal(
                "SELECT id,\n    LEFT(name, 3),\n    RIGHT(name, 2)\nFROM a\n",
                Run(id, "select id, left(name, 3), right(name, 2) from a", false).FormattedSql);
        }

        [Fact]
        public void SQLite_BareQuestionMarkIsAPlaceholder()
        {
            // In SQLite a bare "?" is a positional parameter, so both occurrences must come out as
            // Variable tokens.
            var tokens = new SQLiteTokenizer().Tokenize("select * from t where a = ? and b = ?");
            Assert.Equal(2, tokens.Count(t => t.Kind == SQLiteTokenKind.Variable && t.Text == "?"));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("")]
        [InlineData("db2")]
        public void Factory_FallsBackToTSqlForNullEmptyOrUnknownIds(string id)
        {
            // Null, empty and unknown ids still get a T-SQL formatter, but are reported as neither
            // known nor implemented, so callers can tell the fallback apart.
            Assert.IsType<TSqlFormatter>(DialectFactory.Create(id));
            Assert.False(DialectFactory.IsKnown(id));
            Assert.False(DialectFactory.IsImplemented(id));
        }

        [Fact]
        public void Factory_KnowsEveryListedDialect()
        {
            foreach (var id in DialectFactory.AllDialectIds)
            {
                // The id is upper-cased to check that lookup ignores case. IsImplemented is also
                // checked with the formatter instance itself.
                var formatter = DialectFactory.Create(id.ToUpperInvariant());
                Assert.True(DialectFactory.IsKnown(id));
                Assert.True(DialectFactory.IsImplemented(id));
                Assert.True(DialectFactory.IsImplemented(formatter));
            }

            Assert.IsType<OracleFormatter>(DialectFactory.Create("Oracle"));
        }

        [Fact]
        public void EveryDialect_RejectsNullAndReturnsBlankInputUnchanged()
        {
            foreach (var id in DialectFactory.AllDialectIds)
            {
                var formatter = DialectFactory.Create(id);
                // Null SQL and null options each throw ArgumentNullException. Whitespace-only
                // input comes back successful and exactly unchanged.
                Assert.Throws<ArgumentNullException>(() => formatter.Format(null, new FormatOptions()));
                Assert.Throws<ArgumentNullException>(() => formatter.OneLine("select 1", null));
                var blank = formatter.Format("  \n", new FormatOptions());
                Assert.True(blank.Success);
                Assert.Equal("  \n", blank.FormattedSql);
            }
        }
    }
}
