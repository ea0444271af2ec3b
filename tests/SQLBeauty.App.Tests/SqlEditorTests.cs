/*
 * Checks SqlEditor's line-ending handling and caret placement, each on a fresh editor disposed
 * after the test.
 */
using SQLBeauty.App.Controls;
using Xunit;

namespace SQLBeauty.App.Tests
{
    public class SqlEditorTests
    {
        [Theory]
        [InlineData("select 1\nfrom t\n")]
        [InlineData("select 1\r\nfrom t\r\n")]
        [InlineData("select 1\rfrom t\r")]
        public void MatchEolModeTo_KeepsTheTextsLineEndings(string text)
        {
            using (var editor = new SqlEditor())
            {
                // EolMode is chosen from the text before the text is set, so reading Text returns
                // the same breaks for LF, CRLF and lone CR.
                editor.MatchEolModeTo(text);
                editor.Text = text;
                Assert.Equal(text, editor.Text);
            }
        }

        [Fact]
        public void GoToLineColumn_ColumnPastTheLineEndStaysOnThatLine()
        {
            using (var editor = new SqlEditor())
            {
                editor.Text = "select 1\nfrom t\nwhere a = 1";
                editor.GoToLineColumn(2, 40);
                Assert.Equal(editor.Lines[1].Position + 6, editor.SelectionStart);
            }
        }
    }
}
