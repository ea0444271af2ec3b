/*
 * Checks OptionsForm's contract: after OK, the Result properties return the values passed to the
 * constructor, and after Cancel they stay null. Each test shows the form and then clicks its
 * accept or cancel button, as a user would.
 */
using SQLBeauty.App.Forms;
using SQLBeauty.App.Settings;
using SQLBeauty.Core;
using Xunit;

namespace SQLBeauty.App.Tests
{
    public class OptionsFormTests
    {
        [Fact]
        public void Ok_GivesBackTheValuesHandedIn()
        {
            // Non-default values are used in every section, so a result built from defaults would
            // fail the assertions.
            var options = new FormatOptions { IndentSize = 2, KeywordCase = KeywordCaseOption.Preserve, CommaPosition = CommaPosition.Leading, ExpandInList = true, MaxLineWidth = 120 };
            var appearance = new EditorAppearance { FontName = "DejaVu Sans Mono", FontSize = 14, KeywordColor = "#569CD6", ShowLineNumbers = false };
            var behavior = new BehaviorSettings { StartupDialect = "oracle", FileDropMode = FileDropMode.Append, DiffViewEnabled = true };

            // The last constructor argument is the auto-format state, which comes back as
            // ResultAutoFormat.
            using (var form = new OptionsForm(options, appearance, behavior, true))
            {
                form.Show();
                form.AcceptButton.PerformClick();

                Assert.Equal(2, form.ResultOptions.IndentSize);
                Assert.Equal(KeywordCaseOption.Preserve, form.ResultOptions.KeywordCase);
                Assert.Equal(CommaPosition.Leading, form.ResultOptions.CommaPosition);
                Assert.True(form.ResultOptions.ExpandInList);
                Assert.Equal(120, form.ResultOptions.MaxLineWidth);
                Assert.Equal("DejaVu Sans Mono", form.ResultAppearance.FontName);
                Assert.Equal(14, form.ResultAppearance.FontSize);
                Assert.Equal("#569CD6", form.ResultAppearance.KeywordColor);
                Assert.False(form.ResultAppearance.ShowLineNumbers);
                Assert.Equal("oracle", form.ResultBehavior.StartupDialect);
                Assert.Equal(FileDropMode.Append, form.ResultBehavior.FileDropMode);
                Assert.True(form.ResultBehavior.DiffViewEnabled);
                Assert.True(form.ResultAutoFormat);
            }
        }

        [Fact]
        public void Cancel_LeavesTheResultsNull()
        {
            using (var form = new OptionsForm(new FormatOptions(), new EditorAppearance(), new BehaviorSettings(), false))
            {
                form.Show();
                form.CancelButton.PerformClick();

                // Cancel sets DialogResult.Cancel. ResultAutoFormat is nullable and, like the
                // other results, stays null when nothing is accepted.
                Assert.Equal(System.Windows.Forms.DialogResult.Cancel, form.DialogResult);

                Assert.Null(form.ResultOptions);
                Assert.Null(form.ResultAppearance);
                Assert.Null(form.ResultBehavior);
                Assert.Null(form.ResultAutoFormat);
            }
        }
    }
}
