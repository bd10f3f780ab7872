/*
 * Startup sequence: settings load first, then the stored licence code for this product is applied,
 * and the main form runs only if the licence check passes.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using ObveTia;

namespace HoerList
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Setup.Settings.Load("");
            frmMain frm = new frmMain();
            ClassLicence lic = new ClassLicence();
            lic.SetLacCode(lic.ReadLacCode(Application.ProductName), false);
            if (lic.CheckEnterLac(Assembly.GetExecutingAssembly(), frm))
            {
                Application.Run(frm);
            }
            // Reached whether or not the form ran, so the licence is freed on both paths.
            lic.FreeLicense();
        }
    }
}
