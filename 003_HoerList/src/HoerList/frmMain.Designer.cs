namespace HoerList
{
    partial class frmMain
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.lblWKT = new System.Windows.Forms.Label();
            this.txtWKT = new System.Windows.Forms.TextBox();
            this.btnRun = new System.Windows.Forms.Button();
            this.btnSetup = new System.Windows.Forms.Button();
            this.dgvListe = new System.Windows.Forms.DataGridView();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.pbar = new System.Windows.Forms.ToolStripProgressBar();
            ((System.ComponentModel.ISupportInitialize)(this.dgvListe)).BeginInit();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblWKT
            // 
            this.lblWKT.AutoSize = true;
            this.lblWKT.Location = new System.Drawing.Point(12, 9);
            this.lblWKT.Name = "lblWKT";
            this.lblWKT.Size = new System.Drawing.Size(80, 13);
            this.lblWKT.Text = "Område (WKT):";
            // 
            // txtWKT
            // 
            this.txtWKT.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtWKT.Location = new System.Drawing.Point(12, 25);
            this.txtWKT.Multiline = true;
            this.txtWKT.Name = "txtWKT";
            this.txtWKT.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtWKT.Size = new System.Drawing.Size(660, 60);
            this.txtWKT.TabIndex = 0;
            // 
            // btnRun
            // 
            this.btnRun.Location = new System.Drawing.Point(12, 91);
            this.btnRun.Name = "btnRun";
            this.btnRun.Size = new System.Drawing.Size(120, 23);
            this.btnRun.TabIndex = 1;
            this.btnRun.Text = "Lav høringsliste";
            this.btnRun.Click += new System.EventHandler(this.btnRun_Click);
            // 
            // btnSetup
            // 
            this.btnSetup.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSetup.Location = new System.Drawing.Point(572, 91);
            this.btnSetup.Name = "btnSetup";
            this.btnSetup.Size = new System.Drawing.Size(100, 23);
            this.btnSetup.TabIndex = 2;
            this.btnSetup.Text = "Opsætning";
            this.btnSetup.Click += new System.EventHandler(this.btnSetup_Click);
            // 
            // dgvListe
            // 
            this.dgvListe.AllowUserToAddRows = false;
            this.dgvListe.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvListe.Location = new System.Drawing.Point(12, 120);
            this.dgvListe.Name = "dgvListe";
            this.dgvListe.ReadOnly = true;
            this.dgvListe.Size = new System.Drawing.Size(660, 305);
            this.dgvListe.TabIndex = 3;
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.pbar });
            this.statusStrip1.Location = new System.Drawing.Point(0, 439);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(684, 22);
            // 
            // pbar
            // 
            this.pbar.Name = "pbar";
            this.pbar.Size = new System.Drawing.Size(200, 16);
            // 
            // frmMain
            // 
            this.ClientSize = new System.Drawing.Size(684, 461);
            this.Controls.Add(this.lblWKT);
            this.Controls.Add(this.txtWKT);
            this.Controls.Add(this.btnRun);
            this.Controls.Add(this.btnSetup);
            this.Controls.Add(this.dgvListe);
            this.Controls.Add(this.statusStrip1);
            this.Name = "frmMain";
            this.Text = "Høringsliste";
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmMain_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.dgvListe)).EndInit();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label lblWKT;
        private System.Windows.Forms.TextBox txtWKT;
        private System.Windows.Forms.Button btnRun;
        private System.Windows.Forms.Button btnSetup;
        private System.Windows.Forms.DataGridView dgvListe;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripProgressBar pbar;
    }
}
