/*
 * Main window whose state is restored and saved through Reg on load and close; Run parses the WKT
 * text into land parcels, fills owner, CVR and CPR data into the same list with the shared
 * progress bar, then shows the sorted result.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace HoerList
{
    public partial class frmMain : Form
    {
        public frmMain()
        {
            InitializeComponent();
        }

        private void frmMain_Load(object sender, EventArgs e)
        {
            Reg.GetRegs(this);
        }

        private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            Reg.PutRegs(this);
        }

        private void btnRun_Click(object sender, EventArgs e)
        {
            List<Jordstykke> lstJ = new List<Jordstykke>();
            Cursor = Cursors.WaitCursor;
            try
            {
                // A negative result skips all lookups and leaves the grid showing its previous
                // data.
                if (clsTools.GetJordstykker(txtWKT.Text, lstJ, pbar) >= 0)
                {
                    clsTools.GetEjere(lstJ, pbar);
                    clsTools.GetCVR(lstJ, pbar);
                    clsTools.GetCPR(lstJ, pbar);
                    dgvListe.DataSource = clsHoerliste.Sort(lstJ);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fejl: " + ex.Message);
            }
            // Placed after the catch, so the wait cursor is cleared even when an error was
            // reported.
            Cursor = Cursors.Default;
        }

        private void btnSetup_Click(object sender, EventArgs e)
        {
            using (frmSetup f = new frmSetup())
            {
                f.ShowDialog(this);
            }
        }
    }
}
