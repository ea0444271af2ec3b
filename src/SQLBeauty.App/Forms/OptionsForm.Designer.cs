using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SQLBeauty.App.Settings;
using SQLBeauty.Core;

namespace SQLBeauty.App.Forms
{
    public partial class OptionsForm : Form
    {
        private readonly bool _diffViewEnabled;
        private IContainer components = null;

        private TabControl tabControl;
        private TabPage tabFormatRules;
        private TabPage tabAppearance;
        private TabPage tabBehavior;

        private GroupBox grpIndent;
        private RadioButton rdoIndentSpace;
        private RadioButton rdoIndentTab;
        private Label lblIndentSize;
        private NumericUpDown numIndentSize;

        private GroupBox grpKeywordCase;
        private RadioButton rdoKwUpper;
        private RadioButton rdoKwLower;
        private RadioButton rdoKwPreserve;

        private GroupBox grpFunctionCase;
        private RadioButton rdoFnUpper;
        private RadioButton rdoFnLower;
        private RadioButton rdoFnPreserve;

        private GroupBox grpComma;
        private RadioButton rdoCommaTrailing;
        private RadioButton rdoCommaLeading;

        private GroupBox grpAndOr;
        private RadioButton rdoAndOrTrailing;
        private RadioButton rdoAndOrLeading;

        private GroupBox grpExpand;
        private CheckBox chkAsOnNewLine;
        private CheckBox chkJoinOnNewLine;
        private CheckBox chkExpandInList;
        private CheckBox chkExpandBetween;
        private CheckBox chkExpandCase;

        private GroupBox grpLineWidth;
        private Label lblMaxLineWidth;
        private NumericUpDown numMaxLineWidth;

        private Label lblFormatRulesNote;

        private GroupBox grpFont;
        private Label lblFontName;
        private ComboBox cmbFontName;
        private Label lblFontSize;
        private NumericUpDown numFontSize;

        private GroupBox grpLineNumbers;
        private CheckBox chkShowLineNumbers;

        private GroupBox grpColors;
        private Label lblColorBackground;
        private Button btnColorBackground;
        private Label lblColorForeground;
        private Button btnColorForeground;
        private Label lblColorKeyword;
        private Button btnColorKeyword;
        private Label lblColorFunction;
        private Button btnColorFunction;
        private Label lblColorComment;
        private Button btnColorComment;
        private Label lblColorString;
        private Button btnColorString;
        private Label lblColorNumber;
        private Button btnColorNumber;
        private Label lblColorOperator;
        private Button btnColorOperator;

        private GroupBox grpThemePreset;
        private Button btnPresetLight;
        private Button btnPresetDark;

        private GroupBox grpStartupDialect;
        private Label lblStartupDialect;
        private ComboBox cmbStartupDialect;

        private GroupBox grpAutoFormatBehavior;
        private CheckBox chkBehaviorAutoFormat;

        private GroupBox grpFileDropMode;
        private RadioButton rdoDropReplace;
        private RadioButton rdoDropAppend;

        private GroupBox grpTrayResident;
        private CheckBox chkTrayResident;

        private Label lblBehaviorNote;

        private Button btnOk;
        private Button btnCancel;
        private Button btnReset;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();

            this.tabControl = new TabControl();
            this.tabFormatRules = new TabPage();
            this.tabAppearance = new TabPage();
            this.tabBehavior = new TabPage();

            // 整形ルールタブ
            this.grpIndent = new GroupBox();
            this.rdoIndentSpace = new RadioButton();
            this.rdoIndentTab = new RadioButton();
            this.lblIndentSize = new Label();
            this.numIndentSize = new NumericUpDown();

            this.grpKeywordCase = new GroupBox();
            this.rdoKwUpper = new RadioButton();
            this.rdoKwLower = new RadioButton();
            this.rdoKwPreserve = new RadioButton();

            this.grpFunctionCase = new GroupBox();
            this.rdoFnUpper = new RadioButton();
            this.rdoFnLower = new RadioButton();
            this.rdoFnPreserve = new RadioButton();

            this.grpComma = new GroupBox();
            this.rdoCommaTrailing = new RadioButton();
            this.rdoCommaLeading = new RadioButton();

