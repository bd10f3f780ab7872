/*
 * Static helpers that gather, for an area given as WKT, parcels, property numbers, addresses,
 * owners, CVR entries and residents from Datafordeler web services. GetJordstykker (or
 * GetHusnummer) fills a List<Jordstykke> with properties and addresses first. GetEjere, GetCVR and
 * GetCPR then add to that same list in place, so they must run after it. Every request URL passes
 * through DafUrl, so one setting can redirect all hosts. The certificate services attach a client
 * certificate that SetCert finds from a thumbprint setting. Most methods force TLS 1.2
 * process-wide and step a ToolStripProgressBar as they go.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

using NetTopologySuite.Geometries;

namespace HoerList
{
    public class clsTools
    {
        public static System.Globalization.CultureInfo us = new System.Globalization.CultureInfo("en-US");

        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// Looks the thumbprint up in the machine's personal store first and then in the current
        /// user's. It returns the first non-empty match collection, or null when neither store
        /// holds it. The false argument lets expired or unverifiable certificates match too. Any
        /// store error is rethrown as a plain Exception whose message carries the thumbprint and
        /// the inner message, so the original exception type is not kept.
        /// </summary>
        public static X509Certificate2Collection SetCert(string thumb)
        {
            try
            {

                // Store order matters: a certificate present in both stores is taken from
                // LocalMachine.
                using (X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine))
                {
                    store.Open(OpenFlags.ReadOnly);
                    X509Certificate2Collection collection = store.Certificates.Find(X509FindType.FindByThumbprint, thumb, false);
                    if (collection.Count > 0)
                        return collection;
                }
                using (X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
                {
                    store.Open(OpenFlags.ReadOnly);
                    X509Certificate2Collection collection = store.Certificates.Find(X509FindType.FindByThumbprint, thumb, false);
                    if (collection.Count > 0)
                        return collection;
                }
            }
            catch (Exception ex)
            {
                string msg = "Fejl i SetCert (" + thumb + ") " + ex.Message;
                if (ex.InnerException != null)
                    msg += " " + ex.InnerException.Message;

                throw new Exception(msg);
            }
            // Reached only when neither store has the thumbprint; callers assign the result
            // straight to ClientCertificates.
            return null;
        }
        // The setting "Datafordeler" (e.g. http://localhost:8080) takes the place of Datafordeler's servers
        static string DafUrl(string url)
        {
            // An empty setting leaves every URL unchanged. Otherwise the trailing slash is dropped
            // so the path after the replaced host keeps a single slash.
            string host = Setup.Settings.GetValue("Datafordeler").TrimEnd('/');
            if (host == "")
                return url;
            // Both the login host and the certificate host are redirected, so GetEjere, GetCVR and
            // GetCPR follow the same override as the login-based calls.
            return url.Replace("https://services.datafordeler.dk", host).Replace("https://s5-certservices.datafordeler.dk", host);
        }
        public static DataTable GetAdr(string wkt)
        {
            Geometry geom = GetNTSGeom(wkt);
            Envelope lim = geom.EnvelopeInternal;
            
            string url = "https://services.datafordeler.dk/DAR/DAR/2.0.0/rest/Husnummer?&format=xml&username=YOUR_USERNAME&password=YOUR_PASSWORD";

            XmlDocument xmlDoc = new XmlDocument();

            xmlDoc.Load(DafUrl(url));

            XmlNamespaceManager nmsp = new XmlNamespaceManager(xmlDoc.NameTable);
            nmsp.AddNamespace("data", "http://www.w3.org/2001/XMLSchema-instance");

            XmlNodeList lstItems = xmlDoc.SelectNodes("/husnummer/husnummer_item");
            foreach (XmlNode xn in lstItems)
            {
                XmlElement adgpkt = xn["adgangspunkt"]["position"];
                XmlElement post = xn["postnummer"];
                XmlElement vej = xn["navngivenVej"]["vejadresseringsnavn"];
                XmlElement adgadrbet = xn["adgangsadressebetegnelse"];
                XmlElement nr = xn["husnummertekst"];
            }
            return null;
        }
        /// <summary>
        /// Replaces the process-wide NtsGeometryServices defaults on every call, before reading.
        /// From then on, geometries built by any NTS code get a precision model of scale 1000
        /// (three decimals), default SRID 4326 and the NG overlay. The reader is created after that
        /// assignment so it uses these defaults. Old NTS coordinate syntax is rejected, so input
        /// must be standard WKT, and malformed text throws from Read.
        /// </summary>
        static private NetTopologySuite.Geometries.Geometry GetNTSGeom(string wkt)
        {
            NetTopologySuite.NtsGeometryServices.Instance = new NetTopologySuite.NtsGeometryServices(
                NetTopologySuite.Geometries.Implementation.CoordinateArraySequenceFactory.Instance
                , new NetTopologySuite.Geometries.PrecisionModel(1000)
                , 4326 // SRID
                , NetTopologySuite.Geometries.GeometryOverlay.NG // OverlayNG
                , new NetTopologySuite.Geometries.CoordinateEqualityComparer()); // CoordinateEqualityComparer

            NetTopologySuite.IO.WKTReader rdr = new NetTopologySuite.IO.WKTReader();
            rdr.IsOldNtsCoordinateSyntaxAllowed = false;
            return rdr.Read(wkt);
        }
        /// <summary>
        /// Finds the parcels that intersect the WKT area through a WFS Intersects filter. For each
        /// SFE number not yet seen it appends one Jordstykke to lstJ, holding the SFE, any current
        /// ejerlejlighed BFE numbers and the addresses found for them. Returns the count of SFE/BFE
        /// numbers added, or -1 after a message box when any step throws. Entries appended before a
        /// failure stay in lstJ.
        /// </summary>
        public static int GetJordstykker(string wkt, List<Jordstykke> lstJ, ToolStripProgressBar pbar)
        {
            int ret = 0;
            int i = 0;
            // Names the current stage for the error message. It stays "Browse data" for the whole
            // loop, so a failing per-property request is reported under that stage.
            string funcName = "Init";
            // Holds every SFE and BFE number taken so far, across all parcels. A property spanning
            // several parcels is therefore listed once, and a BFE never lands on two Jordstykke
            // objects.
            List<string> lst = new List<string>();
            try
            {
                // Process-wide settings: every later ServicePointManager-based request in the
                // process uses TLS 1.2 only.
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;


                Geometry geom = GetNTSGeom(wkt);

                NetTopologySuite.IO.GML2.GMLWriter wGML = new NetTopologySuite.IO.GML2.GMLWriter();
                XmlDocument xmlDoc = new XmlDocument();
                XmlDocument outDoc = new XmlDocument();

                // GMLWriter.Write returns a stream of GML 2, which is parsed here so its markup
                // can be taken as text.
                xmlDoc.Load(wGML.Write(geom));

                // The gml: prefix is stripped so the geometry is embedded as unqualified elements
                // inside an Intersects filter on the geometri property.
                string geoms = xmlDoc.InnerXml.Replace("gml:", "");
                string filter = "<Filter><Intersects><PropertyName>geometri</PropertyName>" + geoms + "</Intersects></Filter>";

                string url = "https://services.datafordeler.dk/MATRIKLEN2/MatGaeldendeOgForeloebigWFS/1.0.0/WFS?username={0}&password={1}&&typename=Jordstykke_Gaeldende&request=GetFeature&srsname=EPSG:25832&service=WFS&version=1.1.0";
                // The filter is appended before string.Format runs, so the GML text must contain
                // no curly braces, or Format throws.
                url += "&Filter=" + filter;
                url = string.Format(url, Setup.Settings.GetValue("frmSetup.txtDAFLogin"), Setup.Settings.GetValue("frmSetup.txtDAFPass"));
                XmlDocument xDoc = new XmlDocument();

                funcName = "Load url";
                xDoc.Load(DafUrl(url));

                funcName = "Browse data";


                XmlNamespaceManager nmsp = new XmlNamespaceManager(xDoc.NameTable);
                // Feature elements live in the matrikel namespace; without this prefix mapping the
                // XPath below matches nothing.
                nmsp.AddNamespace("mat", "http://data.gov.dk/schemas/matrikel/1");

                XmlNodeList lstJorder = xDoc.SelectNodes("//mat:Jordstykke_Gaeldende", nmsp);
                // Maximum equals the feature count, so one increment per feature, skipped ones
                // included, ends exactly at Maximum.
                pbar.Maximum = lstJorder.Count;
                pbar.Value = 0;


                foreach (XmlNode xn in lstJorder)
                {
                    pbar.Value++;
                    // Children are found by their prefixed names. A feature lacking
                    // samletFastEjendomLokalId leaves xSFE null, so the InnerText call throws and
                    // the whole run ends in the catch below.
                    XmlElement Matrikelnummer = xn["mat:matrikelnummer"];
                    XmlElement xSFE = xn["mat:samletFastEjendomLokalId"];
                    XmlElement IDLokalID = xn["mat:id.lokalId"];



                    // A parcel whose SFE was already seen is skipped entirely and gets no
                    // Jordstykke of its own. mat and id therefore come from the first parcel of
                    // each property.
                    if (!(lst.Contains(xSFE.InnerText)))
                    {
                        lst.Add(xSFE.InnerText);
                        Jordstykke j = new Jordstykke();
                        j.mat = Matrikelnummer.InnerText;
                        j.id = IDLokalID.InnerText;
                        j.LstSFE.Add(new SFE(xSFE.InnerText));
                        // Counts every SFE and BFE number added; this is the method's return
                        // value.
                        i++;
                        lstJ.Add(j);

                        //SFE
                        url = @"https://services.datafordeler.dk/Matriklen2/Matrikel/2.0.0/rest/SamletFastEjendom?format=xml&username={0}&password={1}&SFEBFEnr={2}";
                        // xmlDoc is reused here because the GML has already been turned into the
                        // filter string. Each Load replaces its content.
                        url = string.Format(url, Setup.Settings.GetValue("frmSetup.txtDAFLogin"), Setup.Settings.GetValue("frmSetup.txtDAFPass"), xSFE.InnerText);
                        xmlDoc.Load(DafUrl(url));
                        XmlNodeList lstEj = xmlDoc.SelectNodes("//ejerlejlighed_item");
                        foreach (XmlNode xnEjer in lstEj)
                        {
                            // Only ejerlejlighed entries whose status is exactly "Gældende" are
                            // kept. Each becomes its own SFE entry on this Jordstykke, after the
                            // same duplicate check against lst.
                            if (xnEjer["status"].InnerText == "Gældende")
                            {
                                string sEjer = xnEjer["BFEnummer"].InnerText;
                                if (lst.IndexOf(sEjer) < 0)
                                {
                                    lst.Add(sEjer);
                                    SFE eje = new SFE(sEjer);
                                    j.LstSFE.Add(eje);
                                    i++;
                                }
                            }
                        }


                        // All numbers are joined with '|' so one request covers the property and
                        // its units. For example, SFE 100 with units 200 and 300 gives
                        // "100|200|300".
                        string BFE = "";
                        foreach (SFE sfe in j.LstSFE)
                        {
                            BFE += sfe.sfe + "|";
                        }
                        BFE = BFE.TrimEnd(new char[] { '|' });
                        url = @"https://services.datafordeler.dk/EBR/Ejendomsbeliggenhed/1/REST/Ejendomsbeliggenhed?format=xml&Pagesize=2000&username={0}&password={1}&bfenr={2}";
                        url = string.Format(url, Setup.Settings.GetValue("frmSetup.txtDAFLogin"), Setup.Settings.GetValue("frmSetup.txtDAFPass"), BFE);
                        outDoc.Load(DafUrl(url));
                        // Each returned feature is matched back to its SFE entry through
                        // bestemtFastEjendomBFENr; features for other numbers change nothing.
                        XmlNodeList lstU = outDoc.SelectNodes("//features_item/properties");
                        foreach (XmlNode xnU in lstU)
                        {
                            XmlElement xAdr = xnU["adresse"];

                            if (xAdr != null) xAdr = xAdr["adresse_item"];
                            string sBFE = xnU["bestemtFastEjendomBFENr"].InnerText;

                            foreach (SFE sfe in j.LstSFE)
                            {
                                if (sfe.sfe == sBFE)
                                {
                                    // adresse_item is looked up afresh for each match. When the
                                    // feature has no adresse or no item inside it, the house
                                    // number branch below is used instead.
                                    xAdr = xnU["adresse"];
                                    if (xAdr != null)
                                    {
                                        xAdr = xAdr["adresse_item"];
                                    }
                                    // Fallback path: beliggenhed comes from
                                    // adgangsadressebetegnelse, and only the first
                                    // navngivenVejKommunedel is read. The new Adresse keeps the
                                    // house number's id_lokalId in id and leaves lstAdrid empty.
                                    // That empty list is what makes GetCVR later resolve address
                                    // ids through husnummerTilAdresse.
                                    if (xAdr == null)
                                    {
                                        xAdr = xnU["husnummer"];
                                        if (xAdr != null) xAdr = xAdr["husnummer_item"];
                                        if (xAdr != null)
                                        {
                                            XmlElement adgadrbet = xAdr["adgangsadressebetegnelse"];
                                            if (adgadrbet != null)
                                                sfe.beliggenhed = adgadrbet.InnerText;
                                            string hus = xAdr["husnummertekst"].InnerText;
                                            XmlElement NgVej = xAdr["navngivenVej"];
                                            if (NgVej != null)
                                            {
                                                bool ok = true;
                                                string Vejnavn = NgVej["vejnavn"].InnerText;
                                                XmlElement kommlst = NgVej["navngivenVejKommunedelList"];
                                                if (kommlst != null)
                                                    kommlst = kommlst["navngivenVejKommunedelList_item"];
                                                if (kommlst != null)
                                                    kommlst = kommlst["navngivenVejKommunedel"];
                                                if (kommlst != null)
                                                {
                                                    string kode = kommlst["vejkode"].InnerText;
                                                    string kommune = kommlst["kommune"].InnerText;

                                                    // An address is added only when no Adresse on this
                                                    // Jordstykke already has the same vejkode, kommune
                                                    // and house number text, so several units at one
                                                    // entrance yield one Adresse.
                                                    foreach (Adresse adr in j.adresser)
                                                    {
                                                        if ((adr.vejkode == kode) && (adr.komnr == kommune) && (adr.husnr == hus))
                                                            ok = false;
                                                    }
                                                    if (ok)
                                                    {
                                                        Adresse adresse = new Adresse();
                                                        adresse.id = xAdr["id_lokalId"].InnerText;
                                                        adresse.komnr = kommune;
                                                        adresse.vejkode = kode;
                                                        adresse.husnr = hus;
                                                        j.adresser.Add(adresse);
                                                        ret++;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    else
                                        if (xAdr != null)
                                    {
                                        // Address path: the adresse id is stored in lstAdrid so
                                        // GetCVR can query with it directly. id is not set on
                                        // these objects.
                                        string adrid = xAdr["id_lokalId"].InnerText;
                                        XmlElement adresse = xAdr["adressebetegnelse"];
                                        if (adresse != null)
                                        {
                                            sfe.beliggenhed = adresse.InnerText;
                                        }
                                        XmlElement husnr = xAdr["husnummer"];
                                        if (husnr != null)
                                        {
                                            string hus = husnr["husnummertekst"].InnerText;
                                            XmlElement etage = husnr["etagebetegnelse"];
                                            XmlElement doer = husnr["dørbetegnelse"];


                                            // Every navngivenVejKommunedel under the house number
                                            // yields a candidate Adresse with the same house
                                            // number, deduplicated as in the fallback path.
                                            XmlNodeList kommlst2 = husnr.SelectNodes("navngivenVej/navngivenVejKommunedelList/navngivenVejKommunedelList_item/navngivenVejKommunedel");
                                            foreach (XmlNode nKomm in kommlst2)
                                            {
                                                bool ok = true;
                                                string kode = nKomm["vejkode"].InnerText;
                                                string kommune = nKomm["kommune"].InnerText;

                                                foreach (Adresse adr in j.adresser)
                                                {
                                                    if ((adr.vejkode == kode) && (adr.komnr == kommune) && (adr.husnr == hus))
                                                        ok = false;
                                                }
                                                if (ok)
                                                {
                                                    Adresse adr = new Adresse();
                                                    // An empty id is not stored; lstAdrid then stays
                                                    // empty and GetCVR falls back to a
                                                    // husnummerTilAdresse lookup by id.
                                                    if (adrid.Length > 0)
                                                        adr.lstAdrid.Add(adrid);
                                                    adr.komnr = kommune;
                                                    adr.vejkode = kode;
                                                    adr.husnr = hus;
                                                    j.adresser.Add(adr);
                                                    ret++;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
            }

            catch (Exception ex)
            {
                // ex.ToString includes the stack trace; the caller receives only -1.
                MessageBox.Show("Fejl ved " + funcName + " " + ex.ToString());
                return -1;
            }
            // Number of SFE and BFE numbers added to lstJ in this call.
            return i;
        }
        /// <summary>
        /// For every SFE/BFE number of every Jordstykke, fetches ownership records from the
        /// Ejerfortegnelsen service with the certificate named by the CertEjer setting. It appends
        /// an Ejer for each record with status "gældende" that can be built from ejendeVirksomhed,
        /// a living ejendePerson or alternativAdresse. Returns the total number of owners added.
        /// Nothing here catches exceptions, so a timeout, HTTP error or missing expected element
        /// propagates, with owners found earlier already stored.
        /// </summary>
        public static int GetEjere(List<Jordstykke> lstJ, ToolStripProgressBar pbar)
        {
            pbar.Value = 0;
            pbar.Maximum = lstJ.Count;
            int retval = 0;
            int retjtyk = 0;
            string thumb = Setup.Settings.GetValue("CertEjer");
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            foreach (Jordstykke j in lstJ)
            {
                pbar.Value++;
                foreach (SFE sfe in j.LstSFE)
                {
                    HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(DafUrl(string.Format("https://s5-certservices.datafordeler.dk/EJERFORTEGNELSE/Ejerfortegnelsen/1/rest/EjerskabMedStamoplysninger?format=xml&username=YOUR_USERNAME&BFEnr={0}", sfe.sfe)));
                    webRequest.AllowAutoRedirect = true;
                    // A request with no response within 5 seconds raises a WebException, which
                    // ends the whole run.
                    webRequest.Timeout = 5000; // Timeout 5s
                    webRequest.Method = "GET";
                    webRequest.ContentType = "application/x-www-form-urlencoded;charset=UTF-8";
                    // SetCert runs for each request, so the certificate stores are opened once per
                    // SFE number.
                    webRequest.ClientCertificates = SetCert(thumb);
                    using (WebResponse response = webRequest.GetResponse())
                    {
                        using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                        {
                            XmlDocument doc = new XmlDocument();
                            doc.LoadXml(sr.ReadToEnd());
                            XmlNodeList lstEjer = doc.SelectNodes("//features_item/properties");
                            foreach (XmlNode xnEjer in lstEjer)
                            {
                                XmlElement alternativAdresse = xnEjer["alternativAdresse"];
                                XmlElement administrator = xnEjer["administratoroplysninger"];
                                XmlElement virksomhed = xnEjer["ejendeVirksomhed"];
                                XmlElement ejerforholdskode = xnEjer["ejerforholdskode"];
                                XmlElement person = xnEjer["ejendePerson"];
                                XmlElement kontakt = xnEjer["primaerKontakt"];
                                XmlElement naevner = xnEjer["faktiskEjerandel_naevner"];
                                XmlElement taeller = xnEjer["faktiskEjerandel_taeller"];
                                string sts = xnEjer["status"].InnerText;
                                XmlElement navn = xnEjer["navn"];
                                // The comparison is case-sensitive against lower-case "gældende";
                                // records with any other status are skipped.
                                if (sts == "gældende")
                                {
                                    Ejer e = null;
                                    // Owner kinds are tried in order: ejendeVirksomhed, then
                                    // ejendePerson, then alternativAdresse. Only the first one
                                    // present is used.
                                    if (virksomhed != null)
                                    {
                                        e = new Ejer();

                                        e.cvrcpr = virksomhed["attributes"]["CVRNummer"].InnerText;
                                        e.navn = virksomhed["attributes"]["navn"].InnerText;
                                        XmlElement adr = virksomhed["attributes"]["beliggenhedsadresse"];
                                        // Address format is "vejnavn husnummerFra, postnummer
                                        // postdistrikt".
                                        e.adresse = adr["CVRAdresse.vejnavn"].InnerText + " " + adr["CVRAdresse.husnummerFra"].InnerText + ", " + adr["CVRAdresse.postnummer"].InnerText + " " + adr["CVRAdresse.postdistrikt"].InnerText;
                                    }

                                    else if (person != null)
                                    {
                                        string status = person["Person"]["status"].InnerText;
                                        // Persons with status "doed", or without a Navn element,
                                        // produce no Ejer.
                                        if (status != "doed")
                                        {
                                            if (person["Person"]["Navn"] != null)
                                            {
                                                e = new Ejer();
                                                e.status = status;
                                                e.navn = person["Person"]["Navn"].InnerText;

                                                // The address is built from street name, house
                                                // number, floor and door, then postcode and
                                                // district, with leading zeros stripped. For
                                                // example, husnummer "007", etage "02" and sidedoer
                                                // "tv" give "... 7, 2. tv, ...". The door is added
                                                // only when a floor exists, and cvrcpr is filled
                                                // only when CprAdresse is present.
                                                if (person["Person"]["CprAdresse"] != null)
                                                {
                                                    XmlElement etage = person["Person"]["CprAdresse"]["etage"];
                                                    XmlElement doer = person["Person"]["CprAdresse"]["sidedoer"];
                                                    if (person["Person"]["CprAdresse"]["vejadresseringsnavn"] != null)
                                                        e.adresse = person["Person"]["CprAdresse"]["vejadresseringsnavn"].InnerText;
                                                    if (person["Person"]["CprAdresse"]["husnummer"] != null)
                                                        e.adresse += " " + person["Person"]["CprAdresse"]["husnummer"].InnerText.TrimStart(new char[] { '0' });
                                                    if (etage != null)
                                                    {
                                                        e.adresse += ", " + etage.InnerText.TrimStart(new char[] { '0' }) + ".";
                                                        if (doer != null)
                                                            e.adresse += " " + doer.InnerText.TrimStart(new char[] { '0' });
                                                    }

                                                    if (person["Person"]["CprAdresse"]["postnummer"] != null)
                                                        e.adresse += ", " + person["Person"]["CprAdresse"]["postnummer"].InnerText + " " + person["Person"]["CprAdresse"]["postdistrikt"].InnerText;
                                                    e.adresse = e.adresse.Trim();
                                                    e.cvrcpr = person["personnummer"].InnerText;
                                                }
                                            }
                                        }
                                    }
                                    else
                                        if (alternativAdresse != null)
                                    {
                                        e = new Ejer();
                                        if (navn != null)
                                        {
                                            e.navn = navn.InnerText;
                                        }
                                        e.adresse = alternativAdresse["adresselinje1"].InnerText;
                                        if (alternativAdresse["adresselinje2"] != null)
                                            e.adresse += " " + alternativAdresse["adresselinje2"].InnerText;
                                        if (alternativAdresse["adresselinje3"] != null)
                                            e.adresse += " " + alternativAdresse["adresselinje3"].InnerText;
                                        if (alternativAdresse["adresselinje4"] != null)
                                            e.adresse += " " + alternativAdresse["adresselinje4"].InnerText;
                                        if (alternativAdresse["adresselinje5"] != null)
                                            e.adresse += " " + alternativAdresse["adresselinje5"].InnerText;
                                        // Outer spaces are trimmed, and one Replace pass turns
                                        // each pair of spaces into one, so a run of three spaces
                                        // still leaves two.
                                        e.adresse = e.adresse.TrimStart(new char[] { ' ' }).TrimEnd(new char[] { ' ' });
                                        e.adresse = e.adresse.Replace("  ", " ");
                                    }
                                    // Addresses containing "ukendt" or "Fiktiv" (case-sensitive)
                                    // are dropped, as are records where no owner kind matched and
                                    // e stayed null.
                                    if ((e != null) && (e.adresse.IndexOf("ukendt") < 0) && (e.adresse.IndexOf("Fiktiv") < 0))
                                    {
                                        // A name written as "Last, First" becomes "First Last".
                                        // Only the parts before the first and second commas are
                                        // used, and a comma at position 0 leaves the name
                                        // unchanged.
                                        if (e.navn.IndexOf(',') > 0)
                                        {
                                            string[] par = e.navn.Split(new char[] { ',' });
                                            e.navn = par[1].Trim() + " " + par[0];
                                        }

                                        // The share is written as taeller/naevner, so 1 and 2 give
                                        // "1/2". taeller is expected to be present whenever
                                        // naevner is.
                                        if (naevner != null)
                                            e.andel = taeller.InnerText + "/" + naevner.InnerText;
                                        if (kontakt != null)
                                            e.primaerKontakt = kontakt.InnerText;
                                        sfe.LstEjere.Add(e);
                                        retval++;
                                    }
                                }
                            }

                        }
                    }
                    if (sfe.LstEjere.Count > 0)
                    {
                        retjtyk++;
                    }
                }
            }
            return retval;
        }
        /// <summary>
        /// For each Adresse, finds the CVR entries registered at its address ids that have status
        /// "aktiv". It fills LstCVR with their number, name and location address. Addresses without
        /// ids first get them from DAR husnummerTilAdresse using the id set in GetJordstykker's
        /// fallback path. Errors in that lookup are swallowed, leaving the address with no ids and
        /// so with no CVR entries. The CVR calls use the CertEjer certificate and are not caught.
        /// Returns the number of entries added.
        /// </summary>
        public static int GetCVR(List<Jordstykke> lstJ, ToolStripProgressBar pbar)
        {
            int ret = 0;

            pbar.Value = 0;
            pbar.Maximum = lstJ.Count;

            string thumb = Setup.Settings.GetValue("CertEjer");
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            // doc serves both the DAR lookup and the CVR search, since each Load replaces its
            // content; docout holds the detail responses.
            XmlDocument doc = new XmlDocument();
            XmlDocument docout = new XmlDocument();

            foreach (Jordstykke j in lstJ)
            {
                pbar.Value++;
                foreach (Adresse adr in j.adresser)
                {
                    string url = "";
                    if (adr.lstAdrid.Count == 0)
                    {
                        try
                        {
                            url = @"https://services.datafordeler.dk/DAR/DAR/1/rest/husnummerTilAdresse?";
                            url += "&format=xml&username={0}&password={1}";
                            url += "&HusnummerId={2}";
                            url = string.Format(url, Setup.Settings.GetValue("frmSetup.txtDAFLogin"), Setup.Settings.GetValue("frmSetup.txtDAFPass"), adr.id);

                            doc.Load(DafUrl(url));



                            // The text of each item element is taken as one address id.
                            XmlNodeList lstItems = doc.SelectNodes("//item");
                            foreach (XmlNode xn in lstItems)
                            {
                                adr.lstAdrid.Add(xn.InnerText);
                            }
                        }
                        catch
                        {
                        }
                    }

                    foreach (string adrid in adr.lstAdrid)
                    {
                        url = @"https://s5-certservices.datafordeler.dk/CVR/SoegCVRData/1/rest/soegVirksomhedMedAdresse?format=xml&pSumariske=false&pAdresse=" + adrid;
                        // No Timeout is set, so the HttpWebRequest default applies instead of the
                        // 5-second limit used in GetEjere.
                        HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(DafUrl(url));
                        webRequest.AllowAutoRedirect = true;
                        webRequest.Method = "GET";
                        webRequest.ContentType = "application/x-www-form-urlencoded;charset=UTF-8";
                        webRequest.ClientCertificates = SetCert(thumb);
                        using (WebResponse response = webRequest.GetResponse())
                        {
                            using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                            {
                                string req = sr.ReadToEnd();
                                // Responses of 150 characters or fewer are treated as holding no
                                // CVR entries and are not parsed.
                                if (req.Length > 150)
                                {
                                    doc.LoadXml(req);
                                    XmlNodeList lstEl = doc.SelectNodes("//virksomhed");
                                    foreach (XmlNode xn in lstEl)
                                    {
                                        // Each entry with status "aktiv" is added and triggers a
                                        // second request for that CVR number's details.
                                        if (xn["status"].InnerText == "aktiv")
                                        {
                                            string cvr = xn["CVRNummer"].InnerText;
                                            CVR cvrObj = new CVR();
                                            cvrObj.cvr = cvr;
                                            // The CVR object is added before its details arrive,
                                            // so if the detail request throws, the entry remains
                                            // holding only the number.
                                            adr.LstCVR.Add(cvrObj);

                                            url = @"https://s5-certservices.datafordeler.dk/CVR/HentCVRData/1/rest/hentVirksomhedMedCVRNummer?format=xml&pCVRNummer=" + cvr;
                                            webRequest = (HttpWebRequest)WebRequest.Create(DafUrl(url));
                                            webRequest.AllowAutoRedirect = true;
                                            webRequest.Method = "GET";
                                            webRequest.ContentType = "application/x-www-form-urlencoded;charset=UTF-8";
                                            webRequest.ClientCertificates = SetCert(thumb);
                                            using (WebResponse response2 = webRequest.GetResponse())
                                            {
                                                using (StreamReader sr2 = new StreamReader(response2.GetResponseStream()))
                                                {
                                                    string res = sr2.ReadToEnd();
                                                    docout.LoadXml(res);
                                                    XmlElement resultat = docout["hentVirksomhedResultat"];
                                                    XmlElement virksomhedsnavn = resultat["virksomhedsnavn"];
                                                    XmlElement visAdresse = resultat["beliggenhedsadresse"];
                                                    // The address is built as "vejnavn husnummerFra,
                                                    // postnummer postdistrikt", with element names using
                                                    // underscores here rather than dots as in GetEjere.
                                                    cvrObj.navn = virksomhedsnavn["vaerdi"].InnerText;
                                                    cvrObj.adresse = visAdresse["CVRAdresse_vejnavn"].InnerText;
                                                    cvrObj.adresse += " " + visAdresse["CVRAdresse_husnummerFra"].InnerText;
                                                    cvrObj.adresse += ", " + visAdresse["CVRAdresse_postnummer"].InnerText;
                                                    cvrObj.adresse += " " + visAdresse["CVRAdresse_postdistrikt"].InnerText;
                                                }
                                            }
                                            // Counted only after the name and address fields are
                                            // filled.
                                            ret++;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return ret;
        }



        /// <summary>
        /// Another way to fill addresses: for each Jordstykke, loads every DAR house number on the
        /// parcel by its id. It appends one Adresse per navngivenVejKommunedelList item, so a road
        /// listed under two municipal parts gives two Adresse objects with the same id. Existing
        /// addresses are not checked, so a repeated call adds the same entries again. Returns the
        /// number added; network and missing-element errors propagate.
        /// </summary>
        public static int GetHusnummer(List<Jordstykke> lstJ)
        {
            int retval = 0;

            XmlDocument doc = new XmlDocument();
            XmlDocument docout = new XmlDocument();

            foreach (Jordstykke j in lstJ)
            {
                string url = @"https://services.datafordeler.dk/DAR/DAR/2.0.0/rest/Husnummer?";
                url += "?&format=xml&username={0}&password={1}";
                url += "&Jordstykke={2}";
                url = string.Format(url, Setup.Settings.GetValue("frmSetup.txtDAFLogin"), Setup.Settings.GetValue("frmSetup.txtDAFPass"), j.id);
                doc.Load(DafUrl(url));


                XmlNamespaceManager nmsp = new XmlNamespaceManager(doc.NameTable);
                nmsp.AddNamespace("data", "http://www.w3.org/2001/XMLSchema-instance");
                XmlNodeList lstItems = doc.SelectNodes("/husnummer/husnummer_item");
                foreach (XmlNode xn in lstItems)
                {
                    XmlElement adgpkt = xn["adgangspunkt"]["position"];
                    XmlElement lokalID = xn["id_lokalId"];
                    XmlElement post = xn["postnummer"];
                    XmlElement vej = xn["navngivenVej"];
                    XmlElement adgadrbet = xn["adgangsadressebetegnelse"];
                    XmlElement nr = xn["husnummertekst"];
                    XmlElement kommmune = xn["kommuneinddeling"];

                    XmlNodeList lstKomm = vej["navngivenVejKommunedelList"].SelectNodes("navngivenVejKommunedelList_item");
                    foreach (XmlNode nKomm in lstKomm)
                    {
                        string komnr = nKomm["navngivenVejKommunedel"]["kommune"].InnerText;
                        string vejkode = nKomm["navngivenVejKommunedel"]["vejkode"].InnerText;
                        Adresse adr = new Adresse();
                        adr.id = lokalID.InnerText;
                        adr.vejnavn = vej["vejadresseringsnavn"].InnerText;
                        adr.husnr = nr.InnerText;
                        // post takes the postnr child of the postnummer element.
                        adr.post = post["postnr"].InnerText;
                        adr.komnr = komnr;
                        adr.vejkode = vejkode;
                        j.adresser.Add(adr);
                        retval++;
                    }

                }
            }
            return retval;
        }
        /// <summary>
        /// Pads the leading number of a house number to three digits and keeps whatever follows it:
        /// "12B" gives "012B" and "5" gives "005". The suffix is cut at the length of the parsed
        /// number, so the digits are expected at the start. A value with no digits makes int.Parse
        /// throw FormatException.
        /// </summary>
        public static string BBRHusnr(string s)
        {
            int nr = int.Parse(Regex.Match(s, @"\d+").Value);
            string bogstav = "";
            if (s.Length > nr.ToString().Length)
            {
                bogstav = s.Substring(nr.ToString().Length);
            }
            return nr.ToString("000") + bogstav;

        }
        /// <summary>
        /// Same per-address CPR query as GetCPR, but without paging. It takes the first name entry
        /// whatever its status and stores only the name and age of persons older than 18. Returns
        /// the number of persons added; exceptions propagate.
        /// </summary>
        public static int GetCPR2(List<Jordstykke> lstJ, ToolStripProgressBar pbar)
        {
            int retval = 0;
            string thumb = Setup.Settings.GetValue("CertCPR");

            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;


            foreach (Jordstykke j in lstJ)
            {
                foreach (Adresse adr in j.adresser)
                {
                    string url = "https://s5-certservices.datafordeler.dk/CPR/CprPersonMediumComplete/1/rest/PersonMediumCurrentListComplete?format=xml";
                    string pars = "&adropl.status.eq=aktuel&cadr.cprkommunekode.eq={0}&cadr.cprvejkode.eq={1}&cadr.husnummer.eq={2}";
                    // Query values: the municipality code with leading zeros removed ("0101"
                    // becomes "101"), the road code as stored, and the house number padded by
                    // BBRHusnr ("7" becomes "007").
                    url = url + string.Format(pars, adr.komnr.TrimStart(new char[] { '0' }), adr.vejkode, BBRHusnr(adr.husnr));

                    HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(DafUrl(url));
                    webRequest.AllowAutoRedirect = true;
                    webRequest.Method = "GET";
                    webRequest.ContentType = "application/x-www-form-urlencoded;charset=UTF-8";
                    webRequest.ClientCertificates = SetCert(thumb);
                    using (WebResponse response = webRequest.GetResponse())
                    {

                        using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                        {
                            XmlDocument doc = new XmlDocument();
                            doc.LoadXml(sr.ReadToEnd());
                            XmlNodeList lstCPR = doc.SelectNodes("//Person");
                            foreach (XmlNode xn in lstCPR)
                            {
                                XmlElement foedselsdato = xn["foedselsdato"];
                                XmlNode xnNavne = xn.SelectSingleNode("Navne/Navne_item/Navn");
                                XmlNode xnAdr = xn.SelectSingleNode("Adresseoplysninger/Adresseoplysninger_item/Adresseoplysninger/CprAdresse");
                                XmlElement adrstatus = xn["ejerforholdskode"];
                                string cprVejkode = xnAdr["cprVejkode"].InnerText;
                                string housenr = xnAdr["husnummer"].InnerText.TrimStart(new char[] { '0' });

                                CPR c = new CPR();
                                DateTime Fodsel = DateTime.Parse(foedselsdato.InnerText);
                                DateTime Nu = DateTime.Today;
                                // Age in whole years: the year difference, minus one if this
                                // year's birthday is still ahead. The age > 18 test then keeps
                                // persons aged 19 or more.
                                int age = Nu.Year - Fodsel.Year;
                                if (Fodsel.Date > Nu.AddYears(-age)) age--;
                                if (age > 18)
                                {
                                    c.navn = xnNavne["fornavne"].InnerText + " " + xnNavne["efternavn"].InnerText;
                                    c.alder = age;
                                    adr.LstCPR.Add(c);
                                    retval++;
                                }
                            }
                        }
                    }
                }
            }
            return retval;
        }
        /// <summary>
        /// For every Adresse of every Jordstykke, queries the CPR service, using the CertCPR
        /// certificate, for persons whose current address matches municipality, road code and house
        /// number. Each person older than 18 is added to LstCPR with name, age, person number and a
        /// formatted address. Returns the number added. Exceptions are not caught and reach the
        /// caller with earlier results already stored.
        /// </summary>
        public static int GetCPR(List<Jordstykke> lstJ, ToolStripProgressBar pbar)
        {
            int retval = 0;
            pbar.Value = 0;
            pbar.Maximum = lstJ.Count;
            string thumb = Setup.Settings.GetValue("CertCPR");

            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;


            foreach (Jordstykke j in lstJ)
            {
                pbar.Value++;
                foreach (Adresse adr in j.adresser)
                {
                    string url = "https://s5-certservices.datafordeler.dk/CPR/CprPersonMediumComplete/1/rest/PersonMediumCurrentListComplete?format=xml";
                    string pars = "&adropl.status.eq=aktuel&cadr.cprkommunekode.eq={0}&cadr.cprvejkode.eq={1}&cadr.husnummer.eq={2}";
                    url = url + string.Format(pars, adr.komnr.TrimStart(new char[] { '0' }), adr.vejkode, BBRHusnr(adr.husnr));
                    // Only this first page of up to 1000 persons is requested for each address.
                    url = url + "&pagesize=1000&page=001";

                    HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(DafUrl(url));
                    webRequest.AllowAutoRedirect = true;
                    webRequest.Method = "GET";
                    webRequest.ContentType = "application/x-www-form-urlencoded;charset=UTF-8";
                    webRequest.ClientCertificates = SetCert(thumb);
                    using (WebResponse response = webRequest.GetResponse())
                    {

                        using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                        {
                            XmlDocument doc = new XmlDocument();
                            doc.LoadXml(sr.ReadToEnd());
                            XmlNodeList lstCPR = doc.SelectNodes("//Person");
                            foreach (XmlNode xn in lstCPR)
                            {
                                string navn = "";
                                string persnr = "";
                                XmlElement foedselsdato = xn["foedselsdato"];
                                // Name, person number and address each come from the entry whose
                                // status is "aktuel". A missing name or number leaves an empty
                                // string, but a missing current address leaves xnAdr null, and the
                                // lookup below it throws.
                                XmlNode xnNavne = xn.SelectSingleNode("Navne/Navne_item/Navn[status='aktuel']");
                                if (xnNavne != null)
                                    navn = xnNavne["fornavne"].InnerText + " " + xnNavne["efternavn"].InnerText;
                                XmlNode xPersnr = xn.SelectSingleNode("Personnumre/Personnumre_item/Personnummer[status='aktuel']/personnummer");
                                if (xPersnr != null)
                                    persnr = xPersnr.InnerText;
                                XmlNode xnAdr = xn.SelectSingleNode("Adresseoplysninger/Adresseoplysninger_item/Adresseoplysninger[status='aktuel']");

                                XmlElement xnAdr2 = xnAdr["CprAdresse"];
                                XmlElement etage = xnAdr2["etage"];
                                XmlElement doer = xnAdr2["sidedoer"];
                                XmlElement postnr = xnAdr2["postnummer"];
                                XmlElement post = xnAdr2["postdistrikt"];
                                string vejkode = xnAdr2["cprVejkode"].InnerText;
                                string vej = xnAdr2["vejadresseringsnavn"].InnerText;
                                // Leading zeros are dropped, so "007" becomes "7".
                                string nr = xnAdr2["husnummer"].InnerText.TrimStart(new char[] { '0' });
                                CPR c = new CPR();
                                DateTime Fodsel = DateTime.Parse(foedselsdato.InnerText);
                                DateTime Nu = DateTime.Today;
                                int age = Nu.Year - Fodsel.Year;
                                // The year difference is reduced by one before this year's
                                // birthday, so a person turning 19 later this year still counts as
                                // 18 and is excluded by the test below.
                                if (Fodsel.Date > Nu.AddYears(-age)) age--;
                                if (age > 18)
                                {
                                    // Floor and door are added only together with a floor: etage
                                    // "02" and sidedoer "tv" append ", 2. tv". The postcode is
                                    // followed by the district only when both exist.
                                    string adress = vej + " " + nr;
                                    if (etage != null)
                                    {
                                        adress += ", " + etage.InnerText.TrimStart(new char[] { '0' }) + ".";
                                        if (doer != null)
                                            adress += " " + doer.InnerText.TrimStart(new char[] { '0' });
                                    }
                                    if (postnr != null)
                                    {
                                        adress += ", " + postnr.InnerText;
                                        if (post != null)
                                            adress += " " + post.InnerText;
                                    }

                                    c.adresse = adress;
                                    c.navn = navn;
                                    c.alder = age;
                                    c.cpr = persnr;
                                    adr.LstCPR.Add(c);
                                    retval++;
                                }
                            }
                        }
                    }
                }
            }
            return retval;
        }
    }
}
