namespace KDF_LM
{
    partial class frmKDF_LM
    {
        private System.ComponentModel.IContainer components = null;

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
            this.btnInput = new System.Windows.Forms.Button();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lblInput = new System.Windows.Forms.Label();
            this.txbInput = new System.Windows.Forms.TextBox();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.mnuClose = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.label1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblInputFile = new System.Windows.Forms.ToolStripStatusLabel();
            this.label2 = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblLineCount = new System.Windows.Forms.ToolStripStatusLabel();
            this.label3 = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblTime = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusStrip2 = new System.Windows.Forms.StatusStrip();
            this.lblStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.openFileDialog2 = new System.Windows.Forms.OpenFileDialog();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.rdbFind = new System.Windows.Forms.RadioButton();
            this.rdbErase = new System.Windows.Forms.RadioButton();
            this.rdbExtract = new System.Windows.Forms.RadioButton();
            this.label4 = new System.Windows.Forms.Label();
            this.cmbTolerance = new System.Windows.Forms.ComboBox();
            this.openFileDialog3 = new System.Windows.Forms.OpenFileDialog();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.rdbSiMePh = new System.Windows.Forms.RadioButton();
            this.rdbCBr = new System.Windows.Forms.RadioButton();
            this.rdbCCl = new System.Windows.Forms.RadioButton();
            this.rdbSiPh2 = new System.Windows.Forms.RadioButton();
            this.rdbSiMe2 = new System.Windows.Forms.RadioButton();
            this.rdbCBr2 = new System.Windows.Forms.RadioButton();
            this.rdbCCl2 = new System.Windows.Forms.RadioButton();
            this.rdbCF = new System.Windows.Forms.RadioButton();
            this.rdbCF2 = new System.Windows.Forms.RadioButton();
            this.rdbCH = new System.Windows.Forms.RadioButton();
            this.rdbCH2 = new System.Windows.Forms.RadioButton();
            this.label5 = new System.Windows.Forms.Label();
            this.lblMassDefect = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.lblKDScale = new System.Windows.Forms.Label();
            this.txbThreshold = new System.Windows.Forms.TextBox();
            this.chbThreshold = new System.Windows.Forms.CheckBox();
            this.btnRun = new System.Windows.Forms.Button();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.menuStrip1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.statusStrip2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnInput
            // 
            this.btnInput.Location = new System.Drawing.Point(521, 56);
            this.btnInput.Margin = new System.Windows.Forms.Padding(4);
            this.btnInput.Name = "btnInput";
            this.btnInput.Size = new System.Drawing.Size(28, 29);
            this.btnInput.TabIndex = 0;
            this.btnInput.Text = "...";
            this.btnInput.UseVisualStyleBackColor = true;
            this.btnInput.Click += new System.EventHandler(this.btnInput_Click);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // btnCancel
            // 
            this.btnCancel.Enabled = false;
            this.btnCancel.Location = new System.Drawing.Point(441, 192);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(4);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(100, 29);
            this.btnCancel.TabIndex = 10;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // lblInput
            // 
            this.lblInput.AutoSize = true;
            this.lblInput.Location = new System.Drawing.Point(27, 39);
            this.lblInput.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblInput.Name = "lblInput";
            this.lblInput.Size = new System.Drawing.Size(115, 15);
            this.lblInput.TabIndex = 11;
            this.lblInput.Text = "&Input File Name: ";
            // 
            // txbInput
            // 
            this.txbInput.Location = new System.Drawing.Point(32, 59);
            this.txbInput.Margin = new System.Windows.Forms.Padding(4);
            this.txbInput.Multiline = true;
            this.txbInput.Name = "txbInput";
            this.txbInput.Size = new System.Drawing.Size(480, 72);
            this.txbInput.TabIndex = 13;
            this.txbInput.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // menuStrip1
            // 
            this.menuStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuClose});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(571, 24);
            this.menuStrip1.TabIndex = 6;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // mnuClose
            // 
            this.mnuClose.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripSeparator1});
            this.mnuClose.Font = new System.Drawing.Font("ＭＳ Ｐゴシック", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.mnuClose.Name = "mnuClose";
            this.mnuClose.Size = new System.Drawing.Size(44, 20);
            this.mnuClose.Text = "&Exit";
            this.mnuClose.Click += new System.EventHandler(this.mnuClose_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(71, 6);
            // 
            // statusStrip1
            // 
            this.statusStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.label1,
            this.lblInputFile,
            this.label2,
            this.lblLineCount,
            this.label3,
            this.lblTime});
            this.statusStrip1.Location = new System.Drawing.Point(0, 554);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Padding = new System.Windows.Forms.Padding(1, 0, 19, 0);
            this.statusStrip1.Size = new System.Drawing.Size(571, 22);
            this.statusStrip1.SizingGrip = false;
            this.statusStrip1.TabIndex = 18;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("ＭＳ Ｐゴシック", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(115, 16);
            this.label1.Text = "Input File Name: ";
            // 
            // lblInputFile
            // 
            this.lblInputFile.AutoSize = false;
            this.lblInputFile.AutoToolTip = true;
            this.lblInputFile.Font = new System.Drawing.Font("ＭＳ Ｐゴシック", 9F);
            this.lblInputFile.Name = "lblInputFile";
            this.lblInputFile.Size = new System.Drawing.Size(135, 16);
            this.lblInputFile.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("ＭＳ Ｐゴシック", 9F);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(44, 16);
            this.label2.Text = "Lines:";
            // 
            // lblLineCount
            // 
            this.lblLineCount.Font = new System.Drawing.Font("ＭＳ Ｐゴシック", 9F);
            this.lblLineCount.Name = "lblLineCount";
            this.lblLineCount.Size = new System.Drawing.Size(52, 16);
            this.lblLineCount.Text = "         ";
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font("ＭＳ Ｐゴシック", 9F);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(73, 16);
            this.label3.Text = "Time(min):";
            // 
            // lblTime
            // 
            this.lblTime.Font = new System.Drawing.Font("ＭＳ Ｐゴシック", 9F);
            this.lblTime.Name = "lblTime";
            this.lblTime.Size = new System.Drawing.Size(52, 16);
            this.lblTime.Text = "         ";
            // 
            // statusStrip2
            // 
            this.statusStrip2.Font = new System.Drawing.Font("ＭＳ Ｐゴシック", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.statusStrip2.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.statusStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lblStatus});
            this.statusStrip2.Location = new System.Drawing.Point(0, 532);
            this.statusStrip2.Name = "statusStrip2";
            this.statusStrip2.Padding = new System.Windows.Forms.Padding(1, 0, 19, 0);
            this.statusStrip2.Size = new System.Drawing.Size(571, 22);
            this.statusStrip2.SizingGrip = false;
            this.statusStrip2.TabIndex = 19;
            this.statusStrip2.Text = "statusStrip2";
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = false;
            this.lblStatus.Font = new System.Drawing.Font("ＭＳ Ｐゴシック", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(210, 16);
            // 
            // openFileDialog2
            // 
            this.openFileDialog2.FileName = "openFileDialog2";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.rdbFind);
            this.groupBox1.Controls.Add(this.rdbErase);
            this.groupBox1.Controls.Add(this.rdbExtract);
            this.groupBox1.Location = new System.Drawing.Point(29, 139);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(4);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(4);
            this.groupBox1.Size = new System.Drawing.Size(161, 118);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "&Mode";
            // 
            // rdbFind
            // 
            this.rdbFind.AutoSize = true;
            this.rdbFind.Location = new System.Drawing.Point(40, 84);
            this.rdbFind.Margin = new System.Windows.Forms.Padding(4);
            this.rdbFind.Name = "rdbFind";
            this.rdbFind.Size = new System.Drawing.Size(54, 19);
            this.rdbFind.TabIndex = 1;
            this.rdbFind.Text = "Find";
            this.rdbFind.UseVisualStyleBackColor = true;
            // 
            // rdbErase
            // 
            this.rdbErase.AutoSize = true;
            this.rdbErase.Location = new System.Drawing.Point(40, 52);
            this.rdbErase.Margin = new System.Windows.Forms.Padding(4);
            this.rdbErase.Name = "rdbErase";
            this.rdbErase.Size = new System.Drawing.Size(63, 19);
            this.rdbErase.TabIndex = 1;
            this.rdbErase.Text = "Erase";
            this.rdbErase.UseVisualStyleBackColor = true;
            // 
            // rdbExtract
            // 
            this.rdbExtract.AutoSize = true;
            this.rdbExtract.Checked = true;
            this.rdbExtract.Location = new System.Drawing.Point(40, 22);
            this.rdbExtract.Margin = new System.Windows.Forms.Padding(4);
            this.rdbExtract.Name = "rdbExtract";
            this.rdbExtract.Size = new System.Drawing.Size(73, 19);
            this.rdbExtract.TabIndex = 0;
            this.rdbExtract.TabStop = true;
            this.rdbExtract.Text = "Extract";
            this.rdbExtract.UseVisualStyleBackColor = true;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(213, 164);
            this.label4.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(104, 15);
            this.label4.TabIndex = 16;
            this.label4.Text = "Tolerance(±%)";
            // 
            // cmbTolerance
            // 
            this.cmbTolerance.FormattingEnabled = true;
            this.cmbTolerance.Items.AddRange(new object[] {
            "0",
            "0.001",
            "0.002",
            "0.003",
            "0.005",
            "0.007",
            "0.01",
            "0.02",
            "0.03",
            "0.05",
            "0.07",
            "0.1"});
            this.cmbTolerance.Location = new System.Drawing.Point(329, 160);
            this.cmbTolerance.Margin = new System.Windows.Forms.Padding(4);
            this.cmbTolerance.Name = "cmbTolerance";
            this.cmbTolerance.Size = new System.Drawing.Size(88, 23);
            this.cmbTolerance.TabIndex = 2;
            this.cmbTolerance.Text = "0.03";
            // 
            // openFileDialog3
            // 
            this.openFileDialog3.FileName = "openFileDialog3";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.rdbSiMePh);
            this.groupBox2.Controls.Add(this.rdbCBr);
            this.groupBox2.Controls.Add(this.rdbCCl);
            this.groupBox2.Controls.Add(this.rdbSiPh2);
            this.groupBox2.Controls.Add(this.rdbSiMe2);
            this.groupBox2.Controls.Add(this.rdbCBr2);
            this.groupBox2.Controls.Add(this.rdbCCl2);
            this.groupBox2.Controls.Add(this.rdbCF);
            this.groupBox2.Controls.Add(this.rdbCF2);
            this.groupBox2.Controls.Add(this.rdbCH);
            this.groupBox2.Controls.Add(this.rdbCH2);
            this.groupBox2.Location = new System.Drawing.Point(29, 264);
            this.groupBox2.Margin = new System.Windows.Forms.Padding(4);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Padding = new System.Windows.Forms.Padding(4);
            this.groupBox2.Size = new System.Drawing.Size(517, 84);
            this.groupBox2.TabIndex = 20;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Molecular type";
            // 
            // rdbSiMePh
            // 
            this.rdbSiMePh.AutoSize = true;
            this.rdbSiMePh.Location = new System.Drawing.Point(328, 51);
            this.rdbSiMePh.Margin = new System.Windows.Forms.Padding(4);
            this.rdbSiMePh.Name = "rdbSiMePh";
            this.rdbSiMePh.Size = new System.Drawing.Size(76, 19);
            this.rdbSiMePh.TabIndex = 1;
            this.rdbSiMePh.Text = "SiMePh";
            this.rdbSiMePh.UseVisualStyleBackColor = true;
            this.rdbSiMePh.CheckedChanged += new System.EventHandler(this.rdbSiMePh_CheckedChanged);
            // 
            // rdbCBr
            // 
            this.rdbCBr.AutoSize = true;
            this.rdbCBr.Location = new System.Drawing.Point(248, 51);
            this.rdbCBr.Margin = new System.Windows.Forms.Padding(4);
            this.rdbCBr.Name = "rdbCBr";
            this.rdbCBr.Size = new System.Drawing.Size(53, 19);
            this.rdbCBr.TabIndex = 1;
            this.rdbCBr.Text = "CBr";
            this.rdbCBr.UseVisualStyleBackColor = true;
            this.rdbCBr.CheckedChanged += new System.EventHandler(this.rdbCBr_CheckedChanged);
            // 
            // rdbCCl
            // 
            this.rdbCCl.AutoSize = true;
            this.rdbCCl.Location = new System.Drawing.Point(169, 51);
            this.rdbCCl.Margin = new System.Windows.Forms.Padding(4);
            this.rdbCCl.Name = "rdbCCl";
            this.rdbCCl.Size = new System.Drawing.Size(51, 19);
            this.rdbCCl.TabIndex = 1;
            this.rdbCCl.Text = "CCl";
            this.rdbCCl.UseVisualStyleBackColor = true;
            this.rdbCCl.CheckedChanged += new System.EventHandler(this.rdbCCl_CheckedChanged);
            // 
            // rdbSiPh2
            // 
            this.rdbSiPh2.AutoSize = true;
            this.rdbSiPh2.Location = new System.Drawing.Point(415, 24);
            this.rdbSiPh2.Margin = new System.Windows.Forms.Padding(4);
            this.rdbSiPh2.Name = "rdbSiPh2";
            this.rdbSiPh2.Size = new System.Drawing.Size(65, 19);
            this.rdbSiPh2.TabIndex = 1;
            this.rdbSiPh2.Text = "SiPh2";
            this.rdbSiPh2.UseVisualStyleBackColor = true;
            this.rdbSiPh2.CheckedChanged += new System.EventHandler(this.rdbSiPh2_CheckedChanged);
            // 
            // rdbSiMe2
            // 
            this.rdbSiMe2.AutoSize = true;
            this.rdbSiMe2.Location = new System.Drawing.Point(328, 25);
            this.rdbSiMe2.Margin = new System.Windows.Forms.Padding(4);
            this.rdbSiMe2.Name = "rdbSiMe2";
            this.rdbSiMe2.Size = new System.Drawing.Size(67, 19);
            this.rdbSiMe2.TabIndex = 1;
            this.rdbSiMe2.Text = "SiMe2";
            this.rdbSiMe2.UseVisualStyleBackColor = true;
            this.rdbSiMe2.CheckedChanged += new System.EventHandler(this.rdbSiMe2_CheckedChanged);
            // 
            // rdbCBr2
            // 
            this.rdbCBr2.AutoSize = true;
            this.rdbCBr2.Location = new System.Drawing.Point(248, 24);
            this.rdbCBr2.Margin = new System.Windows.Forms.Padding(4);
            this.rdbCBr2.Name = "rdbCBr2";
            this.rdbCBr2.Size = new System.Drawing.Size(61, 19);
            this.rdbCBr2.TabIndex = 1;
            this.rdbCBr2.Text = "CBr2";
            this.rdbCBr2.UseVisualStyleBackColor = true;
            this.rdbCBr2.CheckedChanged += new System.EventHandler(this.rdbCBr2_CheckedChanged);
            // 
            // rdbCCl2
            // 
            this.rdbCCl2.AutoSize = true;
            this.rdbCCl2.Checked = true;
            this.rdbCCl2.Location = new System.Drawing.Point(169, 24);
            this.rdbCCl2.Margin = new System.Windows.Forms.Padding(4);
            this.rdbCCl2.Name = "rdbCCl2";
            this.rdbCCl2.Size = new System.Drawing.Size(59, 19);
            this.rdbCCl2.TabIndex = 1;
            this.rdbCCl2.TabStop = true;
            this.rdbCCl2.Text = "CCl2";
            this.rdbCCl2.UseVisualStyleBackColor = true;
            this.rdbCCl2.CheckedChanged += new System.EventHandler(this.rdbCCl2_CheckedChanged);
            // 
            // rdbCF
            // 
            this.rdbCF.AutoSize = true;
            this.rdbCF.Location = new System.Drawing.Point(96, 51);
            this.rdbCF.Margin = new System.Windows.Forms.Padding(4);
            this.rdbCF.Name = "rdbCF";
            this.rdbCF.Size = new System.Drawing.Size(46, 19);
            this.rdbCF.TabIndex = 1;
            this.rdbCF.Text = "CF";
            this.rdbCF.UseVisualStyleBackColor = true;
            this.rdbCF.CheckedChanged += new System.EventHandler(this.rdbCF_CheckedChanged);
            // 
            // rdbCF2
            // 
            this.rdbCF2.AutoSize = true;
            this.rdbCF2.Location = new System.Drawing.Point(96, 24);
            this.rdbCF2.Margin = new System.Windows.Forms.Padding(4);
            this.rdbCF2.Name = "rdbCF2";
            this.rdbCF2.Size = new System.Drawing.Size(54, 19);
            this.rdbCF2.TabIndex = 1;
            this.rdbCF2.Text = "CF2";
            this.rdbCF2.UseVisualStyleBackColor = true;
            this.rdbCF2.CheckedChanged += new System.EventHandler(this.rdbCF2_CheckedChanged);
            // 
            // rdbCH
            // 
            this.rdbCH.AutoSize = true;
            this.rdbCH.Location = new System.Drawing.Point(21, 51);
            this.rdbCH.Margin = new System.Windows.Forms.Padding(4);
            this.rdbCH.Name = "rdbCH";
            this.rdbCH.Size = new System.Drawing.Size(48, 19);
            this.rdbCH.TabIndex = 1;
            this.rdbCH.Text = "CH";
            this.rdbCH.UseVisualStyleBackColor = true;
            this.rdbCH.CheckedChanged += new System.EventHandler(this.rdbCH_CheckedChanged);
            // 
            // rdbCH2
            // 
            this.rdbCH2.AutoSize = true;
            this.rdbCH2.Location = new System.Drawing.Point(21, 24);
            this.rdbCH2.Margin = new System.Windows.Forms.Padding(4);
            this.rdbCH2.Name = "rdbCH2";
            this.rdbCH2.Size = new System.Drawing.Size(56, 19);
            this.rdbCH2.TabIndex = 0;
            this.rdbCH2.Text = "CH2";
            this.rdbCH2.UseVisualStyleBackColor = true;
            this.rdbCH2.CheckedChanged += new System.EventHandler(this.rdbCH2_CheckedChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(24, 355);
            this.label5.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(88, 15);
            this.label5.TabIndex = 21;
            this.label5.Text = "Mass Defect";
            // 
            // lblMassDefect
            // 
            this.lblMassDefect.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblMassDefect.Location = new System.Drawing.Point(24, 375);
            this.lblMassDefect.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblMassDefect.Name = "lblMassDefect";
            this.lblMassDefect.Size = new System.Drawing.Size(253, 137);
            this.lblMassDefect.TabIndex = 21;
            this.lblMassDefect.Text = "0";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(293, 354);
            this.label6.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(137, 15);
            this.label6.TabIndex = 21;
            this.label6.Text = "Kendrick mass scale";
            // 
            // lblKDScale
            // 
            this.lblKDScale.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblKDScale.Location = new System.Drawing.Point(293, 375);
            this.lblKDScale.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblKDScale.Name = "lblKDScale";
            this.lblKDScale.Size = new System.Drawing.Size(253, 137);
            this.lblKDScale.TabIndex = 21;
            this.lblKDScale.Text = "0";
            // 
            // txbThreshold
            // 
            this.txbThreshold.Enabled = false;
            this.txbThreshold.Location = new System.Drawing.Point(329, 192);
            this.txbThreshold.Margin = new System.Windows.Forms.Padding(4);
            this.txbThreshold.Name = "txbThreshold";
            this.txbThreshold.Size = new System.Drawing.Size(88, 22);
            this.txbThreshold.TabIndex = 45;
            this.txbThreshold.Text = "300";
            // 
            // chbThreshold
            // 
            this.chbThreshold.AutoSize = true;
            this.chbThreshold.Location = new System.Drawing.Point(215, 195);
            this.chbThreshold.Margin = new System.Windows.Forms.Padding(4);
            this.chbThreshold.Name = "chbThreshold";
            this.chbThreshold.Size = new System.Drawing.Size(95, 19);
            this.chbThreshold.TabIndex = 44;
            this.chbThreshold.Text = "&Threshold:";
            this.chbThreshold.UseVisualStyleBackColor = true;
            this.chbThreshold.CheckedChanged += new System.EventHandler(this.chbThreshold_CheckedChanged);
            // 
            // btnRun
            // 
            this.btnRun.Location = new System.Drawing.Point(441, 152);
            this.btnRun.Margin = new System.Windows.Forms.Padding(4);
            this.btnRun.Name = "btnRun";
            this.btnRun.Size = new System.Drawing.Size(100, 29);
            this.btnRun.TabIndex = 47;
            this.btnRun.Text = "&Run";
            this.btnRun.UseVisualStyleBackColor = true;
            this.btnRun.Click += new System.EventHandler(this.btnRun_Click);
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(305, 526);
            this.progressBar1.Margin = new System.Windows.Forms.Padding(4);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(244, 19);
            this.progressBar1.TabIndex = 48;
            // 
            // frmKDF_LM
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(571, 576);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.btnRun);
            this.Controls.Add(this.txbThreshold);
            this.Controls.Add(this.chbThreshold);
            this.Controls.Add(this.lblKDScale);
            this.Controls.Add(this.lblMassDefect);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.cmbTolerance);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.statusStrip2);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.txbInput);
            this.Controls.Add(this.lblInput);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnInput);
            this.Controls.Add(this.menuStrip1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MainMenuStrip = this.menuStrip1;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.Name = "frmKDF_LM";
            this.Text = "KDF LM v1.1.1";
            this.Load += new System.EventHandler(this.frmKDFilter_Load);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.statusStrip2.ResumeLayout(false);
            this.statusStrip2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Button btnInput;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label lblInput;
        private System.Windows.Forms.TextBox txbInput;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripMenuItem mnuClose;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripStatusLabel label1;
        private System.Windows.Forms.ToolStripStatusLabel lblInputFile;
        private System.Windows.Forms.ToolStripStatusLabel label2;
        private System.Windows.Forms.ToolStripStatusLabel lblLineCount;
        private System.Windows.Forms.ToolStripStatusLabel label3;
        private System.Windows.Forms.ToolStripStatusLabel lblTime;
        private System.Windows.Forms.StatusStrip statusStrip2;
        private System.Windows.Forms.ToolStripStatusLabel lblStatus;
        private System.Windows.Forms.OpenFileDialog openFileDialog2;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton rdbErase;
        private System.Windows.Forms.RadioButton rdbExtract;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ComboBox cmbTolerance;
        private System.Windows.Forms.OpenFileDialog openFileDialog3;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label lblMassDefect;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label lblKDScale;
        private System.Windows.Forms.TextBox txbThreshold;
        private System.Windows.Forms.CheckBox chbThreshold;
        private System.Windows.Forms.RadioButton rdbFind;
        private System.Windows.Forms.RadioButton rdbCH2;
        private System.Windows.Forms.RadioButton rdbCBr;
        private System.Windows.Forms.RadioButton rdbCCl;
        private System.Windows.Forms.RadioButton rdbCBr2;
        private System.Windows.Forms.RadioButton rdbCCl2;
        private System.Windows.Forms.RadioButton rdbCF;
        private System.Windows.Forms.RadioButton rdbCF2;
        private System.Windows.Forms.RadioButton rdbCH;
        private System.Windows.Forms.Button btnRun;
        private System.Windows.Forms.RadioButton rdbSiMePh;
        private System.Windows.Forms.RadioButton rdbSiPh2;
        private System.Windows.Forms.RadioButton rdbSiMe2;
        private System.Windows.Forms.ProgressBar progressBar1;
    }
}
