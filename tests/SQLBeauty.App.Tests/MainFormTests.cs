/*
 * Drives MainForm end to end: it finds toolbar items and editors by name, clicks or sets them as a
 * user would, then checks the output editor, status label, title bar and files on disk. Settings
 * are saved to SettingsManager.SettingsPath before a form is constructed, so the constructor picks
 * them up. Closing a form writes them back, and the last test reads the result with
 * SettingsManager.Load.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using SQLBeauty.App.Controls;
using SQLBeauty.App.Forms;
using SQLBeauty.App.Settings;
using Xunit;

namespace SQLBeauty.App.Tests
{
    /// <summary>
    /// Drives the real MainForm. It reads and writes settings.json beside the running program
    /// (SettingsManager.SettingsPath): each test starts without one, and what was there is put back.
    /// </summary>
    public sealed class MainFormTests : IDisposable
    {
        private readonly string _path = SettingsManager.SettingsPath;
        /// <summary>
        /// Stays null when no settings file existed, so Dispose then leaves none behind.
        /// </summary>
        private readonly byte[] _saved;

        public MainFormTests()
        {
            _saved = File.Exists(_path) ? File.ReadAllBytes(_path) : null;
            File.Delete(_path);
        }

        public void Dispose()
        {
            File.Delete(_path);
            if (_saved != null)
            {
                File.WriteAllBytes(_path, _saved);
            }
        }

        private static ToolStripItem Item(Form form, string name)
        {
            // Searches every ToolStrip placed directly on the form and takes the first strip that
            // has an item with this name. First throws if none does.
            return form.Controls.OfType<ToolStrip>().Select(strip => strip.Items[name]).First(item => item != null);
        }

        private static SqlEditor Editor(Form form, string name)
        {
            // Find with true also searches nested controls. Single throws if the name is missing
            // or occurs more than once.
            return (SqlEditor)form.Controls.Find(name, true).Single();
        }

        [Fact]
        public void Format_PutsTheFormattedTSqlInTheOutput()
        {
            using (var form = new MainForm())
            {
                Editor(form, "inputEditor").Text = "select a, b from t where a in (1,2)";
                Item(form, "btnFormat").PerformClick();

                // Line breaks are normalized so the check holds whatever EolMode the output editor
                // uses. Clause bodies line up after the keyword column, and the script ends with a
                // semicolon and a blank line.
                Assert.Equal("SELECT a,\n       b\nFROM   t\nWHERE  a IN (1, 2);\n\n",
                    Editor(form, "outputEditor").Text.Replace("\r\n", "\n"));
                Assert.StartsWith("T-SQL: 整形しました", Item(form, "lblStatus").Text);
            }
        }

        [Fact]
        public void Format_SyntaxErrorMovesTheCaretToItsLineAndNamesItInTheStatus()
        {
            using (var form = new MainForm())
            {
                SqlEditor input = Editor(form, "inputEditor");
                input.Text = "select 1\nselect from where";
                Item(form, "btnFormat").PerformClick();

                // A failed format puts the caret on the error. Line index 1 (the second line) at
                // offset 7 matches the 1-based numbers 2 and 8 in the status text. The output
                // editor receives the input unchanged.
                Assert.Equal(1, input.GetLineFromCharIndex(input.SelectionStart));
                Assert.Equal(input.Lines[1].Position + 7, input.SelectionStart);
                Assert.StartsWith("エラー 1 件: 2 行 8 列:", Item(form, "lblStatus").Text);
                Assert.Equal(input.Text, Editor(form, "outputEditor").Text);
            }
        }

        [Fact]
        public void OneLine_PutsTheScriptOnOneLine()
        {
            using (var form = new MainForm())
            {
                Editor(form, "inputEditor").Text = "select a\nfrom t\nwhere a = 1";
                Item(form, "btnOneLine").PerformClick();

                // One-line mode leaves no trailing line break, unlike Format.
                Assert.Equal("SELECT a FROM t WHERE a = 1;", Editor(form, "outputEditor").Text);
            }
        }

        [Fact]
        public void Start_TakesDialectAppearanceAndAutoFormatFromTheSettings()
        {
            var settings = AppSettings.CreateDefault();
            // Settings hold lowercase dialect ids, while the combo shows display names. Further
            // down, the unknown id "db2" falls back to T-SQL.
            settings.Behavior.StartupDialect = "postgresql";
            settings.Editor.BackgroundColor = "#1E1E1E";
            settings.AutoFormat = true;
            SettingsManager.Save(settings, _path);

            using (var form = new MainForm())
            {
                Assert.Equal("PostgreSQL", ((ToolStripComboBox)Item(form, "cmbDialect")).SelectedItem);
                Assert.Equal(ColorTranslator.FromHtml("#1E1E1E"), Editor(form, "inputEditor").BackColor);
                Assert.Equal(ColorTranslator.FromHtml("#1E1E1E"), Editor(form, "outputEditor").BackColor);
                Assert.True(((ToolStripButton)Item(form, "btnAutoFormat")).Checked);
            }

            settings.Behavior.StartupDialect = "db2";
            SettingsManager.Save(settings, _path);
            using (var form = new MainForm())
            {
                Assert.Equal("T-SQL", ((ToolStripComboBox)Item(form, "cmbDialect")).SelectedItem);
            }
        }

        [Fact]
        public void AutoFormat_FormatsHalfASecondAfterTypingStops()
        {
            using (var form = new MainForm())
            {
                // Auto-format is switched on before the text is set, so setting the text starts
                // the delay. The output must still be empty immediately afterwards.
                Item(form, "btnAutoFormat").PerformClick();
                Editor(form, "inputEditor").Text = "select 1";
                SqlEditor output = Editor(form, "outputEditor");
                Assert.Equal(string.Empty, output.Text);

                // Pumps the message loop so the timer can fire. The 5-second cap makes a missing
                // tick fail the test instead of hanging it.
                DateTime until = DateTime.Now.AddSeconds(5);
                while (output.Text.Length == 0 && DateTime.Now < until)
                {
                    Application.DoEvents();
                    Thread.Sleep(20);
                }

                Assert.Equal("SELECT 1;", output.Text.Trim());
            }
        }

        private static void Drop(SqlEditor editor, string path)
        {
            // OnDragDrop is protected, so it is invoked through reflection to deliver a FileDrop
            // payload the way a real drop would, without a mouse.
            var data = new DataObject(DataFormats.FileDrop, new[] { path });
            typeof(Control).GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(editor, new object[]
            {
                new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy)
            });
        }

        [Fact]
        public void DroppedFile_OpensInItsEncodingAndSavesBackWithItsLineEndings()
        {
            string path = Path.Combine(Path.GetTempPath(), "SQLBeautyTests-" + Guid.NewGuid().ToString("N") + ".sql");
            // Code page 20932 is EUC-JP. The CRLF breaks in the file are what the save below must
            // preserve.
            Encoding eucJp = Encoding.GetEncoding(20932);
            File.WriteAllBytes(path, eucJp.GetBytes("-- 社員の一覧\r\nselect 名前\r\n"));
            try
            {
                using (var form = new MainForm())
                {
                    SqlEditor input = Editor(form, "inputEditor");
                    input.Text = "old";
                    Drop(input, path);

                    Assert.Equal("-- 社員の一覧\r\nselect 名前\r\n", input.Text);
                    Assert.Equal("EUC-JP", Item(form, "lblEncoding").Text);
                    Assert.StartsWith(Path.GetFileName(path), form.Text);

                    // AppendText adds a bare "\n", yet the saved bytes use "\r\n" throughout. This
                    // shows that saving writes the line ending detected when the file was opened.
                    input.AppendText("from 社員\n");
                    Item(form, "btnSave").PerformClick();
                    Assert.Equal(eucJp.GetBytes("-- 社員の一覧\r\nselect 名前\r\nfrom 社員\r\n"), File.ReadAllBytes(path));
                }

                var settings = AppSettings.CreateDefault();
                // In Append mode the dropped file is added after the existing text instead of
                // replacing it. In this mode the expected encoding label is UTF-8.
                settings.Behavior.FileDropMode = FileDropMode.Append;
                SettingsManager.Save(settings, _path);
                using (var form = new MainForm())
                {
                    SqlEditor input = Editor(form, "inputEditor");
                    input.Text = "-- before\r\n";
                    Drop(input, path);

                    Assert.Equal("-- before\r\n-- 社員の一覧\r\nselect 名前\r\nfrom 社員\r\n", input.Text);
                    Assert.Equal("UTF-8", Item(form, "lblEncoding").Text);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void Close_SavesTheWindowAndTheNextStartRestoresIt()
        {
            using (var form = new MainForm())
            {
                // The form is shown first so size and splitter changes apply to a real window. The
                // form is closed explicitly before disposal, because closing is what stores the
                // window state read back below.
                form.Show();
                form.Size = new Size(900, 600);
                ((SplitContainer)form.Controls.Find("splitContainer", true).Single()).SplitterDistance = 321;
                Item(form, "btnAutoFormat").PerformClick();
                form.Close();
            }

            AppSettings saved = SettingsManager.Load(_path);
            Assert.Equal(900, saved.Window.Width);
            Assert.Equal(600, saved.Window.Height);
            Assert.Equal(321, saved.Window.SplitterDistance);
            Assert.True(saved.AutoFormat);

            using (var form = new MainForm())
            {
                Assert.Equal(new Size(900, 600), form.Size);
            }
        }
    }
}
