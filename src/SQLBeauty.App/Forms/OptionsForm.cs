/*
 * Loads the current format, appearance and behavior settings plus the auto-format flag into the
 * dialog's controls, lets the user edit them, and on OK builds new settings objects from the
 * controls into the Result properties. The constructor must call InitializeComponent before
 * anything else, because every later step reads or writes controls created there. Each Load method
 * has a matching Build method, and both apply the same fallbacks, so loading and then building
 * unchanged controls gives back equivalent values. The colour buttons' BackColor holds the chosen
 * colours between load and build, and the DiffViewEnabled value passes through a field the dialog
 * never edits.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SQLBeauty.App.Settings;
using SQLBeauty.Core;

namespace SQLBeauty.App.Forms
{
    public partial class OptionsForm : Form
    {
        /// <summary>
        /// The four Result properties are set only by the OK handler and cleared by the Cancel
        /// handler, so callers should read them only after an OK result.
        /// </summary>
        public FormatOptions ResultOptions { get; private set; }
        public EditorAppearance ResultAppearance { get; private set; }
        public BehaviorSettings ResultBehavior { get; private set; }
        /// <summary>
        /// Nullable so that a cancelled dialog reports null rather than a misleading false.
        /// </summary>
        public bool? ResultAutoFormat { get; private set; }

        /// <summary>
        /// The three settings objects are checked for null up front because the Load methods
        /// dereference them without checks.
        /// </summary>
        public OptionsForm(FormatOptions currentOptions, EditorAppearance currentAppearance, BehaviorSettings currentBehavior, bool currentAutoFormat)
        {
            if (currentOptions == null) throw new ArgumentNullException("currentOptions");
            if (currentAppearance == null) throw new ArgumentNullException("currentAppearance");
            if (currentBehavior == null) throw new ArgumentNullException("currentBehavior");

            // BuildBehavior creates a fresh BehaviorSettings, so this captured value is what it
            // copies back into DiffViewEnabled.
            _diffViewEnabled = currentBehavior.DiffViewEnabled;  // ダイアログが扱わない項目を保持

            InitializeComponent();
            WireColorButtonHandlers();
            PopulateFontList();

            LoadFromOptions(currentOptions);
            LoadFromAppearance(currentAppearance);
            LoadFromBehavior(currentBehavior, currentAutoFormat);
        }

        /// <summary>
        /// For each two-choice enum, a value matching neither option leaves both radios unchecked,
        /// and BuildOptions then falls back to Space or Trailing.
        /// </summary>
        private void LoadFromOptions(FormatOptions options)
        {
            rdoIndentSpace.Checked = options.IndentChar == IndentChar.Space;
            rdoIndentTab.Checked = options.IndentChar == IndentChar.Tab;
            // NumericUpDown.Value throws when set outside Minimum/Maximum, so values are clamped
            // to the designer's 1–16 range first; for example, 0 becomes 1 and 20 becomes 16.
            numIndentSize.Value = Clamp(options.IndentSize, 1, 16);

            // Unknown keyword-case values fall back to Upper, but unknown function-case values
            // fall back to Preserve; BuildOptions uses the same fallbacks in its else branches.
            switch (options.KeywordCase)
            {
                case KeywordCaseOption.Lower: rdoKwLower.Checked = true; break;
                case KeywordCaseOption.Preserve: rdoKwPreserve.Checked = true; break;
                default: rdoKwUpper.Checked = true; break;
            }

            switch (options.FunctionCase)
            {
                case KeywordCaseOption.Upper: rdoFnUpper.Checked = true; break;
                case KeywordCaseOption.Lower: rdoFnLower.Checked = true; break;
                default: rdoFnPreserve.Checked = true; break;
            }

            rdoCommaTrailing.Checked = options.CommaPosition == CommaPosition.Trailing;
            rdoCommaLeading.Checked = options.CommaPosition == CommaPosition.Leading;

            rdoAndOrTrailing.Checked = options.AndOrPosition == AndOrPosition.Trailing;
            rdoAndOrLeading.Checked = options.AndOrPosition == AndOrPosition.Leading;

            chkAsOnNewLine.Checked = options.AsOnNewLine;
            chkJoinOnNewLine.Checked = options.JoinOnNewLine;
            chkExpandInList.Checked = options.ExpandInList;
            chkExpandBetween.Checked = options.ExpandBetween;
            chkExpandCase.Checked = options.ExpandCase;

            numMaxLineWidth.Value = Clamp(options.MaxLineWidth, 40, 500);
        }

        /// <summary>
        /// Starts from a new FormatOptions, so any property not assigned here keeps that type's
        /// constructor default instead of the caller's value.
        /// </summary>
        private FormatOptions BuildOptions()
        {
            var opts = new FormatOptions();

            opts.IndentChar = rdoIndentTab.Checked ? IndentChar.Tab : IndentChar.Space;
            opts.IndentSize = (int)numIndentSize.Value;

            if (rdoKwLower.Checked) opts.KeywordCase = KeywordCaseOption.Lower;
            else if (rdoKwPreserve.Checked) opts.KeywordCase = KeywordCaseOption.Preserve;
            else opts.KeywordCase = KeywordCaseOption.Upper;

            if (rdoFnLower.Checked) opts.FunctionCase = KeywordCaseOption.Lower;
            else if (rdoFnUpper.Checked) opts.FunctionCase = KeywordCaseOption.Upper;
            else opts.FunctionCase = KeywordCaseOption.Preserve;

            opts.CommaPosition = rdoCommaLeading.Checked ? CommaPosition.Leading : CommaPosition.Trailing;
            opts.AndOrPosition = rdoAndOrLeading.Checked ? AndOrPosition.Leading : AndOrPosition.Trailing;

            opts.AsOnNewLine = chkAsOnNewLine.Checked;
            opts.JoinOnNewLine = chkJoinOnNewLine.Checked;
            opts.ExpandInList = chkExpandInList.Checked;
            opts.ExpandBetween = chkExpandBetween.Checked;
            opts.ExpandCase = chkExpandCase.Checked;

            opts.MaxLineWidth = (int)numMaxLineWidth.Value;

            return opts;
        }

        /// <summary>
        /// Adds every installed family name; if enumeration throws, a fixed list of four common
        /// names is added instead.
        /// </summary>
        private void PopulateFontList()
        {
            try
            {
                using (var fonts = new System.Drawing.Text.InstalledFontCollection())
                {
                    foreach (var family in fonts.Families)
                    {
                        cmbFontName.Items.Add(family.Name);
                    }
                }
            }
            catch (Exception)
            {
                cmbFontName.Items.AddRange(new object[] { "Consolas", "MS Gothic", "Yu Gothic UI", "Meiryo" });
            }
            // "DropDown" スタイルでも Text には手入力可能。空の場合は Consolas を既定値とする。
        }

        private void LoadFromAppearance(EditorAppearance appearance)
        {
            // A blank or whitespace-only font name is shown as Consolas, the same fallback
            // BuildAppearance applies.
            cmbFontName.Text = string.IsNullOrWhiteSpace(appearance.FontName) ? "Consolas" : appearance.FontName;
            // Clamps to the control's own limits (6–32); a stored size of 40 shows as 32.
            numFontSize.Value = Clamp(appearance.FontSize, (int)numFontSize.Minimum, (int)numFontSize.Maximum);
            chkShowLineNumbers.Checked = appearance.ShowLineNumbers;

            // Each colour slot has its own fallback for empty or unparseable text, so a bad
            // background value shows white while a bad keyword value shows blue.
            btnColorBackground.BackColor = ParseColor(appearance.BackgroundColor, Color.White);
            btnColorForeground.BackColor = ParseColor(appearance.ForegroundColor, Color.Black);
            btnColorKeyword.BackColor = ParseColor(appearance.KeywordColor, Color.Blue);
            btnColorFunction.BackColor = ParseColor(appearance.FunctionColor, Color.DarkCyan);
            btnColorComment.BackColor = ParseColor(appearance.CommentColor, Color.Green);
            btnColorString.BackColor = ParseColor(appearance.StringColor, Color.Red);
            btnColorNumber.BackColor = ParseColor(appearance.NumberColor, Color.Olive);
            btnColorOperator.BackColor = ParseColor(appearance.OperatorColor, Color.Black);

            // Runs after all eight BackColors are set so that each button's text contrast matches
            // its new colour.
            UpdateColorButtonForeColors();
        }

        /// <summary>
        /// Colours are read back from the button BackColors and written as #RRGGBB strings through
        /// ToHex.
        /// </summary>
        private EditorAppearance BuildAppearance()
        {
            var fontSize = (int)numFontSize.Value;
            return new EditorAppearance
            {
                FontName = string.IsNullOrWhiteSpace(cmbFontName.Text) ? "Consolas" : cmbFontName.Text.Trim(),
                FontSize = fontSize > 0 ? fontSize : 11,
                ShowLineNumbers = chkShowLineNumbers.Checked,
                BackgroundColor = ToHex(btnColorBackground.BackColor),
                ForegroundColor = ToHex(btnColorForeground.BackColor),
                KeywordColor = ToHex(btnColorKeyword.BackColor),
                FunctionColor = ToHex(btnColorFunction.BackColor),
                CommentColor = ToHex(btnColorComment.BackColor),
                StringColor = ToHex(btnColorString.BackColor),
                NumberColor = ToHex(btnColorNumber.BackColor),
                OperatorColor = ToHex(btnColorOperator.BackColor)
            };
        }

        /// <summary>
        /// A single handler serves all eight colour buttons; the sender identifies which button's
        /// BackColor to edit, and Cancel in the colour dialog leaves it unchanged.
        /// </summary>
        private void OnColorButton_Click(object sender, EventArgs e)
        {
            var btn = sender as Button;
            if (btn == null) return;

            using (var dialog = new ColorDialog())
            {
                dialog.Color = btn.BackColor;
                dialog.FullOpen = true;
                dialog.AnyColor = true;
                dialog.SolidColorOnly = false;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    btn.BackColor = dialog.Color;
                    UpdateColorButtonForeColor(btn);
                }
            }
        }

        private void UpdateColorButtonForeColor(Button btn)
        {
            var c = btn.BackColor;
            // Weighted brightness on a 0–255 scale; for #569CD6, (86·299 + 156·587 + 214·114)/1000
            // = 141, which is at least 128 and so gives black text, while #1E1E1E gives 30 and
            // white text.
            var luminance = (c.R * 299 + c.G * 587 + c.B * 114) / 1000;
            btn.ForeColor = luminance < 128 ? Color.White : Color.Black;
        }

        private void UpdateColorButtonForeColors()
        {
            UpdateColorButtonForeColor(btnColorBackground);
            UpdateColorButtonForeColor(btnColorForeground);
            UpdateColorButtonForeColor(btnColorKeyword);
            UpdateColorButtonForeColor(btnColorFunction);
            UpdateColorButtonForeColor(btnColorComment);
            UpdateColorButtonForeColor(btnColorString);
            UpdateColorButtonForeColor(btnColorNumber);
            UpdateColorButtonForeColor(btnColorOperator);
        }

        /// <summary>
        /// These handlers and texts are applied in code after InitializeComponent; the background
        /// and foreground buttons show their role, and the rest show sample text drawn in the
        /// contrast colour.
        /// </summary>
        private void WireColorButtonHandlers()
        {
            btnColorBackground.Click += OnColorButton_Click;
            btnColorForeground.Click += OnColorButton_Click;
            btnColorKeyword.Click += OnColorButton_Click;
            btnColorFunction.Click += OnColorButton_Click;
            btnColorComment.Click += OnColorButton_Click;
            btnColorString.Click += OnColorButton_Click;
            btnColorNumber.Click += OnColorButton_Click;
            btnColorOperator.Click += OnColorButton_Click;

            btnColorBackground.Text = "背景";
            btnColorForeground.Text = "前景";
            btnColorKeyword.Text = "Sample";
            btnColorFunction.Text = "Sample";
            btnColorComment.Text = "Sample";
            btnColorString.Text = "Sample";
            btnColorNumber.Text = "Sample";
            btnColorOperator.Text = "Sample";
        }

        private void BtnPresetLight_Click(object sender, EventArgs e)
        {
            // The current font, size and line-number choices are copied from the controls so that
            // reloading through LoadFromAppearance changes only the colours; nothing is committed
            // until OK.
            var preset = new EditorAppearance
            {
                FontName = cmbFontName.Text,
                FontSize = (int)numFontSize.Value,
                ShowLineNumbers = chkShowLineNumbers.Checked,
                BackgroundColor = "#FFFFFF",
                ForegroundColor = "#000000",
                KeywordColor = "#0000FF",
                FunctionColor = "#008B8B",
                CommentColor = "#008000",
                StringColor = "#FF0000",
                NumberColor = "#808000",
                OperatorColor = "#000000"
            };
            LoadFromAppearance(preset);
        }

        private void BtnPresetDark_Click(object sender, EventArgs e)
        {
            var preset = new EditorAppearance
            {
                FontName = cmbFontName.Text,
                FontSize = (int)numFontSize.Value,
                ShowLineNumbers = chkShowLineNumbers.Checked,
                BackgroundColor = "#1E1E1E",
                ForegroundColor = "#D4D4D4",
                KeywordColor = "#569CD6",
                FunctionColor = "#DCDCAA",
                CommentColor = "#6A9955",
                StringColor = "#CE9178",
                NumberColor = "#B5CEA8",
                OperatorColor = "#D4D4D4"
            };
            LoadFromAppearance(preset);
        }

        /// <summary>
        /// The auto-format flag arrives as a separate argument because BehaviorSettings carries no
        /// such property.
        /// </summary>
        private void LoadFromBehavior(BehaviorSettings behavior, bool autoFormat)
        {
            cmbStartupDialect.SelectedIndex = DialectIdToIndex(behavior.StartupDialect);
            chkBehaviorAutoFormat.Checked = autoFormat;
            // An unrecognised drop mode leaves both radios unchecked, and BuildBehavior then
            // yields Replace.
            rdoDropReplace.Checked = behavior.FileDropMode == FileDropMode.Replace;
            rdoDropAppend.Checked = behavior.FileDropMode == FileDropMode.Append;
            chkTrayResident.Checked = behavior.TrayResident;
        }

        /// <summary>
        /// A new object is built, so DiffViewEnabled must come from the field captured in the
        /// constructor.
        /// </summary>
        private BehaviorSettings BuildBehavior()
        {
            return new BehaviorSettings
            {
                StartupDialect = IndexToDialectId(cmbStartupDialect.SelectedIndex),
                FileDropMode = rdoDropAppend.Checked ? FileDropMode.Append : FileDropMode.Replace,
                TrayResident = chkTrayResident.Checked,
                DiffViewEnabled = _diffViewEnabled
            };
        }

        /// <summary>
        /// Index i must match item i of cmbStartupDialect in the designer; reordering one without
        /// the other maps selections to the wrong dialect.
        /// </summary>
        private static readonly string[] DialectIds = { "tsql", "mysql", "postgresql", "sqlite", "oracle" };

        /// <summary>
        /// Null, empty or unknown ids map to index 0 (tsql); the match ignores case, so "MySQL"
        /// maps to 1.
        /// </summary>
        private static int DialectIdToIndex(string id)
        {
            if (string.IsNullOrEmpty(id)) return 0;
            for (var i = 0; i < DialectIds.Length; i++)
            {
                if (string.Equals(DialectIds[i], id, StringComparison.OrdinalIgnoreCase)) return i;
            }
            return 0;
        }

        private static string IndexToDialectId(int index)
        {
            // SelectedIndex is -1 when nothing is selected, which falls back to tsql.
            if (index < 0 || index >= DialectIds.Length) return DialectIds[0];
            return DialectIds[index];
        }

        /// <summary>
        /// All four results are built together, so after OK none of them is null.
        /// </summary>
        private void BtnOk_Click(object sender, EventArgs e)
        {
            ResultOptions = BuildOptions();
            ResultAppearance = BuildAppearance();
            ResultBehavior = BuildBehavior();
            ResultAutoFormat = chkBehaviorAutoFormat.Checked;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            ResultOptions = null;
            ResultAppearance = null;
            ResultBehavior = null;
            ResultAutoFormat = null;
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Resets only the tab that is showing; any tab other than Appearance or Behavior resets
        /// the format rules. Resetting the Behavior tab also clears the auto-format checkbox.
        /// </summary>
        private void BtnReset_Click(object sender, EventArgs e)
        {
            if (tabControl.SelectedTab == tabAppearance)
            {
                LoadFromAppearance(EditorAppearance.CreateDefault());
                return;
            }
            if (tabControl.SelectedTab == tabBehavior)
            {
                LoadFromBehavior(BehaviorSettings.CreateDefault(), autoFormat: false);
                return;
            }
            LoadFromOptions(FormatOptions.CreateDefault());
        }

        /// <summary>
        /// Returns decimal so the result can be assigned straight to NumericUpDown.Value.
        /// </summary>
        private static decimal Clamp(int value, int min, int max)
        {
            if (value < min) return min;
            if (value > max) return max;
            return value;
        }

        /// <summary>
        /// Any exception from ColorTranslator.FromHtml is caught and the fallback is returned, so a
        /// malformed stored colour never stops the dialog from opening.
        /// </summary>
        private static Color ParseColor(string hex, Color fallback)
        {
            if (string.IsNullOrWhiteSpace(hex)) return fallback;
            try
            {
                return ColorTranslator.FromHtml(hex);
            }
            catch (Exception)
            {
                return fallback;
            }
        }

        private static string ToHex(Color c)
        {
            // The alpha channel is dropped; for example, Color.DarkCyan becomes "#008B8B".
            return string.Format("#{0:X2}{1:X2}{2:X2}", c.R, c.G, c.B);
        }
    }
}
