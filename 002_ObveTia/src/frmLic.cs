/*
 * Licence-code dialog: the trimmed code is validated with CheckLac, stored through SetLacCode on
 * success before closing with OK, otherwise the licence's message is shown and the dialog stays
 * open.
 */
using System;
using System.Windows.Forms;

namespace ObveTia {
    public partial class frmLic : Form {
        private ClassLicence lic;

        public frmLic(ClassLicence licence) {
            InitializeComponent();
            lic = licence;
        }

        private void btnOK_Click(object sender, EventArgs e) {
            string code = txtCode.Text.Trim();
            if (lic.CheckLac(code)) {
                lic.SetLacCode(code, true);
                DialogResult = DialogResult.OK;
            } else {
                lblMessage.Text = lic.message;
            }
        }
    }
}
