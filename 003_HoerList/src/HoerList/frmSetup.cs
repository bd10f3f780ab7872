/*
 * Setup dialog that fills its controls from Setup.Settings under the form's name on load, and on
 * OK writes the values back and saves them.
 */
using System;
using System.Windows.Forms;

namespace HoerList
{
    public partial class frmSetup : Form
    {
        public frmSetup()
        {
            InitializeComponent();
        }

        private void frmSetup_Load(object sender, EventArgs e)
        {
            Setup.Settings.GetControls(Name, Controls);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            Setup.Settings.SetControls(Name, Controls);
            Setup.Settings.Save();
        }
    }
}
