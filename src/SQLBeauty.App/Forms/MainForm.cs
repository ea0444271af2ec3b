/*
 * Runs the main window: the constructor loads settings, applies window and editor appearance, and
 * fills the dialect list; the format and one-line buttons and the auto-format timer all go through
 * RunFormatter. RunFormatter writes to the read-only output editor and marks parse errors in the
 * input editor. Opening and saving record the current path and encoding through SetFile, and a
 * later save reuses them without asking. _settings is the shared state that every handler reads or
 * changes. It is written back on close and after the options dialog is accepted.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using NLog;
using SQLBeauty.App.Io;
using SQLBeauty.App.Resources;
using SQLBeauty.App.Settings;
using SQLBeauty.Core;

namespace SQLBeauty.App.Forms
{
    /// <summary>
    /// メインウィンドウ。左の入力を選んだ方言で整形し、右の出力に表示する。
    /// </summary>
    public partial class MainForm : Form
    {
        /// <summary>
        /// Display/pattern pairs separated by '|', shared by the open and save dialogs.
        /// </summary>
        private const string FileFilter = "SQL ファイル (*.sql)|*.sql|すべてのファイル (*.*)|*.*";

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Loaded once in the constructor, changed in place by the handlers, and written to disk
        /// only by SaveSettings.
        /// </summary>
        private readonly AppSettings _settings;
        /// <summary>
        /// Stays null until a file is opened or first saved; while it is null, BtnSave_Click asks
        /// for a path.
        /// </summary>
        private string _filePath;
        /// <summary>
        /// Holds the encoding detected when the file was read, or the one it was saved with; it
        /// always changes together with _filePath in SetFile.
        /// </summary>
        private Encoding _fileEncoding;

        public MainForm()
        {
            // This must run first, because every later line uses controls that it creates.
            InitializeComponent();

            SettingsLoadResult loadResult;
            _settings = SettingsManager.Load(SettingsManager.SettingsPath, out loadResult);
            ReportLoadResult(loadResult);

            // If LoadIcon returns null, the form keeps the icon it already has.
            Icon = IconResources.LoadIcon("SQLBeauty") ?? Icon;
            RestoreWindow(_settings.Window);
            inputEditor.ApplyAppearance(_settings.Editor);
            outputEditor.ApplyAppearance(_settings.Editor);

            // Items are added in AllDialectIds order, so a combo index is also an index into that
            // array; SelectedDialectId depends on this.
            foreach (string id in DialectFactory.AllDialectIds)
            {
                cmbDialect.Items.Add(DialectFactory.Create(id).DialectName);
            }
            // A startup dialect the factory does not know falls back to the default id.
            string startup = DialectFactory.IsKnown(_settings.Behavior.StartupDialect)
                ? _settings.Behavior.StartupDialect
                : DialectFactory.DefaultDialectId;
            // If no id matches, FindIndex gives -1, which leaves nothing selected;
            // SelectedDialectId then uses the first id.
            cmbDialect.SelectedIndex = Array.FindIndex(
                DialectFactory.AllDialectIds, id => string.Equals(id, startup, StringComparison.OrdinalIgnoreCase));

            // Setting Checked raises CheckedChanged, which writes the same value back into
            // _settings.
            btnAutoFormat.Checked = _settings.AutoFormat;
            // Until a file is opened, the label shows the default save encoding.
            lblEncoding.Text = EncodingHelper.DescribeEncoding(EncodingHelper.ToEncoding(_settings.Io.DefaultSaveEncoding));
        }

        /// <summary>
        /// Math.Max turns an empty selection (-1) into index 0.
        /// </summary>
        private string SelectedDialectId => DialectFactory.AllDialectIds[Math.Max(0, cmbDialect.SelectedIndex)];

        /// <summary>
        /// Only a corrupt file that was backed up and an unreadable file produce a message; every
        /// other result starts silently.
        /// </summary>
        private void ReportLoadResult(SettingsLoadResult loadResult)
        {
            string path = SettingsManager.SettingsPath;
            if (loadResult == SettingsLoadResult.CorruptBackedUp)
            {
                Log.Warn("設定ファイルが壊れていたため {0} へ退避し、既定値で起動します", SettingsManager.BrokenPath(path));
                MessageBox.Show(
                    "設定ファイルが壊れていたため、既定の設定で起動します。\r\n壊れていたファイルは次の名前で残しています:\r\n" + SettingsManager.BrokenPath(path),
                    "SQLBeauty", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else if (loadResult == SettingsLoadResult.Unreadable)
            {
                Log.Warn("設定ファイル {0} を読めないため、既定値で起動します", path);
                MessageBox.Show(
                    "設定ファイルを読み込めなかったため、既定の設定で起動します。\r\n" + path,
                    "SQLBeauty", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void RestoreWindow(Settings.WindowState window)
        {
            Size = new Size(window.Width, window.Height);
            // A saved position that lies on no screen is ignored, and the window is centred
            // instead, at the saved size.
            if (window.IsOnAnyScreen())
            {
                StartPosition = FormStartPosition.Manual;
                Location = new Point(window.X, window.Y);
            }
            else
            {
                StartPosition = FormStartPosition.CenterScreen;
            }

            if (window.IsMaximized)
            {
                // Maximizing happens last, so the Size and Location set above remain the bounds
                // the window returns to when restored.
                WindowState = FormWindowState.Maximized;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // This is done in OnLoad, where splitContainer has its real width; a value of 0, a
            // negative value, or one at or beyond the width (for example 1300 on a 1184-wide
            // container) is skipped, and the designer default stays.
            int distance = _settings.Window.SplitterDistance;
            if (distance > 0 && distance < splitContainer.Width)
            {
                splitContainer.SplitterDistance = distance;
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // When the window is maximized or minimized, Bounds is not the normal rectangle, so
            // RestoreBounds supplies it.
            Rectangle bounds = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
            _settings.Window.X = bounds.X;
            _settings.Window.Y = bounds.Y;
            _settings.Window.Width = bounds.Width;
            _settings.Window.Height = bounds.Height;
            _settings.Window.IsMaximized = WindowState == FormWindowState.Maximized;
            _settings.Window.SplitterDistance = splitContainer.SplitterDistance;
            SaveSettings();
        }

        /// <summary>
        /// A failed write is only logged, so closing the window or accepting options never fails
        /// because of settings I/O.
        /// </summary>
        private void SaveSettings()
        {
            try
            {
                SettingsManager.Save(_settings);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "設定ファイルを保存できませんでした");
            }
        }

        private void BtnFormat_Click(object sender, EventArgs e)
        {
            RunFormatter(oneLine: false);
        }

        private void BtnOneLine_Click(object sender, EventArgs e)
        {
            RunFormatter(oneLine: true);
        }

        private void RunFormatter(bool oneLine)
        {
            // A new formatter is created on each run for the currently selected dialect.
            IDialectFormatter formatter = DialectFactory.Create(SelectedDialectId);
            FormatResult result = oneLine
                ? formatter.OneLine(inputEditor.Text, _settings.FormatOptions)
                : formatter.Format(inputEditor.Text, _settings.FormatOptions);

            // ReadOnly is lifted only for this assignment, so the user still cannot edit the
            // output.
            outputEditor.ReadOnly = false;
            outputEditor.Text = result.FormattedSql;
            outputEditor.ReadOnly = true;

            // Highlights from the previous run are cleared before this run's errors are marked.
            inputEditor.ClearErrorHighlights();
            foreach (ParseErrorInfo error in result.Errors)
            {
                inputEditor.HighlightError(error.Line, error.Column);
            }

            if (result.Success)
            {
                // The {2:0} format rounds the elapsed time to whole milliseconds; for example,
                // 12.4 ms is shown as "12 ms".
                lblStatus.Text = string.Format("{0}: {1} ({2:0} ms)",
                    formatter.DialectName, oneLine ? "1行化しました" : "整形しました", result.Duration.TotalMilliseconds);
                return;
            }

            ParseErrorInfo first = result.Errors.Count > 0 ? result.Errors[0] : new ParseErrorInfo { Line = 1, Column = 1 };
            inputEditor.GoToLineColumn(first.Line, first.Column);
            lblStatus.Text = string.Format("エラー {0} 件: {1} 行 {2} 列: {3}",
                result.Errors.Count, first.Line, first.Column, first.Message);
        }

        private void BtnAutoFormat_CheckedChanged(object sender, EventArgs e)
        {
            _settings.AutoFormat = btnAutoFormat.Checked;
            if (!btnAutoFormat.Checked)
            {
                // Stopping here drops any countdown still pending, so no format runs after the
                // toggle is turned off.
                autoFormatTimer.Stop();
            }
        }

        private void InputEditor_TextChanged(object sender, EventArgs e)
        {
            if (btnAutoFormat.Checked)
            {
                // Stop and then Start restarts the 500 ms interval, so formatting waits until
                // typing has paused for 500 ms.
                autoFormatTimer.Stop();
                autoFormatTimer.Start();
            }
        }

        private void AutoFormatTimer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped first, so one pause gives one format run instead of one every
            // 500 ms.
            autoFormatTimer.Stop();
            RunFormatter(oneLine: false);
        }

        private void BtnOpen_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog { Filter = FileFilter, InitialDirectory = _settings.Io.LastDirectory })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    OpenFile(dialog.FileName);
                }
            }
        }

        private void OpenFile(string path)
        {
            Encoding encoding;
            string text = ReadFile(path, out encoding);
            // A null result means ReadFile has already logged the problem and shown it, so the
            // editor and the current file stay as they were.
            if (text == null)
            {
                return;
            }

            // The editor's end-of-line mode is matched to the text before the text is loaded.
            inputEditor.MatchEolModeTo(text);
            inputEditor.Text = text;
            SetFile(path, encoding);
        }

        /// <summary>ファイルを読む。読めないときは知らせて null を返す。</summary>
        private string ReadFile(string path, out Encoding encoding)
        {
            try
            {
                bool lossy;
                string text = EncodingHelper.ReadAllText(path, _settings.Io.DefaultSaveEncoding, out encoding, out lossy);
                // The lossy text is still returned and shown; the user is only warned.
                if (lossy)
                {
                    MessageBox.Show(this,
                        EncodingHelper.DescribeEncoding(encoding) + " として読めないバイトがありました。\r\n" +
                        "読めなかった部分は置き換えて表示しています。このまま保存するとその部分は変わります。",
                        "SQLBeauty", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                return text;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                Log.Error(ex, "ファイル {0} を読み込めませんでした", path);
                MessageBox.Show(this, "ファイルを読み込めませんでした。\r\n" + ex.Message, "SQLBeauty", MessageBoxButtons.OK, MessageBoxIcon.Error);
                encoding = null;
                return null;
            }
        }

        /// <summary>
        /// This runs only after a successful read or write, and it updates path, encoding, last
        /// folder, title and label together.
        /// </summary>
        private void SetFile(string path, Encoding encoding)
        {
            _filePath = path;
            _fileEncoding = encoding;
            _settings.Io.LastDirectory = Path.GetDirectoryName(path);
            Text = Path.GetFileName(path) + " - SQLBeauty";
            lblEncoding.Text = EncodingHelper.DescribeEncoding(encoding);
        }

        private void BtnSave_Click(object sender, EventArgs e)
        {
            string path = _filePath;
            Encoding encoding = _fileEncoding;
            // A file that was never opened or saved gets a path from the dialog and the configured
            // default encoding; cancelling stops here and changes nothing.
            if (path == null)
            {
                using (var dialog = new SaveFileDialog { Filter = FileFilter, InitialDirectory = _settings.Io.LastDirectory })
                {
                    if (dialog.ShowDialog(this) != DialogResult.OK)
                    {
                        return;
                    }
                    path = dialog.FileName;
                }
                encoding = EncodingHelper.ToEncoding(_settings.Io.DefaultSaveEncoding);
            }

            // The input editor's text is saved, not the formatted output.
            string text = inputEditor.Text;
            try
            {
                try
                {
                    // The first write is strict; a character the encoding cannot represent raises
                    // EncoderFallbackException, and the user then chooses between writing with '?'
                    // replacements and not saving at all.
                    EncodingHelper.WriteAllText(path, text, encoding);
                }
                catch (EncoderFallbackException ex)
                {
                    List<string> unrepresentable = EncodingHelper.FindUnrepresentable(text, encoding);
                    DialogResult answer = MessageBox.Show(this,
                        ex.Message + "\r\n\r\n表せない文字: " + string.Join(" ", unrepresentable) +
                        "\r\n\r\nこれらの文字を '?' に置き換えて保存しますか？ (「いいえ」で保存しません)",
                        "SQLBeauty", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (answer != DialogResult.Yes)
                    {
                        return;
                    }
                    EncodingHelper.WriteAllText(path, text, encoding, allowReplace: true);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                Log.Error(ex, "ファイル {0} を保存できませんでした", path);
                MessageBox.Show(this, "ファイルを保存できませんでした。\r\n" + ex.Message, "SQLBeauty", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Only a successful write records the path and encoding, so a new file's later saves
            // skip the dialog.
            SetFile(path, encoding);
            lblStatus.Text = "保存しました: " + path;
        }

        private void InputEditor_DragEnter(object sender, DragEventArgs e)
        {
            // Only file drops get the Copy effect; other data keeps the default effect and is
            // refused.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
            }
        }

        private void InputEditor_DragDrop(object sender, DragEventArgs e)
        {
            var files = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (files == null || files.Length == 0)
            {
                return;
            }

            // Only the first dropped file is used. Replace mode opens it as the current file;
            // otherwise its text is appended, and the current path and encoding stay unchanged.
            if (_settings.Behavior.FileDropMode == FileDropMode.Replace)
            {
                OpenFile(files[0]);
                return;
            }

            Encoding encoding;
            string text = ReadFile(files[0], out encoding);
            if (text != null)
            {
                inputEditor.AppendText(text);
            }
        }

        private void BtnOptions_Click(object sender, EventArgs e)
        {
            using (var dialog = new OptionsForm(_settings.FormatOptions, _settings.Editor, _settings.Behavior, _settings.AutoFormat))
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                _settings.FormatOptions = dialog.ResultOptions;
                _settings.Editor = dialog.ResultAppearance;
                _settings.Behavior = dialog.ResultBehavior;
                // A null ResultAutoFormat keeps the current auto-format setting.
                _settings.AutoFormat = dialog.ResultAutoFormat ?? _settings.AutoFormat;
            }

            // The changed settings are applied to both editors and the toggle, then saved at once
            // instead of waiting for close.
            inputEditor.ApplyAppearance(_settings.Editor);
            outputEditor.ApplyAppearance(_settings.Editor);
            btnAutoFormat.Checked = _settings.AutoFormat;
            SaveSettings();
        }
    }
}