            this.grpAndOr = new GroupBox();
            this.rdoAndOrTrailing = new RadioButton();
            this.rdoAndOrLeading = new RadioButton();

            this.grpExpand = new GroupBox();
            this.chkAsOnNewLine = new CheckBox();
            this.chkJoinOnNewLine = new CheckBox();
            this.chkExpandInList = new CheckBox();
            this.chkExpandBetween = new CheckBox();
            this.chkExpandCase = new CheckBox();

            this.grpLineWidth = new GroupBox();
            this.lblMaxLineWidth = new Label();
            this.numMaxLineWidth = new NumericUpDown();

            this.lblFormatRulesNote = new Label();

            // 表示タブ
            this.grpFont = new GroupBox();
            this.lblFontName = new Label();
            this.cmbFontName = new ComboBox();
            this.lblFontSize = new Label();
            this.numFontSize = new NumericUpDown();

            this.grpLineNumbers = new GroupBox();
            this.chkShowLineNumbers = new CheckBox();

            this.grpColors = new GroupBox();
            this.lblColorBackground = new Label();
            this.btnColorBackground = new Button();
            this.lblColorForeground = new Label();
            this.btnColorForeground = new Button();
            this.lblColorKeyword = new Label();
            this.btnColorKeyword = new Button();
            this.lblColorFunction = new Label();
            this.btnColorFunction = new Button();
            this.lblColorComment = new Label();
            this.btnColorComment = new Button();
            this.lblColorString = new Label();
            this.btnColorString = new Button();
            this.lblColorNumber = new Label();
            this.btnColorNumber = new Button();
            this.lblColorOperator = new Label();
            this.btnColorOperator = new Button();

            this.grpThemePreset = new GroupBox();
            this.btnPresetLight = new Button();
            this.btnPresetDark = new Button();

            // 動作タブ
            this.grpStartupDialect = new GroupBox();
            this.lblStartupDialect = new Label();
            this.cmbStartupDialect = new ComboBox();

            this.grpAutoFormatBehavior = new GroupBox();
            this.chkBehaviorAutoFormat = new CheckBox();

            this.grpFileDropMode = new GroupBox();
            this.rdoDropReplace = new RadioButton();
            this.rdoDropAppend = new RadioButton();

            this.grpTrayResident = new GroupBox();
            this.chkTrayResident = new CheckBox();

            this.lblBehaviorNote = new Label();

            this.btnOk = new Button();
            this.btnCancel = new Button();
            this.btnReset = new Button();

            ((ISupportInitialize)this.numIndentSize).BeginInit();
            ((ISupportInitialize)this.numMaxLineWidth).BeginInit();
            ((ISupportInitialize)this.numFontSize).BeginInit();
            this.tabControl.SuspendLayout();
            this.tabFormatRules.SuspendLayout();
            this.tabAppearance.SuspendLayout();
            this.tabBehavior.SuspendLayout();
            this.grpIndent.SuspendLayout();
            this.grpKeywordCase.SuspendLayout();
            this.grpFunctionCase.SuspendLayout();
            this.grpComma.SuspendLayout();
            this.grpAndOr.SuspendLayout();
            this.grpExpand.SuspendLayout();
            this.grpLineWidth.SuspendLayout();
            this.grpFont.SuspendLayout();
            this.grpLineNumbers.SuspendLayout();
            this.grpColors.SuspendLayout();
            this.grpThemePreset.SuspendLayout();
            this.grpStartupDialect.SuspendLayout();
            this.grpAutoFormatBehavior.SuspendLayout();
            this.grpFileDropMode.SuspendLayout();
            this.grpTrayResident.SuspendLayout();
            this.SuspendLayout();

