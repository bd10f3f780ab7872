/*
 * Flattens a list of Jordstykke objects into one DataTable with a row per distinct name. Sort
 * walks each parcel's SFE owners first, then each address's CPR entries and then its CVR entries,
 * all into the same table. A name already in the table is not added again; instead its Kilde text
 * gets a suffix naming the extra source. The other classes are plain public-field holders that the
 * caller fills before calling Sort.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace HoerList
{
    public class clsHoerliste
    {
        #region Subs

        /// <summary>
        /// Doubles single quotes so the value can sit inside the quoted literal of a
        /// DataTable.Select filter, e.g. O'Brien becomes O''Brien; null becomes an empty string.
        /// </summary>
        private static string FilterValue(string v)
        {
            return v == null ? "" : v.Replace("'", "''");
        }

        /// <summary>
        /// Despite its name it does not order anything: rows come out in first-seen order. All five
        /// columns are untyped, so they are string columns and CPR ages are stored as text.
        /// </summary>
        public static DataTable Sort(List<Jordstykke> lstJ)
        {
            DataTable lst = new DataTable("Liste");
            lst.Columns.Add("Kilde");
            lst.Columns.Add("Navn");
            lst.Columns.Add("Adresse");
            lst.Columns.Add("Alder");
            lst.Columns.Add("Cprcvr");
            // The table is shared across all parcels, so the same name under two parcels still
            // yields a single row.
            foreach (Jordstykke j in lstJ)
            {
                DataRow[] rows;
                DataRow row;
                foreach (SFE s in j.LstSFE)
                {
                    foreach (Ejer e in s.LstEjere)
                    {
                        // Matching is on the exact Navn text only. Only the first match is
                        // updated, and with this dedup there is at most one.
                        rows = lst.Select("Navn='" + FilterValue(e.navn) + "'");
                        if (rows.Length>0)
                        {
                            row = rows[0];
                            // Lowercase "kilde" still finds the "Kilde" column because DataTable
                            // column lookup falls back to a case-insensitive match. A name seen as
                            // owner and then under CPR ends as "ejer (cpr)".
                            row["kilde"] = row["kilde"].ToString() + " (ejer)";
                        } else
                        {
                            row = lst.Rows.Add();
                            row["Kilde"] = "ejer";
                            row["Navn"] = e.navn;
                            row["Adresse"] = e.adresse;
                            row["cprcvr"] = e.cvrcpr;
                        }
                    }
                }
                foreach (Adresse a in j.adresser)
                {
                    foreach (CPR c in a.LstCPR)
                    {
                        rows = lst.Select("Navn='" + FilterValue(c.navn) + "'");
                        if (rows.Length>0)
                        {
                            row = rows[0];
                            row["kilde"] = row["kilde"].ToString() + " (cpr)";
                            // Unlike the owner and CVR merges, a CPR match overwrites the existing
                            // age and cprcvr value.
                            rows[0]["alder"] = c.alder;
                            rows[0]["cprcvr"] = c.cpr;
                        }
                        else
                        {
                            row = lst.Rows.Add();
                            row["Kilde"] = "cpr";
                            row["Alder"] = c.alder;
                            row["Navn"] = c.navn;
                            row["Adresse"] = c.adresse;
                            row["cprcvr"] = c.cpr;
                        }
                    }
                    foreach (CVR c in a.LstCVR)
                    {
                        rows = lst.Select("Navn='" + FilterValue(c.navn) + "'");
                        if (rows.Length > 0)
                        {
                            row = rows[0];
                            row["kilde"] = row["kilde"].ToString() + " (cvr)";
                        } else
                        {
                            row = lst.Rows.Add();
                            row["Kilde"] = "cvr";
                            row["Navn"] = c.navn;
                            row["Adresse"] = c.adresse;
                            row["cprcvr"] = c.cvr;
                        }
                    }
                }
            }
            return lst;
        }

        #endregion
    }

    public class Ejer
    {
        public string status = "";
        public string navn = "";
        public string adresse = "";
        public string primaerKontakt = "";
        public string andel = "";
        public string cvrcpr = "";
    }

    public class CPR
    {
        public int alder;
        public string adresse = "", navn = "", cpr = "";
    }

    public class CVR
    {
        public string cvr = "", navn = "", adresse="";
    }

    public class Adresse
    {
        public string id = "";
        public List<string> lstAdrid = new List<string>();
        public string husnr = "";
        public string vejnavn = "";
        public string post = "";
        public string vejkode = "";
        public string komnr = "";
        public List<CPR> LstCPR = new List<CPR>();
        public List<CVR> LstCVR = new List<CVR>();
    }

    public class SFE
    {
        public string sfe = "";
        public string beliggenhed = "";
        public List<Ejer> LstEjere = new List<Ejer>();

        public SFE()
        {
        }
        public SFE(string v)
        {
            this.sfe = v;
        }
    }

    public class Jordstykke
    {
        public string id = "";
        public string mat = "";
        public List<SFE> LstSFE = new List<SFE>();
        public List<Adresse> adresser = new List<Adresse>();
    }
}
