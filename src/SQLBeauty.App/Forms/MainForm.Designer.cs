using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SQLBeauty.App.Controls;

namespace SQLBeauty.App.Forms
{
    public partial class MainForm : Form
    {
        private IContainer components = null;

        private ToolStrip toolStrip;
        private ToolStripButton btnOpen;
        private ToolStripButton btnSave;
        private ToolStripButton btnFormat;
        private ToolStripButton btnOneLine;
        private ToolStripButton btnAutoFormat;
        private ToolStripComboBox cmbDialect;
        private ToolStripButton btnOptions;

        private SplitContainer splitContainer;
        private SqlEditor inputEditor;
        private SqlEditor outputEditor;

        private StatusStrip statusStrip;
        private ToolStripStatusLabel lblEncoding;
        private ToolStripStatusLabel lblStatus;

        private Timer autoFormatTimer;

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

            this.toolStrip = new ToolStrip();
            this.btnOpen = new ToolStripButton();
            this.btnSave = new ToolStripButton();
            this.btnFormat = new ToolStripButton();
            this.btnOneLine = new ToolStripButton();
            this.btnAutoFormat = new ToolStripButton();
            this.cmbDialect = new ToolStripComboBox();
            this.btnOptions = new ToolStripButton();

            this.splitContainer = new SplitContainer();
            this.inputEditor = new SqlEditor();
            this.outputEditor = new SqlEditor();

            this.statusStrip = new StatusStrip();
            this.lblEncoding = new ToolStripStatusLabel();
            this.lblStatus = new ToolStripStatusLabel();

            this.autoFormatTimer = new Timer(this.components);

            ((ISupportInitialize)this.splitContainer).BeginInit();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            this.toolStrip.SuspendLayout();
            this.statusStrip.SuspendLayout();
            this.SuspendLayout();

            // ---- ツールバー ----
            this.btnOpen.Name = "btnOpen";
            this.btnOpen.Text = "開く";
            this.btnOpen.Click += new System.EventHandler(this.BtnOpen_Click);

            this.btnSave.Name = "btnSave";
            this.btnSave.Text = "保存";
            this.btnSave.Click += new System.EventHandler(this.BtnSave_Click);

            this.btnFormat.Name = "btnFormat";
            this.btnFormat.Text = "整形";
            this.btnFormat.Click += new System.EventHandler(this.BtnFormat_Click);

            this.btnOneLine.Name = "btnOneLine";
            this.btnOneLine.Text = "1行化";
            this.btnOneLine.Click += new System.EventHandler(this.BtnOneLine_Click);

            this.btnAutoFormat.Name = "btnAutoFormat";
            this.btnAutoFormat.Text = "自動整形";
            this.btnAutoFormat.CheckOnClick = true;
            this.btnAutoFormat.CheckedChanged += new System.EventHandler(this.BtnAutoFormat_CheckedChanged);

            this.cmbDialect.Name = "cmbDialect";
            this.cmbDialect.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbDialect.ToolTipText = "方言";

            this.btnOptions.Name = "btnOptions";
            this.btnOptions.Text = "オプション";
            this.btnOptions.Click += new System.EventHandler(this.BtnOptions_Click);

            this.toolStrip.Items.AddRange(new ToolStripItem[]
            {
                this.btnOpen, this.btnSave, new ToolStripSeparator(),
                this.btnFormat, this.btnOneLine, this.btnAutoFormat, new ToolStripSeparator(),
                this.cmbDialect, new ToolStripSeparator(), this.btnOptions
            });
            this.toolStrip.GripStyle = ToolStripGripStyle.Hidden;

            // ---- 入力 / 出力 ----
            this.inputEditor.Name = "inputEditor";
            this.inputEditor.Dock = DockStyle.Fill;
            this.inputEditor.AllowDrop = true;
            this.inputEditor.TextChanged += new System.EventHandler(this.InputEditor_TextChanged);
            this.inputEditor.DragEnter += new DragEventHandler(this.InputEditor_DragEnter);
            this.inputEditor.DragDrop += new DragEventHandler(this.InputEditor_DragDrop);

            this.outputEditor.Name = "outputEditor";
            this.outputEditor.Dock = DockStyle.Fill;
            this.outputEditor.ReadOnly = true;

            this.splitContainer.Name = "splitContainer";
            this.splitContainer.Dock = DockStyle.Fill;
            this.splitContainer.Panel1.Controls.Add(this.inputEditor);
            this.splitContainer.Panel2.Controls.Add(this.outputEditor);

            // ---- ステータスバー ----
            this.lblEncoding.Name = "lblEncoding";
            this.lblEncoding.BorderSides = ToolStripStatusLabelBorderSides.Right;
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Spring = true;
            this.lblStatus.TextAlign = ContentAlignment.MiddleLeft;
            this.statusStrip.Items.AddRange(new ToolStripItem[] { this.lblEncoding, this.lblStatus });

            this.autoFormatTimer.Interval = 500;
            this.autoFormatTimer.Tick += new System.EventHandler(this.AutoFormatTimer_Tick);

            // ---- ウィンドウ全体 ----
            this.AutoScaleDimensions = new SizeF(7F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1184, 761);
            this.Controls.Add(this.splitContainer);
            this.Controls.Add(this.toolStrip);
            this.Controls.Add(this.statusStrip);
            this.Font = new Font("Yu Gothic UI", 9F);
            this.Text = "SQLBeauty";

            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel2.ResumeLayout(false);
            ((ISupportInitialize)this.splitContainer).EndInit();
            this.splitContainer.ResumeLayout(false);
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