            // ---- 整形ルールタブのコントロール配置 ----
            this.grpIndent.Text = "インデント";
            this.grpIndent.Location = new Point(12, 12);
            this.grpIndent.Size = new Size(280, 100);
            this.grpIndent.Controls.Add(this.rdoIndentSpace);
            this.grpIndent.Controls.Add(this.rdoIndentTab);
            this.grpIndent.Controls.Add(this.lblIndentSize);
            this.grpIndent.Controls.Add(this.numIndentSize);
            this.rdoIndentSpace.Text = "スペース";
            this.rdoIndentSpace.Location = new Point(15, 22);
            this.rdoIndentSpace.AutoSize = true;
            this.rdoIndentTab.Text = "タブ (Phase 1 では未対応)";
            this.rdoIndentTab.Location = new Point(15, 45);
            this.rdoIndentTab.AutoSize = true;
            this.rdoIndentTab.Enabled = false;
            this.lblIndentSize.Text = "幅 (文字):";
            this.lblIndentSize.Location = new Point(15, 72);
            this.lblIndentSize.AutoSize = true;
            this.numIndentSize.Location = new Point(95, 70);
            this.numIndentSize.Size = new Size(60, 25);
            this.numIndentSize.Minimum = 1;
            this.numIndentSize.Maximum = 16;
            this.numIndentSize.Value = 4;

            this.grpKeywordCase.Text = "キーワード";
            this.grpKeywordCase.Location = new Point(298, 12);
            this.grpKeywordCase.Size = new Size(180, 100);
            this.grpKeywordCase.Controls.Add(this.rdoKwUpper);
            this.grpKeywordCase.Controls.Add(this.rdoKwLower);
            this.grpKeywordCase.Controls.Add(this.rdoKwPreserve);
            this.rdoKwUpper.Text = "大文字 (SELECT)";
            this.rdoKwUpper.Location = new Point(15, 22);
            this.rdoKwUpper.AutoSize = true;
            this.rdoKwLower.Text = "小文字 (select)";
            this.rdoKwLower.Location = new Point(15, 45);
            this.rdoKwLower.AutoSize = true;
            this.rdoKwPreserve.Text = "原型保持 (制限あり)";
            this.rdoKwPreserve.Location = new Point(15, 68);
            this.rdoKwPreserve.AutoSize = true;

            this.grpFunctionCase.Text = "関数名 (Phase 1: ScriptDOM 制約により無視)";
            this.grpFunctionCase.Location = new Point(484, 12);
            this.grpFunctionCase.Size = new Size(280, 100);
            this.grpFunctionCase.Controls.Add(this.rdoFnUpper);
            this.grpFunctionCase.Controls.Add(this.rdoFnLower);
            this.grpFunctionCase.Controls.Add(this.rdoFnPreserve);
            this.rdoFnUpper.Text = "大文字 (COUNT)";
            this.rdoFnUpper.Location = new Point(15, 22);
            this.rdoFnUpper.AutoSize = true;
            this.rdoFnLower.Text = "小文字 (count)";
            this.rdoFnLower.Location = new Point(15, 45);
            this.rdoFnLower.AutoSize = true;
            this.rdoFnPreserve.Text = "原型保持";
            this.rdoFnPreserve.Location = new Point(15, 68);
            this.rdoFnPreserve.AutoSize = true;

            this.grpComma.Text = "カンマ位置 (Phase 1: 行末固定)";
            this.grpComma.Location = new Point(12, 122);
            this.grpComma.Size = new Size(280, 80);
            this.grpComma.Controls.Add(this.rdoCommaTrailing);
            this.grpComma.Controls.Add(this.rdoCommaLeading);
            this.rdoCommaTrailing.Text = "行末 (a, b,)";
            this.rdoCommaTrailing.Location = new Point(15, 22);
            this.rdoCommaTrailing.AutoSize = true;
            this.rdoCommaLeading.Text = "行頭 (, b)";
            this.rdoCommaLeading.Location = new Point(15, 45);
            this.rdoCommaLeading.AutoSize = true;
            this.rdoCommaLeading.Enabled = false;

            this.grpAndOr.Text = "AND / OR 位置 (Phase 1: 固定)";
            this.grpAndOr.Location = new Point(298, 122);
            this.grpAndOr.Size = new Size(180, 80);
            this.grpAndOr.Controls.Add(this.rdoAndOrTrailing);
            this.grpAndOr.Controls.Add(this.rdoAndOrLeading);
            this.rdoAndOrTrailing.Text = "行末";
            this.rdoAndOrTrailing.Location = new Point(15, 22);
            this.rdoAndOrTrailing.AutoSize = true;
            this.rdoAndOrLeading.Text = "行頭";
            this.rdoAndOrLeading.Location = new Point(15, 45);
            this.rdoAndOrLeading.AutoSize = true;

