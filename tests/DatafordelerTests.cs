using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.Xml;
using HoerList;
using Xunit;

// Starts the Datafordeler stand-in and puts the client certificate in the store
public class DatafordelerStub : IDisposable
{
    public readonly string Url;
    public readonly X509Certificate2 Certificate = new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "client.cer"));
    readonly Process stub;

    public DatafordelerStub()
    {
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        Url = "http://localhost:" + ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        stub = Process.Start(new ProcessStartInfo("mono", "Datafordeler.exe " + Url + "/")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
        });
        stub.StandardOutput.ReadLine();
        using (X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
        {
            store.Open(OpenFlags.ReadWrite);
            store.Add(Certificate);
        }
    }

    public void Dispose()
    {
        stub.Kill();
    }
}

public class DatafordelerTests : IClassFixture<DatafordelerStub>
{
    const string Area = "POLYGON((900 900, 1250 900, 1250 1150, 900 1150, 900 900))";

    public DatafordelerTests(DatafordelerStub stub)
    {
        // A fresh settings document keeps values from other tests out; only these three keys are
        // set.
        Setup.Settings.xSetup = new XmlDocument();
        Setup.Settings.AddValue("Datafordeler", stub.Url);
        Setup.Settings.AddValue("CertEjer", stub.Certificate.Thumbprint);
        Setup.Settings.AddValue("CertCPR", stub.Certificate.Thumbprint);
    }

    static DataTable Run(frmMain f, string wkt)
    {
        f.Controls["txtWKT"].Text = wkt;
        ((Button)f.Controls["btnRun"]).PerformClick();
        // The grid's DataSource is returned as-is, so a caller can tell whether a run replaced the
        // table or kept it.
        return (DataTable)((DataGridView)f.Controls["dgvListe"]).DataSource;
    }

    [Fact]
    public void MainWindowMakesTheHearingList()
    {
        using (frmMain f = new frmMain())
        {
            f.Show();
            Dictionary<string, string> list = Run(f, Area).Rows.Cast<DataRow>()
                .ToDictionary(r => (string)r["Navn"], r => r["Kilde"] + "|" + r["Cprcvr"]);

            Assert.Equal(new Dictionary<string, string>
            {
                { "Anne Hansen", "ejer (cpr)|0101601234" },
                { "Hansen Consult ApS", "cvr|22334455" },
                { "Bakke Ejendomme A/S", "ejer|11223344" },
                { "John Smith", "ejer|" },
                { "Lise Berg", "cpr|0303851234" },
                { "Bakke Bageri A/S", "cvr|44556677" },
            }, list);
            // The expected age is the current year minus 1960, compared as a string.
            Assert.Equal((DateTime.Today.Year - 1960).ToString(), Run(f, Area).Select("Navn='Anne Hansen'")[0]["Alder"]);

            DataTable none = Run(f, "POLYGON((0 0, 10 0, 10 10, 0 10, 0 0))");
            Assert.Equal(0, none.Rows.Count);

            List<string> shown = new List<string>();
            Timer close = new Timer { Interval = 200 };
            close.Tick += (s, e) =>
            {
                // The timer fires on the UI thread while a modal box is pumping messages, then
                // records and closes every form other than the main window.
                foreach (Form o in Application.OpenForms.Cast<Form>().Where(o => o != f).ToList())
                {
                    shown.Add(o.GetType().Name);
                    o.Close();
                }
            };
            close.Start();
            // Malformed WKT shows one message box and leaves the earlier empty table bound to the
            // grid.
            Assert.Same(none, Run(f, "POLYGON((0 0, 10"));
            close.Stop();
            Assert.Equal(new[] { "MessageBoxForm" }, shown);
        }
    }

    [Fact]
    public void LookupsReadEjerlejlighederAndBothAddressForms()
    {
        List<Jordstykke> lstJ = new List<Jordstykke>();
        ToolStripProgressBar pbar = new ToolStripProgressBar();

        // Three parcels intersect Area; the call fills lstJ with them and returns their count.
        Assert.Equal(3, clsTools.GetJordstykker(Area, lstJ, pbar));
        Jordstykke j1 = lstJ.Single(j => j.mat == "1a"), j2 = lstJ.Single(j => j.mat == "2b");
        Assert.Equal(new[] { "100002", "100012" }, j2.LstSFE.Select(s => s.sfe));
        // Parcel 1a already carries its address id, while 2b has only a house-number id (H-2)
        // until GetCVR resolves it to the addresses A-2a and A-2b.
        Assert.Equal(new[] { "A-1" }, j1.adresser.Single().lstAdrid);
        Assert.Equal("H-2", j2.adresser.Single().id);

        clsTools.GetCVR(lstJ, pbar);
        Assert.Equal(new[] { "A-2a", "A-2b" }, j2.adresser.Single().lstAdrid);

        // The numeric part is zero-padded to three digits, and a letter suffix is kept.
        Assert.Equal("003B", clsTools.BBRHusnr("3B"));
        Assert.Equal("012", clsTools.BBRHusnr("12"));
    }
}
