// Stand-in for Datafordeler's web services (MATRIKLEN2 WFS, Matrikel, EBR, Ejerfortegnelsen, DAR, CVR
// and CPR), which can't be reached here. It answers the requests that HoerList's clsTools makes,
// each computed from the request and the fictional records in Datafordeler.xml beside it.
// Start: mono Datafordeler.exe http://localhost:8080/
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using NetTopologySuite.IO.GML2;

namespace Datafordeler
{
    class Program
    {
        static XmlDocument data = new XmlDocument();
        static XmlNamespaceManager nmsp;

        static void Main(string[] args)
        {
            data.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Datafordeler.xml"));
            nmsp = new XmlNamespaceManager(data.NameTable);
            nmsp.AddNamespace("mat", "http://data.gov.dk/schemas/matrikel/1");
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(args.Length > 0 ? args[0] : "http://localhost:8080/");
            listener.Start();
            Console.WriteLine("Datafordeler stand-in: " + listener.Prefixes.First());
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                string answer;
                try
                {
                    answer = Answer(ctx.Request.Url.AbsolutePath, ctx.Request.QueryString);
                }
                catch (Exception ex)
                {
                    ctx.Response.StatusCode = 400;
                    answer = "<fejl>" + SecurityElement.Escape(ex.Message) + "</fejl>";
                }
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                ctx.Response.ContentType = "text/xml; charset=utf-8";
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }

        static string Answer(string path, NameValueCollection q)
        {
            // The service is chosen by the last path segment alone, ignoring case, and the query
            // parameters not read here are ignored, including any login; the real Datafordeler
            // services route on the full path and authenticate callers.
            switch (path.Substring(path.LastIndexOf('/') + 1).ToLower())
            {
                case "wfs":
                    return Jordstykker(q["Filter"]);
                case "samletfastejendom":
                    return Wrap("SamletFastEjendom", "", data.SelectNodes("//SamletFastEjendom[@BFEnummer='" + q["SFEBFEnr"] + "']/ejerlejlighed_item"));
                case "ejendomsbeliggenhed":
                    return Features("//Ejendomsbeliggenhed/properties", q["bfenr"].Split('|'));
                case "ejerskabmedstamoplysninger":
                    return Features("//Ejerskab/properties", q["BFEnr"].Split('|'));
                case "husnummertiladresse":
                    string items = "";
                    foreach (XmlElement a in data.SelectNodes("//DAR/adresse[@husnummer='" + q["HusnummerId"] + "']"))
                        items += "<item>" + a.GetAttribute("id") + "</item>";
                    return "<list>" + items + "</list>";
                case "soegvirksomhedmedadresse":
                    return Wrap("soegVirksomhedResultat", "", data.SelectNodes("//CVR/virksomhed[adresseId='" + q["pAdresse"] + "']"));
                case "hentvirksomhedmedcvrnummer":
                    return Wrap("hentVirksomhedResultat", "", data.SelectNodes("//CVR/virksomhed[CVRNummer='" + q["pCVRNummer"] + "']/*"));
                case "personmediumcurrentlistcomplete":
                    return Wrap("PersonList", "", data.SelectNodes("//CPR/Person").Cast<XmlNode>().Where(p => LivesAt(p, q)));
            }
            throw new Exception("Ukendt service " + path);
        }

        // The parcels whose geometry intersects the GML2 polygon in the WFS filter
        static string Jordstykker(string filter)
        {
            XmlDocument f = new XmlDocument();
            f.LoadXml(filter);
            // Only the second child of the filter's Intersects element is read, as GML2, and any
            // other filter clause is ignored, whereas a real WFS applies the whole filter.
            Geometry area = new GMLReader().Read(f.SelectSingleNode("//Intersects/*[2]").OuterXml);
            WKTReader wkt = new WKTReader();
            return Wrap("wfs:FeatureCollection", " xmlns:wfs=\"http://www.opengis.net/wfs\" xmlns:mat=\"http://data.gov.dk/schemas/matrikel/1\"",
                data.SelectNodes("//mat:Jordstykke_Gaeldende", nmsp).Cast<XmlNode>()
                    .Where(j => wkt.Read(j["mat:geometri"].InnerText).Intersects(area)));
        }

        static string Features(string xpath, string[] bfe)
        {
            string items = "";
            foreach (XmlNode p in data.SelectNodes(xpath))
            {
                if (bfe.Contains(p["bestemtFastEjendomBFENr"].InnerText))
                    items += "<features_item>" + p.OuterXml + "</features_item>";
            }
            return "<FeatureCollection><features>" + items + "</features></FeatureCollection>";
        }

        static bool LivesAt(XmlNode person, NameValueCollection q)
        {
            XmlNode adr = person.SelectSingleNode("Adresseoplysninger/Adresseoplysninger_item/Adresseoplysninger[status='aktuel']/CprAdresse");
            return adr["cprKommunekode"].InnerText.TrimStart('0') == q["cadr.cprkommunekode.eq"]
                && adr["cprVejkode"].InnerText == q["cadr.cprvejkode.eq"]
                && adr["husnummer"].InnerText == q["cadr.husnummer.eq"];
        }

        static string Wrap(string root, string attributes, System.Collections.IEnumerable nodes)
        {
            StringBuilder sb = new StringBuilder("<" + root + attributes + ">");
            foreach (XmlNode n in nodes)
                sb.Append(n.OuterXml);
            return sb.Append("</" + root + ">").ToString();
        }
    }
}