            this.grpExpand.Text = "改行・展開";
            this.grpExpand.Location = new Point(484, 122);
            this.grpExpand.Size = new Size(280, 165);
            this.grpExpand.Controls.Add(this.chkAsOnNewLine);
            this.grpExpand.Controls.Add(this.chkJoinOnNewLine);
            this.grpExpand.Controls.Add(this.chkExpandInList);
            this.grpExpand.Controls.Add(this.chkExpandBetween);
            this.grpExpand.Controls.Add(this.chkExpandCase);
            this.chkAsOnNewLine.Text = "AS を改行";
            this.chkAsOnNewLine.Location = new Point(15, 22);
            this.chkAsOnNewLine.AutoSize = true;
            this.chkJoinOnNewLine.Text = "JOIN を改行";
            this.chkJoinOnNewLine.Location = new Point(15, 45);
            this.chkJoinOnNewLine.AutoSize = true;
            this.chkExpandInList.Text = "IN リストを複数行展開";
            this.chkExpandInList.Location = new Point(15, 68);
            this.chkExpandInList.AutoSize = true;
            this.chkExpandBetween.Text = "BETWEEN を複数行展開 (Phase 1: 無視)";
            this.chkExpandBetween.Location = new Point(15, 91);
            this.chkExpandBetween.AutoSize = true;
            this.chkExpandBetween.Enabled = false;
            this.chkExpandCase.Text = "CASE を複数行展開 (Phase 1: 無視)";
            this.chkExpandCase.Location = new Point(15, 114);
            this.chkExpandCase.AutoSize = true;
            this.chkExpandCase.Enabled = false;

            this.grpLineWidth.Text = "最大行幅 (Phase 1: ScriptDOM 制約により無視)";
            this.grpLineWidth.Location = new Point(12, 212);
            this.grpLineWidth.Size = new Size(466, 75);
            this.grpLineWidth.Controls.Add(this.lblMaxLineWidth);
            this.grpLineWidth.Controls.Add(this.numMaxLineWidth);
            this.lblMaxLineWidth.Text = "最大文字数:";
            this.lblMaxLineWidth.Location = new Point(15, 32);
            this.lblMaxLineWidth.AutoSize = true;
            this.numMaxLineWidth.Location = new Point(110, 30);
            this.numMaxLineWidth.Size = new Size(80, 25);
            this.numMaxLineWidth.Minimum = 40;
            this.numMaxLineWidth.Maximum = 500;
            this.numMaxLineWidth.Value = 100;
            this.numMaxLineWidth.Enabled = false;

            this.lblFormatRulesNote.Text = "Phase 1 (T-SQL) では Microsoft.SqlServer.TransactSql.ScriptDom の機能範囲で動作します。"
                + "\r\n「Phase 1: ...」と表記された項目は今リリースでは設定値が反映されません。";
            this.lblFormatRulesNote.Location = new Point(12, 297);
            this.lblFormatRulesNote.Size = new Size(752, 40);
            this.lblFormatRulesNote.ForeColor = Color.DimGray;

            this.tabFormatRules.Text = "整形ルール";
            this.tabFormatRules.Location = new Point(4, 24);
            this.tabFormatRules.Padding = new Padding(3);
            this.tabFormatRules.Controls.Add(this.grpIndent);
            this.tabFormatRules.Controls.Add(this.grpKeywordCase);
            this.tabFormatRules.Controls.Add(this.grpFunctionCase);
            this.tabFormatRules.Controls.Add(this.grpComma);
            this.tabFormatRules.Controls.Add(this.grpAndOr);
            this.tabFormatRules.Controls.Add(this.grpExpand);
            this.tabFormatRules.Controls.Add(this.grpLineWidth);
            this.tabFormatRules.Controls.Add(this.lblFormatRulesNote);

