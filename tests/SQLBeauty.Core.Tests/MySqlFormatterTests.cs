/*
 * Checks the MySQL formatter against exact expected strings, using the shared Run helper in both
 * laid-out and one-line modes. Three tests share one script: a procedure wrapped in DELIMITER
 * lines, a grouped join query, and a multi-clause ALTER TABLE. Smaller inputs cover custom
 * delimiters and keyword casing. One test also calls the delimiter preprocessor's tokenizer
 * directly and inspects its tokens.
 */
using SQLBeauty.Core.Dialects.MySql;
using Xunit;
using static SQLBeauty.Core.Tests.DialectFormatterTests;

namespace SQLBeauty.Core.Tests
{
    public class MySqlFormatterTests
    {
        /// <summary>
        /// The delimiter is switched to // around the procedure so the semicolons inside its body
        /// do not end the statement, then restored to ; for the rest.
        /// </summary>
        private const string Script = "DELIMITER //\n"
            + "create procedure add_points(in p_id int, in p_pts int)\nbegin\n  if p_pts > 0 then\n"
            + "    update users set points = points + p_pts where id = p_id;\n  end if;\nend //\nDELIMITER ;\n"
            + "select u.id, concat(u.first, ' ', u.last) as name, count(o.id) as orders\n"
            + "from users u left join orders o on o.user_id = u.id\n"
            + "where u.created >= date_sub(now(), interval 30 day)\ngroup by u.id;\n"
            + "alter table users add column nickname varchar(50) not null default '', add index idx_nick (nickname);\n";

        [Fact]
        public void Format_LaysOutDelimiterBlocksClausesAndFunctions()
        {
            // In the laid-out form, the UPDATE inside the IF block breaks SET and WHERE onto their
            // own lines at the block's indent. The ALTER TABLE statement stays on a single line.
            Assert.Equal(
                "DELIMITER //\n"
                + "CREATE PROCEDURE add_points(IN p_id INT, IN p_pts INT)\nBEGIN\n    IF p_pts > 0 THEN\n"
                + "    UPDATE users\n    SET points = points + p_pts\n    WHERE id = p_id;\n    END IF;\nEND //\nDELIMITER ;\n"
                + "SELECT u.id,\n    concat(u.first, ' ', u.last) AS name,\n    count(o.id) AS orders\n"
                + "FROM users u\n    LEFT JOIN orders o ON o.user_id = u.id\n"
                + "WHERE u.created >= date_sub(now(), INTERVAL 30 DAY)\nGROUP BY u.id;\n"
                + "ALTER TABLE users ADD COLUMN nickname VARCHAR(50) NOT NULL DEFAULT '', ADD INDEX idx_nick (nickname);\n",
                Run("mysql", Script, false).FormattedSql);
        }

        [Fact]
        public void OneLine_DropsDelimiterDirectivesAndKeepsFunctionsTight()
        {
            // With the flag set, the DELIMITER lines disappear and the procedure ends with "END;"
            // instead of "END //". Unlike the laid-out form, this output writes
            // "idx_nick(nickname)" with no space before the parenthesis.
            Assert.Equal(
                "CREATE PROCEDURE add_points(IN p_id INT, IN p_pts INT) BEGIN IF p_pts > 0 THEN "
                + "UPDATE users SET points = points + p_pts WHERE id = p_id; END IF; END; "
                + "SELECT u.id, concat(u.first, ' ', u.last) AS name, count(o.id) AS orders "
                + "FROM users u LEFT JOIN orders o ON o.user_id = u.id "
                + "WHERE u.created >= date_sub(now(), INTERVAL 30 DAY) GROUP BY u.id; "
                + "ALTER TABLE users ADD COLUMN nickname VARCHAR(50) NOT NULL DEFAULT '', ADD INDEX idx_nick(nickname);",
                Run("mysql", Script, true).FormattedSql);
        }

        [Fact]
        public void CustomDelimiter_EndsStatementsAfterVariablesAndNumbers()
        {
            // Each $$ follows a variable or a number with no space, so the tokenizer has to split
            // it from the preceding token. For example, "10$$" must still give a Number token
            // "10".
            const string sql = "DELIMITER $$\nselect @total$$\nselect 10$$\nDELIMITER ;\n";
            // Each $$ comes out as ; in the joined one-line output, and the DELIMITER lines are
            // gone.
            Assert.Equal("SELECT @total; SELECT 10;", Run("mysql", sql, true).FormattedSql);
            Assert.Contains(MySqlDelimiterPreprocessor.Tokenize(sql), t => t.Kind == MySqlTokenKind.Number && t.Text == "10");
        }

        [Fact]
        public void KeywordRules_NamesKeepSpellingAndKeywordFunctionsRideTight()
        {
            var options = new FormatOptions { KeywordCase = KeywordCaseOption.Lower };
            // Lower case applies only to keywords: the column name Status and the backquoted
            // `Order` keep their spelling.
            Assert.Equal(
                "select id, comment from t where Status = 1 and `Order` > 2",
                Run("mysql", "SELECT id, comment FROM t WHERE Status = 1 AND `Order` > 2", true, options).FormattedSql);
            // Under the default casing, IF and IN are uppercased, the space in "if (" is removed,
            // and "(1,2)" gains a space after the comma.
            Assert.Equal(
                "SELECT IF(a > 1, 'x', 'y') FROM t WHERE a IN (1, 2)",
                Run("mysql", "select if (a > 1, 'x', 'y') from t where a in (1,2)", true).FormattedSql);
        }
    }
}
