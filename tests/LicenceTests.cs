/*
 * xUnit tests for the licence class and its dialog: one types a code into the form, expects
 * refusal and checks nothing was stored; the other stores a code in the machine registry and reads
 * it back.
 */
using System.Windows.Forms;
using Microsoft.Win32;
using ObveTia;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class LicenceTests
{
    [Fact]
    public void TypedCodeIsRefusedAndNotStored()
    {
        ClassLicence lic = new ClassLicence();
        lic.Product = "HoerListRefused";
        using (frmLic f = new frmLic(lic))
        {
            f.Show();
            f.Controls["txtCode"].Text = "12345678";
            ((Button)f.Controls["btnOK"]).PerformClick();
            Assert.NotEqual(DialogResult.OK, f.DialogResult);
            Assert.Contains("ikke fundet", f.Controls["lblMessage"].Text);
        }
        Assert.Equal("", lic.ReadLacCode("HoerListRefused"));
        Assert.False(lic.CheckLicens(null, true, "12345678", false));
    }

    [Fact]
    public void StoredCodeIsReadBack()
    {
        ClassLicence lic = new ClassLicence();
        lic.Product = "HoerListStored";
        lic.SetLacCode("AB12CD34", true);
        try
        {
            // A fresh instance reads the value, so it must come from the registry rather than from
            // the object's state.
            Assert.Equal("AB12CD34", new ClassLicence().ReadLacCode("HoerListStored"));
        }
        finally
        {
            // Deleting the value lets later runs start without it.
            Registry.LocalMachine.OpenSubKey("SOFTWARE\\ObveTia\\LicenseKeys", true).DeleteValue("HoerListStored");
        }
    }
}