            // ---- 表示タブ ----
            this.grpFont.Text = "フォント";
            this.grpFont.Location = new Point(12, 12);
            this.grpFont.Size = new Size(450, 80);
            this.grpFont.Controls.Add(this.lblFontName);
            this.grpFont.Controls.Add(this.cmbFontName);
            this.grpFont.Controls.Add(this.lblFontSize);
            this.grpFont.Controls.Add(this.numFontSize);
            this.lblFontName.Text = "フォント名:";
            this.lblFontName.Location = new Point(15, 28);
            this.lblFontName.AutoSize = true;
            this.cmbFontName.Location = new Point(95, 25);
            this.cmbFontName.Size = new Size(180, 25);
            this.cmbFontName.DropDownStyle = ComboBoxStyle.DropDown;
            this.lblFontSize.Text = "サイズ (pt):";
            this.lblFontSize.Location = new Point(290, 28);
            this.lblFontSize.AutoSize = true;
            this.numFontSize.Location = new Point(370, 25);
            this.numFontSize.Size = new Size(60, 25);
            this.numFontSize.Minimum = 6;
            this.numFontSize.Maximum = 32;
            this.numFontSize.Value = 11;

            this.grpLineNumbers.Text = "行番号";
            this.grpLineNumbers.Location = new Point(12, 100);
            this.grpLineNumbers.Size = new Size(450, 60);
            this.grpLineNumbers.Controls.Add(this.chkShowLineNumbers);
            this.chkShowLineNumbers.Text = "行番号を表示する";
            this.chkShowLineNumbers.Location = new Point(15, 25);
            this.chkShowLineNumbers.AutoSize = true;

            this.grpColors.Text = "シンタックスカラー (ボタンをクリックで色を選択)";
            this.grpColors.Location = new Point(12, 168);
            this.grpColors.Size = new Size(750, 130);
            this.grpColors.Controls.Add(this.lblColorBackground);
            this.grpColors.Controls.Add(this.btnColorBackground);
            this.grpColors.Controls.Add(this.lblColorForeground);
            this.grpColors.Controls.Add(this.btnColorForeground);
            this.grpColors.Controls.Add(this.lblColorKeyword);
            this.grpColors.Controls.Add(this.btnColorKeyword);
            this.grpColors.Controls.Add(this.lblColorFunction);
            this.grpColors.Controls.Add(this.btnColorFunction);
            this.grpColors.Controls.Add(this.lblColorComment);
            this.grpColors.Controls.Add(this.btnColorComment);
            this.grpColors.Controls.Add(this.lblColorString);
            this.grpColors.Controls.Add(this.btnColorString);
            this.grpColors.Controls.Add(this.lblColorNumber);
            this.grpColors.Controls.Add(this.btnColorNumber);
            this.grpColors.Controls.Add(this.lblColorOperator);
            this.grpColors.Controls.Add(this.btnColorOperator);

            ConfigureColorRow(this.lblColorBackground, this.btnColorBackground, "背景", 15, 25);
            ConfigureColorRow(this.lblColorForeground, this.btnColorForeground, "前景", 200, 25);
            ConfigureColorRow(this.lblColorKeyword, this.btnColorKeyword, "キーワード", 385, 25);
            ConfigureColorRow(this.lblColorFunction, this.btnColorFunction, "関数名", 570, 25);
            ConfigureColorRow(this.lblColorComment, this.btnColorComment, "コメント", 15, 70);
            ConfigureColorRow(this.lblColorString, this.btnColorString, "文字列", 200, 70);
            ConfigureColorRow(this.lblColorNumber, this.btnColorNumber, "数値", 385, 70);
            ConfigureColorRow(this.lblColorOperator, this.btnColorOperator, "演算子", 570, 70);

            this.grpThemePreset.Text = "テーマプリセット";
            this.grpThemePreset.Location = new Point(12, 306);
            this.grpThemePreset.Size = new Size(450, 60);
            this.grpThemePreset.Controls.Add(this.btnPresetLight);
            this.grpThemePreset.Controls.Add(this.btnPresetDark);
            this.btnPresetLight.Text = "ライトを適用";
            this.btnPresetLight.Location = new Point(15, 22);
            this.btnPresetLight.Size = new Size(120, 28);
            this.btnPresetLight.Click += new System.EventHandler(this.BtnPresetLight_Click);
            this.btnPresetDark.Text = "ダークを適用";
            this.btnPresetDark.Location = new Point(150, 22);
            this.btnPresetDark.Size = new Size(120, 28);
            this.btnPresetDark.Click += new System.EventHandler(this.BtnPresetDark_Click);

