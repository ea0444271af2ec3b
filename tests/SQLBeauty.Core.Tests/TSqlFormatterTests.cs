/*
 * Checks the T-SQL formatter's exact output in default layout, with option changes, in one-line
 * mode, with Preserve casing, and on a syntax error. In the expected layout, clause bodies line up
 * after a padded keyword column. Table aliases gain AS, and each statement ends with ";" followed
 * by a blank line.
 */
using SQLBeauty.Core.Dialects;
using Xunit;
using static SQLBeauty.Core.Tests.DialectFormatterTests;

namespace SQLBeauty.Core.Tests
{
    public class TSqlFormatterTests
    {
        /// <summary>
        /// The query carries a trailing line comment and the escaped quote 'it''s', so the tests
        /// can check that both survive formatting.
        /// </summary>
        private const string Query = "select a.id, b.name -- the name\n"
            + "from dbo.A a inner join dbo.B b on a.id = b.aid\nwhere a.x in (1, 2) and b.y = 'it''s'";

        [Fact]
        public void Format_AppliesOptionsAndKeepsComments()
        {
            Assert.Equal(
                "SELECT a.id,\n       b.name -- the name\nFROM   dbo.A AS a\n       INNER JOIN\n       dbo.B AS b\n"
                + "       ON a.id = b.aid\nWHERE  a.x IN (1, 2)\n       AND b.y = 'it''s';\n\n",
                Run("tsql", Query, false).FormattedSql);

            // With ExpandInList set, each IN value goes on its own line four columns past the
            // clause body. The closing parenthesis returns to the body column.
            var options = new FormatOptions { KeywordCase = KeywordCaseOption.Lower, ExpandInList = true };
            Assert.Equal(
                "select a.id,\n       b.name -- the name\nfrom   dbo.A as a\n       inner join\n       dbo.B as b\n"
                + "       on a.id = b.aid\nwhere  a.x in (\n           1,\n           2\n       )\n       and b.y = 'it''s';\n\n",
                Run("tsql", Query, false, options).FormattedSql);
        }

        [Fact]
        public void OneLine_JoinsStatementsDropsLineCommentsAndKeepsGoOnItsOwnLine()
        {
            // One-line mode drops the line comment and keeps the block comment with its double
            // space intact. GO stays alone on its own line between the statements, and both
            // statements after it gain a semicolon.
            Assert.Equal(
                "SELECT a.id, b.name FROM dbo.A AS a INNER JOIN dbo.B AS b ON a.id = b.aid WHERE a.x IN (1, 2) AND b.y = 'it''s';\n"
                + "GO\nSELECT /* keep  this */ 1; SELECT 2;",
                Run("tsql", Query + "\nGO\nselect /* keep  this */ 1\nselect   2", true).FormattedSql);
        }

        [Fact]
        public void SyntaxError_ReturnsInputUnchangedWithLocation()
        {
            const string sql = "select 1\nselect from where";
            var result = new TSqlFormatter().Format(sql, new FormatOptions());

            Assert.False(result.Success);
            // On failure the formatter returns the input unchanged rather than partial output.
            Assert.Equal(sql, result.FormattedSql);
            var error = Assert.Single(result.Errors);
            Assert.Equal(2, error.Line);
            Assert.Equal(8, error.Column);
            Assert.Equal(46010, error.Number);
            Assert.Contains("from", error.Message);
        }

        [Fact]
        public void Preserve_KeepsTheInputsKeywordSpelling()
        {
            var options = new FormatOptions { KeywordCase = KeywordCaseOption.Preserve };
            // Preserve keeps "Select", "from" and "In" exactly as typed, while the inserted alias
            // keyword still comes out as AS.
            Assert.Equal(
                "Select id\nfrom   t AS x\nwhere  id In (1);\n\n",
                Run("tsql", "Select id from t x where id In (1)", false, options).FormattedSql);
        }
    }
}
