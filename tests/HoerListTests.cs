/*
 * Tests where HoerList keeps its values. frmSetup writes its fields to a copied settings XML when
 * OK is clicked and reads them back on load, and frmMain stores its fields in the current user's
 * registry when it closes, leaving out any field named txtPassword. clsHoerliste.Sort is checked
 * on its own, merging owners, CPR and CVR entries into one row per name.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using HoerList;
using Microsoft.Win32;
using Xunit;

public class HoerListTests
{
    /// <summary>
    /// Works on a temp copy of the shipped HoerList_setup.xml so a test never writes into the
    /// original, and returns the copy's path so the test can delete it.
    /// </summary>
    static string SettingsCopy()
    {
        string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");
        File.Copy(Path.Combine(Path.GetDirectoryName(typeof(frmMain).Assembly.Location), "HoerList_setup.xml"), file);
        Setup.Settings.xSetup = new XmlDocument();
        Setup.Settings.Load(file);
        return file;
    }

    [Fact]
    public void SetupFieldsAreKeptInTheSettingsFile()
    {
        string file = SettingsCopy();
        using (frmSetup f = new frmSetup())
        {
            f.Show();
            f.Controls["txtDAFLogin"].Text = "bruger1";
            f.Controls["txtDAFPass"].Text = "hemmelig";
            ((Button)f.Controls["btnOK"]).PerformClick();
        }
        // Reloading from disk into a new document shows that the OK click saved to the file, not
        // only to memory; values are keyed by form and control name.
        Setup.Settings.xSetup = new XmlDocument();
        Setup.Settings.Load(file);
        Assert.Equal("bruger1", Setup.Settings.GetValue("frmSetup.txtDAFLogin"));
        using (frmSetup f = new frmSetup())
        {
            f.Show();
            Assert.Equal("hemmelig", f.Controls["txtDAFPass"].Text);
        }
        File.Delete(file);
    }

    [Fact]
    public void MainWindowRemembersItsFields()
    {
        const string wkt = "POLYGON((0 0, 10 0, 10 10, 0 0))";
        // The value is deleted first so that one left over from an earlier run cannot make the
        // Assert.Null below pass or fail.
        RegistryKey key = Registry.CurrentUser.CreateSubKey("SOFTWARE\\Branovan A/S\\Proplan GIS");
        key.DeleteValue("frmMain.txtPassword", false);
        using (frmMain f = new frmMain())
        {
            f.Show();
            f.Controls["txtWKT"].Text = wkt;
            f.Controls.Add(new TextBox { Name = "txtPassword", Text = "hemmelig" });
            f.Close();
        }
        Assert.Null(key.GetValue("frmMain.txtPassword"));
        using (frmMain f = new frmMain())
        {
            f.Show();
            Assert.Equal(wkt, f.Controls["txtWKT"].Text);
        }
    }

    [Fact]
    public void SortMergesOneRowPerName()
    {
        Jordstykke j = new Jordstykke();
        SFE s1 = new SFE("1"), s2 = new SFE("2");
        s1.LstEjere.Add(new Ejer { navn = "Anne Hansen", adresse = "Vej 1", cvrcpr = "0101701234" });
        s1.LstEjere.Add(new Ejer { navn = "Sean O'Brien", adresse = "Vej 2" });
        s2.LstEjere.Add(new Ejer { navn = "Sean O'Brien", adresse = "Vej 2" });
        j.LstSFE.Add(s1);
        j.LstSFE.Add(s2);
        Adresse a = new Adresse();
        a.LstCPR.Add(new CPR { navn = "Anne Hansen", alder = 54, cpr = "0101701234", adresse = "Vej 1" });
        a.LstCPR.Add(new CPR { navn = "Bo Berg", alder = 30, cpr = "0202942345", adresse = "Vej 1" });
        a.LstCVR.Add(new CVR { navn = "Berg ApS", cvr = "12345678", adresse = "Vej 1" });
        a.LstCVR.Add(new CVR { navn = "Bo Berg", cvr = "87654321", adresse = "Vej 1" });
        j.adresser.Add(a);

        // Seven entries give four names: Anne Hansen, who is both owner and CPR, becomes "ejer
        // (cpr)" with the CPR age 54; Sean O'Brien, the owner of two SFEs, becomes "ejer (ejer)";
        // Bo Berg keeps his CPR number under "cpr (cvr)"; and Berg ApS stays "cvr".
        DataTable t = clsHoerliste.Sort(new List<Jordstykke> { j });

        Assert.Equal(4, t.Rows.Count);
        Assert.Equal("ejer (cpr)", t.Select("Navn='Anne Hansen'")[0]["Kilde"]);
        Assert.Equal("54", t.Select("Navn='Anne Hansen'")[0]["Alder"]);
        // DataTable.Select escapes a single quote inside a literal by doubling it.
        Assert.Equal("ejer (ejer)", t.Select("Navn='Sean O''Brien'")[0]["Kilde"]);
        Assert.Equal("cpr (cvr)", t.Select("Navn='Bo Berg'")[0]["Kilde"]);
        Assert.Equal("0202942345", t.Select("Navn='Bo Berg'")[0]["Cprcvr"]);
        Assert.Equal("cvr", t.Select("Navn='Berg ApS'")[0]["Kilde"]);
    }
}