            this.tabAppearance.Text = "表示";
            this.tabAppearance.Location = new Point(4, 24);
            this.tabAppearance.Padding = new Padding(3);
            this.tabAppearance.Controls.Add(this.grpFont);
            this.tabAppearance.Controls.Add(this.grpLineNumbers);
            this.tabAppearance.Controls.Add(this.grpColors);
            this.tabAppearance.Controls.Add(this.grpThemePreset);

            // ---- 動作タブ ----
            this.grpStartupDialect.Text = "起動時の DBMS";
            this.grpStartupDialect.Location = new Point(12, 12);
            this.grpStartupDialect.Size = new Size(450, 70);
            this.grpStartupDialect.Controls.Add(this.lblStartupDialect);
            this.grpStartupDialect.Controls.Add(this.cmbStartupDialect);
            this.lblStartupDialect.Text = "既定の方言:";
            this.lblStartupDialect.Location = new Point(15, 32);
            this.lblStartupDialect.AutoSize = true;
            this.cmbStartupDialect.Location = new Point(95, 28);
            this.cmbStartupDialect.Size = new Size(220, 25);
            this.cmbStartupDialect.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbStartupDialect.Items.AddRange(new object[]
            {
                "T-SQL (SQL Server)",
                "MySQL (Phase 2)",
                "PostgreSQL (Phase 3)",
                "SQLite (Phase 4)",
                "Oracle (Phase 5)"
            });

            this.grpAutoFormatBehavior.Text = "自動整形";
            this.grpAutoFormatBehavior.Location = new Point(12, 90);
            this.grpAutoFormatBehavior.Size = new Size(450, 70);
            this.grpAutoFormatBehavior.Controls.Add(this.chkBehaviorAutoFormat);
            this.chkBehaviorAutoFormat.Text = "入力停止後 0.5 秒で自動整形する (ツールバーの「自動整形」と同期)";
            this.chkBehaviorAutoFormat.Location = new Point(15, 28);
            this.chkBehaviorAutoFormat.AutoSize = true;

            this.grpFileDropMode.Text = "ファイル D&&D 時の動作";
            this.grpFileDropMode.Location = new Point(12, 168);
            this.grpFileDropMode.Size = new Size(450, 90);
            this.grpFileDropMode.Controls.Add(this.rdoDropReplace);
            this.grpFileDropMode.Controls.Add(this.rdoDropAppend);
            this.rdoDropReplace.Text = "入力を置換 (既定)";
            this.rdoDropReplace.Location = new Point(15, 25);
            this.rdoDropReplace.AutoSize = true;
            this.rdoDropAppend.Text = "入力の末尾に追記";
            this.rdoDropAppend.Location = new Point(15, 50);
            this.rdoDropAppend.AutoSize = true;

            this.grpTrayResident.Text = "クリップボード監視常駐";
            this.grpTrayResident.Location = new Point(12, 266);
            this.grpTrayResident.Size = new Size(450, 60);
            this.grpTrayResident.Controls.Add(this.chkTrayResident);
            this.chkTrayResident.Text = "タスクトレイに常駐する (Phase 2 以降)";
            this.chkTrayResident.Location = new Point(15, 25);
            this.chkTrayResident.AutoSize = true;
            this.chkTrayResident.Enabled = false;

            this.lblBehaviorNote.Text = "Phase 1 では T-SQL のみ整形可能です。それ以外の方言を起動時の既定にすると、"
                + "\r\n整形実行時に「未対応の DBMS」案内ダイアログが表示されます。";
            this.lblBehaviorNote.Location = new Point(12, 332);
            this.lblBehaviorNote.Size = new Size(752, 40);
            this.lblBehaviorNote.ForeColor = Color.DimGray;

            this.tabBehavior.Text = "動作";
            this.tabBehavior.Location = new Point(4, 24);
            this.tabBehavior.Padding = new Padding(3);
            this.tabBehavior.Controls.Add(this.grpStartupDialect);
            this.tabBehavior.Controls.Add(this.grpAutoFormatBehavior);
            this.tabBehavior.Controls.Add(this.grpFileDropMode);
            this.tabBehavior.Controls.Add(this.grpTrayResident);
            this.tabBehavior.Controls.Add(this.lblBehaviorNote);

