namespace Fuu.Forms
{
    partial class WizardSelectFirmwareForm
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WizardSelectFirmwareForm));
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.btnWhereOpen = new System.Windows.Forms.Button();
            this.btnUserFolderOpen = new System.Windows.Forms.Button();
            this.btnProgramFolderOpen = new System.Windows.Forms.Button();
            this.lblWhere = new System.Windows.Forms.TextBox();
            this.lblUserFolder = new System.Windows.Forms.TextBox();
            this.lblProgramFolder = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.cbFirmwareVersion = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.rbElseWhere = new System.Windows.Forms.RadioButton();
            this.pctWait = new System.Windows.Forms.PictureBox();
            this.rbUserFolder = new System.Windows.Forms.RadioButton();
            this.rbProgramFolder = new System.Windows.Forms.RadioButton();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pctWait)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.Controls.Add(this.btnBrowse);
            this.panel1.Controls.Add(this.btnWhereOpen);
            this.panel1.Controls.Add(this.btnUserFolderOpen);
            this.panel1.Controls.Add(this.btnProgramFolderOpen);
            this.panel1.Controls.Add(this.lblWhere);
            this.panel1.Controls.Add(this.lblUserFolder);
            this.panel1.Controls.Add(this.lblProgramFolder);
            this.panel1.Controls.Add(this.label3);
            this.panel1.Controls.Add(this.cbFirmwareVersion);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.rbElseWhere);
            this.panel1.Controls.Add(this.pctWait);
            this.panel1.Controls.Add(this.rbUserFolder);
            this.panel1.Controls.Add(this.rbProgramFolder);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // btnBrowse
            // 
            this.btnBrowse.BackColor = System.Drawing.Color.FromArgb(141, 114, 104);
            this.btnBrowse.FlatAppearance.BorderSize = 0;
            this.btnBrowse.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(186, 158, 147);
            resources.ApplyResources(this.btnBrowse, "btnBrowse");
            this.btnBrowse.ForeColor = System.Drawing.Color.White;
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.UseVisualStyleBackColor = false;
            this.btnBrowse.Click += new System.EventHandler(this.BtnBrowseClick);
            // 
            // btnWhereOpen
            // 
            this.btnWhereOpen.BackColor = System.Drawing.Color.FromArgb(141, 114, 104);
            this.btnWhereOpen.FlatAppearance.BorderSize = 0;
            this.btnWhereOpen.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(186, 158, 147);
            resources.ApplyResources(this.btnWhereOpen, "btnWhereOpen");
            this.btnWhereOpen.ForeColor = System.Drawing.Color.White;
            this.btnWhereOpen.Name = "btnWhereOpen";
            this.btnWhereOpen.UseVisualStyleBackColor = false;
            this.btnWhereOpen.Click += new System.EventHandler(this.BtnWhereOpenClick);
            // 
            // btnUserFolderOpen
            // 
            this.btnUserFolderOpen.BackColor = System.Drawing.Color.FromArgb(141, 114, 104);
            this.btnUserFolderOpen.FlatAppearance.BorderSize = 0;
            this.btnUserFolderOpen.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(186, 158, 147);
            resources.ApplyResources(this.btnUserFolderOpen, "btnUserFolderOpen");
            this.btnUserFolderOpen.ForeColor = System.Drawing.Color.White;
            this.btnUserFolderOpen.Name = "btnUserFolderOpen";
            this.btnUserFolderOpen.UseVisualStyleBackColor = false;
            this.btnUserFolderOpen.Click += new System.EventHandler(this.BtnUserFolderOpenClick);
            // 
            // btnProgramFolderOpen
            // 
            this.btnProgramFolderOpen.BackColor = System.Drawing.Color.FromArgb(141, 114, 104);
            this.btnProgramFolderOpen.FlatAppearance.BorderSize = 0;
            this.btnProgramFolderOpen.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(186, 158, 147);
            resources.ApplyResources(this.btnProgramFolderOpen, "btnProgramFolderOpen");
            this.btnProgramFolderOpen.ForeColor = System.Drawing.Color.White;
            this.btnProgramFolderOpen.Name = "btnProgramFolderOpen";
            this.btnProgramFolderOpen.UseVisualStyleBackColor = false;
            this.btnProgramFolderOpen.Click += new System.EventHandler(this.BtnProgramFolderOpenClick);
            // 
            // lblWhere
            // 
            this.lblWhere.BackColor = System.Drawing.Color.WhiteSmoke;
            this.lblWhere.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.lblWhere, "lblWhere");
            this.lblWhere.ForeColor = System.Drawing.Color.Black;
            this.lblWhere.Name = "lblWhere";
            this.lblWhere.ReadOnly = true;
            // 
            // lblUserFolder
            // 
            this.lblUserFolder.BackColor = System.Drawing.Color.WhiteSmoke;
            this.lblUserFolder.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.lblUserFolder, "lblUserFolder");
            this.lblUserFolder.ForeColor = System.Drawing.Color.Black;
            this.lblUserFolder.Name = "lblUserFolder";
            this.lblUserFolder.ReadOnly = true;
            // 
            // lblProgramFolder
            // 
            this.lblProgramFolder.BackColor = System.Drawing.Color.WhiteSmoke;
            this.lblProgramFolder.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.lblProgramFolder, "lblProgramFolder");
            this.lblProgramFolder.ForeColor = System.Drawing.Color.Black;
            this.lblProgramFolder.Name = "lblProgramFolder";
            this.lblProgramFolder.ReadOnly = true;
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // cbFirmwareVersion
            // 
            this.cbFirmwareVersion.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbFirmwareVersion.FormattingEnabled = true;
            resources.ApplyResources(this.cbFirmwareVersion, "cbFirmwareVersion");
            this.cbFirmwareVersion.Name = "cbFirmwareVersion";
            this.cbFirmwareVersion.SelectedIndexChanged += new System.EventHandler(this.cbFirmwareVersion_SelectedIndexChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // rbElseWhere
            // 
            resources.ApplyResources(this.rbElseWhere, "rbElseWhere");
            this.rbElseWhere.Name = "rbElseWhere";
            this.rbElseWhere.TabStop = true;
            this.rbElseWhere.UseVisualStyleBackColor = true;
            this.rbElseWhere.Click += new System.EventHandler(this.rbElseWhere_Click);
            // 
            // pctWait
            // 
            this.pctWait.Cursor = System.Windows.Forms.Cursors.AppStarting;
            resources.ApplyResources(this.pctWait, "pctWait");
            this.pctWait.Name = "pctWait";
            this.pctWait.TabStop = false;
            // 
            // rbUserFolder
            // 
            resources.ApplyResources(this.rbUserFolder, "rbUserFolder");
            this.rbUserFolder.Name = "rbUserFolder";
            this.rbUserFolder.TabStop = true;
            this.rbUserFolder.UseVisualStyleBackColor = true;
            this.rbUserFolder.Click += new System.EventHandler(this.rbUserFolder_Click);
            // 
            // rbProgramFolder
            // 
            resources.ApplyResources(this.rbProgramFolder, "rbProgramFolder");
            this.rbProgramFolder.Name = "rbProgramFolder";
            this.rbProgramFolder.TabStop = true;
            this.rbProgramFolder.UseVisualStyleBackColor = true;
            this.rbProgramFolder.Click += new System.EventHandler(this.rbProgramFolder_Click);
            // 
            // WizardSelectFirmwareForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.panel1);
            this.ForeColor = System.Drawing.Color.Black;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SelectFirmwareForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.SelectFirmwareForm_Load);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pctWait)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TextBox lblWhere;
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.RadioButton rbElseWhere;
        private System.Windows.Forms.RadioButton rbUserFolder;
        private System.Windows.Forms.RadioButton rbProgramFolder;
        private System.Windows.Forms.ComboBox cbFirmwareVersion;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.PictureBox pctWait;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
        private System.Windows.Forms.TextBox lblProgramFolder;
        private System.Windows.Forms.TextBox lblUserFolder;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button btnWhereOpen;
        private System.Windows.Forms.Button btnUserFolderOpen;
        private System.Windows.Forms.Button btnProgramFolderOpen;
    }
}
