namespace HoerList
{
    partial class frmSetup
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
            this.lblDAFLogin = new System.Windows.Forms.Label();
            this.txtDAFLogin = new System.Windows.Forms.TextBox();
            this.lblDAFPass = new System.Windows.Forms.Label();
            this.txtDAFPass = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblDAFLogin
            // 
            this.lblDAFLogin.AutoSize = true;
            this.lblDAFLogin.Location = new System.Drawing.Point(12, 15);
            this.lblDAFLogin.Name = "lblDAFLogin";
            this.lblDAFLogin.Size = new System.Drawing.Size(110, 13);
            this.lblDAFLogin.Text = "Datafordeler bruger:";
            // 
            // txtDAFLogin
            // 
            this.txtDAFLogin.Location = new System.Drawing.Point(130, 12);
            this.txtDAFLogin.Name = "txtDAFLogin";
            this.txtDAFLogin.Size = new System.Drawing.Size(180, 20);
            this.txtDAFLogin.TabIndex = 0;
            // 
            // lblDAFPass
            // 
            this.lblDAFPass.AutoSize = true;
            this.lblDAFPass.Location = new System.Drawing.Point(12, 41);
            this.lblDAFPass.Name = "lblDAFPass";
            this.lblDAFPass.Size = new System.Drawing.Size(110, 13);
            this.lblDAFPass.Text = "Datafordeler kodeord:";
            // 
            // txtDAFPass
            // 
            this.txtDAFPass.Location = new System.Drawing.Point(130, 38);
            this.txtDAFPass.Name = "txtDAFPass";
            this.txtDAFPass.PasswordChar = '*';
            this.txtDAFPass.Size = new System.Drawing.Size(180, 20);
            this.txtDAFPass.TabIndex = 1;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(154, 70);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 2;
            this.btnOK.Text = "OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(235, 70);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Annuller";
            // 
            // frmSetup
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(324, 105);
            this.Controls.Add(this.lblDAFLogin);
            this.Controls.Add(this.txtDAFLogin);
            this.Controls.Add(this.lblDAFPass);
            this.Controls.Add(this.txtDAFPass);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "frmSetup";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Opsætning";
            this.Load += new System.EventHandler(this.frmSetup_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label lblDAFLogin;
        private System.Windows.Forms.TextBox txtDAFLogin;
        private System.Windows.Forms.Label lblDAFPass;
        private System.Windows.Forms.TextBox txtDAFPass;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
    }
}