            // ---- ダイアログ全体 ----
            this.tabControl.Location = new Point(0, 0);
            this.tabControl.Size = new Size(776, 420);
            this.tabControl.TabPages.Add(this.tabFormatRules);
            this.tabControl.TabPages.Add(this.tabAppearance);
            this.tabControl.TabPages.Add(this.tabBehavior);
            this.tabControl.SelectedIndex = 0;

            this.btnReset.Text = "既定値にリセット";
            this.btnReset.Location = new Point(12, 435);
            this.btnReset.Size = new Size(140, 30);
            this.btnReset.Click += new System.EventHandler(this.BtnReset_Click);

            this.btnOk.Text = "OK";
            this.btnOk.Location = new Point(584, 435);
            this.btnOk.Size = new Size(80, 30);
            this.btnOk.DialogResult = DialogResult.OK;
            this.btnOk.Click += new System.EventHandler(this.BtnOk_Click);

            this.btnCancel.Text = "キャンセル";
            this.btnCancel.Location = new Point(684, 435);
            this.btnCancel.Size = new Size(80, 30);
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Click += new System.EventHandler(this.BtnCancel_Click);

            this.AutoScaleDimensions = new SizeF(7F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(776, 480);
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.btnReset);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "整形オプション";
            this.Font = new Font("Yu Gothic UI", 9F);
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;

            ((ISupportInitialize)this.numIndentSize).EndInit();
            ((ISupportInitialize)this.numMaxLineWidth).EndInit();
            ((ISupportInitialize)this.numFontSize).EndInit();
            this.grpIndent.ResumeLayout(false);
            this.grpIndent.PerformLayout();
            this.grpKeywordCase.ResumeLayout(false);
            this.grpKeywordCase.PerformLayout();
            this.grpFunctionCase.ResumeLayout(false);
            this.grpFunctionCase.PerformLayout();
            this.grpComma.ResumeLayout(false);
            this.grpComma.PerformLayout();
            this.grpAndOr.ResumeLayout(false);
            this.grpAndOr.PerformLayout();
            this.grpExpand.ResumeLayout(false);
            this.grpExpand.PerformLayout();
            this.grpLineWidth.ResumeLayout(false);
            this.grpLineWidth.PerformLayout();
            this.grpFont.ResumeLayout(false);
            this.grpFont.PerformLayout();
            this.grpLineNumbers.ResumeLayout(false);
            this.grpLineNumbers.PerformLayout();
            this.grpColors.ResumeLayout(false);
            this.grpColors.PerformLayout();
            this.grpThemePreset.ResumeLayout(false);
            this.grpThemePreset.PerformLayout();
            this.grpStartupDialect.ResumeLayout(false);
            this.grpStartupDialect.PerformLayout();
            this.grpAutoFormatBehavior.ResumeLayout(false);
            this.grpAutoFormatBehavior.PerformLayout();
            this.grpFileDropMode.ResumeLayout(false);
            this.grpFileDropMode.PerformLayout();
            this.grpTrayResident.ResumeLayout(false);
            this.grpTrayResident.PerformLayout();
            this.tabFormatRules.ResumeLayout(false);
            this.tabFormatRules.PerformLayout();
            this.tabAppearance.ResumeLayout(false);
            this.tabAppearance.PerformLayout();
            this.tabBehavior.ResumeLayout(false);
            this.tabBehavior.PerformLayout();
            this.tabControl.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private static void ConfigureColorRow(Label label, Button button, string text, int x, int y)
        {
            label.Text = text + ":";
            label.Location = new Point(x, y + 5);
            label.AutoSize = true;
            label.Size = new Size(70, 18);
            button.Location = new Point(x + 80, y);
            button.Size = new Size(80, 26);
            button.FlatStyle = FlatStyle.Flat;
            button.FlatAppearance.BorderColor = Color.DimGray;
            button.FlatAppearance.BorderSize = 1;
            button.UseVisualStyleBackColor = false;
        }
    }
}
