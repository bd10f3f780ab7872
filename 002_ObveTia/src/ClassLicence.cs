/*
 * Checks and holds a product licence against a web licence service, using a licence code kept in
 * the registry. GetData first fills the identity fields from the calling assembly and the
 * environment. CheckLac, CheckLicens and HeartBeat then send those fields with the licence code to
 * the shared ws1 client and read status, code, message and special from the reply by plain text
 * search. The results live in public fields that callers read after each call: statusKode,
 * licensStatus, message, Special, CheckOutTime. LicenseNumber holds the code of a checked-out
 * licence until FreeLicense or the finalizer hands it back to the service.
 */
using System;
using System.Reflection;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Management;
using System.Xml;

namespace ObveTia {
    public class ClassLicence {
        /// <summary>
        /// Used as the registry value name and sent to the service; GetData only fills it while it
        /// is still empty, so a value set beforehand wins.
        /// </summary>
        public string Product = "";
        private string UserName = "";
        private string Company = "";
        private string ComputerName = "";
        private string LogonServer = "";
        public string LacCode = "";
        private string Domain = "";
        private string Version = "";
        /// <summary>
        /// Non-zero only after a reply with status 1 or no "ikke fundet" text carried a numeric
        /// code tag; HeartBeat contacts the service only while this is non-zero.
        /// </summary>
        private long LicenseNumber = 0;
        /// <summary>
        /// Created lazily by the first method that calls the service, then reused by every later
        /// call and by FreeLicense and the finalizer.
        /// </summary>
        private ObveTia.WebLic.WebLic ws1=null;
        public string message="";
        /// <summary>
        /// Set to "BUSY" while a check runs, "OK" or "NOT FOUND" after one, the collected message
        /// text on failure, and "" after FreeLicense.
        /// </summary>
        public string licensStatus = "";
        /// <summary>
        /// Numeric content of the last reply's status tag; 1 means valid, and ShowError branches on
        /// its value.
        /// </summary>
        public long statusKode = 0;
        public string Special = "";
        public DateTime CheckOutTime = DateTime.MinValue;

        //Store application main form to use for dialogbox parent
        private System.Windows.Forms.IWin32Window m_win = null;

        /// <summary>
        /// Writes the code under the current Product name, so Product must already be set when
        /// saveToRegistry is true.
        /// </summary>
        public void SetLacCode(string strLac, bool saveToRegistry) {
            LacCode = strLac;
            if (saveToRegistry) WriteLacCode(strLac, Product);
        }
        public void SetLacCode(string strLac, string strProd, bool saveToRegistry) {
            LacCode = strLac;
            if (saveToRegistry) WriteLacCode(strLac,strProd);
        }
        /// <summary>
        /// Returns "" on success, or the exception text with the last step reached; a missing
        /// product or company attribute throws on the cast result and is reported here rather than
        /// thrown.
        /// </summary>
        public string GetData(Assembly aAssembly) {
            string step="";
            try {
                step = "Get ammeblyname";
                AssemblyName aAssemblyName = aAssembly.GetName();
                Version = "1.0";

                step = "Set prod & comp";
                step = "Set prod";
                AssemblyProductAttribute productAttribute = (AssemblyProductAttribute)Attribute.GetCustomAttribute(aAssembly, typeof(AssemblyProductAttribute));
                step = "Check prod";
                if (Product.Length == 0) Product = productAttribute.Product.ToString();

                step = "Set comp";
                AssemblyCompanyAttribute companyAttribute = (AssemblyCompanyAttribute)Attribute.GetCustomAttribute(aAssembly, typeof(AssemblyCompanyAttribute));
                Company = companyAttribute.Company.ToString();

                step = "Set machinename";
                ComputerName = System.Environment.MachineName;
                step = "Set username";
                UserName = System.Environment.UserName;
                step = "Set computername";
                ComputerName = System.Security.Principal.WindowsIdentity.GetCurrent().Name.ToString();
                step = "Set loginserver";

                LogonServer = Environment.GetEnvironmentVariable("logonserver");
                step = "Set domain";
                Domain = GetWorkgroupName();
                return "";
            }
            catch (System.Exception e) {
                return "Error in objLic.GetData " + e.Message + " (" + step + ")";
            }
        }
        /// <summary>
        /// Returns "Logon: " plus LOGONSERVER with backslashes turned into underscores, so "\\DC1"
        /// gives "Logon: __DC1". Only when that variable is empty or missing does it ask WMI.
        /// </summary>
        private string GetWorkgroupName() {
            string ret = "Unknown";
            ret = (System.Environment.GetEnvironmentVariable("LOGONSERVER") ?? "").Replace("\\", "_");
            if (ret != "") {
                ret = "Logon: " + ret;
            } else {
                try {
                    // Retrieve the members of the Win32_ComputerSystem
                    SelectQuery domainQuery = new SelectQuery("Win32_ComputerSystem");
                    ManagementObjectSearcher domainSearcher = new ManagementObjectSearcher(domainQuery);
                    // Each Win32_ComputerSystem instance overwrites ret, so the last one wins;
                    // both branches print the "workgroup" property. If WMI throws, ret stays ""
                    // from the line above, not "Unknown".
                    foreach (ManagementObject domain in domainSearcher.Get()) {
                        if (!((bool)domain["partofdomain"]))
                            ret = string.Format("Workgroup: {0} ", domain["workgroup"]);
                        else
                            ret = string.Format("Domain: {0} ", domain["workgroup"]);
                    }
                } catch {
                }
            }
            return ret;
        }
        //Check if license is valid
        public bool CheckLac(string strLac, string ProdName) { 
            try {
                if (ws1 == null) ws1 = new ObveTia.WebLic.WebLic();
                string wsRes = ws1.HasLicence(ProdName, "", "", "", "", "", strLac, 1, true);
                GetXmlTag(wsRes, "status",ref statusKode);
                if (statusKode == 1) return true;
                return false;
            } catch (System.Exception e) {
                throw new Exception("Error checking license - " + strLac + " "+ProdName + " " +e.Message);
            }
        }
        //Check if license is valid
        public bool CheckLac(string strLac) {
            try {
                if (ws1 == null) ws1 = new ObveTia.WebLic.WebLic();
                string wsRes = ws1.HasLicence(Product, Company, Version, UserName, ComputerName, Domain, strLac, 1, true);
                GetXmlTag(wsRes, "status",ref statusKode);
                message = GetXmlTag(wsRes, "message");
                if (statusKode == 1) return true;
                return false;
            } catch (System.Exception e) {
                throw new Exception("Error checking license - " + strLac + " " + e.Message);
            }
        }
        /// <summary>
        /// Returns true without a service call while a check is running (BUSY) or when no licence
        /// is checked out (LicenseNumber 0). Otherwise it queries again and returns true only if
        /// status is 1 and a numeric code tag refreshes LicenseNumber. On failure it shows each
        /// message element unless silent. Any exception counts as success.
        /// </summary>
        public bool HeartBeat(bool silent) {
            try {
                if (licensStatus == "BUSY") return true;
                if (licensStatus == "NO") return false;
                if (LicenseNumber != 0) {
                    if (ws1 == null) ws1 = new ObveTia.WebLic.WebLic();
                    string WSret = ws1.HasLicence(Product, Company, Version, UserName, ComputerName, Domain, LacCode, 1, false);
                    GetXmlTag(WSret, "status",ref statusKode);
                    if (statusKode == 1) { //licens OK
                        if (GetXmlTag(WSret, "code", ref LicenseNumber)) return true;
                    }
                    //licens problem 
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(WSret);
                    XmlNodeList nl = xmlDoc.FirstChild.SelectNodes("message");
                    foreach (XmlNode n in nl) {
                        if (!silent) MessageBox.Show(n.InnerText);
                    }
                    return false;
                }
                return true;
            } catch (System.Exception ) {
                return true;
            }
        }
        public bool ShowError(string msg) {
            // Status below 20 or exactly 30 offers the licence dialog, e.g. 10 prompts while 25
            // only shows the error. Returns true only when the user chose Yes and then left the
            // dialog without OK.
            if (statusKode < 20 || statusKode == 30) {
                if (MessageBox.Show(msg+"\nEnter licensecode?", "Error checking license", MessageBoxButtons.YesNo) == DialogResult.Yes) {
                    frmLic f = new frmLic(this);
                    if (f.ShowDialog() != DialogResult.OK) {
                        return true;
                    }
                }
            } else {
                MessageBox.Show(msg+"\nContact ObveTia.dk", "Error checking license");
            }
            return false;
        }
        //Check license
        public bool CheckEnterLac(Assembly aAssembly, IWin32Window win) {
            //Store application main form
            m_win = win;

            // GetData's error string is ignored here; a CheckLac exception is not caught and
            // leaves this method.
            if (aAssembly != null) {
                // Firstly update public members from assembly:
                GetData(aAssembly);
                if (LacCode == "" || !CheckLac(LacCode)) {
                    frmLic frmLkeys = new frmLic(this);
                    if (frmLkeys.ShowDialog(win) != DialogResult.OK) {
                        return false;
                    }
                }
                return true;
            } else return false;
        }
 
        /// <summary>
        /// Finds the first opening tag, strips every copy of that opening tag from the rest of the
        /// text and returns what lies before the next "&lt;/". A tag at index 0 or an empty element
        /// both give "".
        /// </summary>
        private string GetXmlTag(string xml, string tag) {
            int s = xml.IndexOf("<" + tag + ">");
            if (s > 0) {
                string r = xml.Substring(s).Replace("<" + tag + ">", "");
                s = r.IndexOf("</");
                if (s > 0) {
                    return r.Substring(0, s);
                }
            }
            return "";
        }
        /// <summary>
        /// Same text search as the string overload, then parses the content as a long. On a failed
        /// parse TryParse sets ret to 0, so statusKode or LicenseNumber is reset even when false is
        /// returned; ret is left alone only when the tag is missing or empty.
        /// </summary>
        private bool GetXmlTag(string xml, string tag, ref long ret) {
            int s = xml.IndexOf("<" + tag + ">");
            if (s > 0) { //found tag
                string r =xml.Substring(s).Replace("<" + tag + ">", "");
                s = r.IndexOf("</");
                if (s > 0) { 
                    r=r.Substring(0,s);
                    if (long.TryParse(r, out ret)) {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Does the full check: validate the code, ask for one if needed, then query the service
        /// again and record the licence number. New messages are appended to whatever message
        /// already holds. Any exception ends in licensStatus "OK" and true.
        /// </summary>
        private bool CheckLicensData(bool noMsgBox, string strLac, bool bShowError) {
            string step = "";
            
            try {
                licensStatus = "BUSY";
                step = "Check lac";
                int s=0;
                // A non-empty strLac replaces the stored code; an empty one keeps LacCode, which
                // an invalid result from CheckLac then clears.
                if (strLac.Length > 0) LacCode = strLac;
                if (LacCode != "") {
                    if (!CheckLac(LacCode)) LacCode = "";
                }
                if (LacCode == "") {
                    // With noMsgBox the method fails at once; otherwise the licence dialog gets
                    // one chance to supply a code.
                    if (!noMsgBox) {
                        frmLic frmLkeys = new frmLic(this);
                        if (frmLkeys.ShowDialog() != DialogResult.OK) {
                            licensStatus = "License code not found";
                            return false;
                        }
                    } else {
                        licensStatus = "Licence code not found";
                        return false;
                    }
                }
                string WSret = "";
                step = "Create service";
                if (ws1 == null) ws1 = new ObveTia.WebLic.WebLic();
                step = "Call service";
                // Unlike CheckLac this call passes false as the last argument, and its reply is
                // the one whose code tag becomes LicenseNumber.
                WSret = ws1.HasLicence(Product, Company, Version, UserName, ComputerName, Domain, LacCode, 1, false);
                step = "Get values";
                Special = GetXmlTag(WSret, "special");
                GetXmlTag(WSret, "status",ref statusKode);
                // Mathing string contains "Ikke Fundet"
                s = WSret.ToLower().IndexOf("ikke fundet");
                if (s >= 0) { //id not found
                    step = "Handle ikke fundet";
                    licensStatus = "NOT FOUND";
                    // Only status 10 opens the dialog again. Either way control then falls through
                    // to the message handling below.
                    if (statusKode == 10 && ! noMsgBox) {  //License not found
                        frmLic frmLkeys = new frmLic(this);
                        if (frmLkeys.ShowDialog() == DialogResult.OK) {
                            CheckOutTime = DateTime.Now;
                            licensStatus = "OK";
                        }
                    }
                } else {
                    step = "Find code";
                    if (GetXmlTag(WSret, "code", ref LicenseNumber)) {
                        step = "Return";
                        licensStatus = "OK";
                        CheckOutTime = DateTime.Now;
                        return true;
                    }
                }
                //licens problem 
                step = "Handle errors";
                // Reads message elements under the reply's first node; each is added to message
                // and, when bShowError is set, shown in a box.
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(WSret);
                XmlNodeList nl = xmlDoc.FirstChild.SelectNodes("message");
                foreach (XmlNode n in nl) {
                    if (bShowError) MessageBox.Show(n.InnerText);
                    message = message + n.InnerText + "\n";
                }
                licensStatus = message;
                return false;
            } catch (Exception e) {
                message = message + "error " + e.Message + " (" + step + ")";
                licensStatus = "OK";
                return true;
            }
        }
        /// <summary>
        /// LacCode is set to strLac before the check, so an empty strLac drops any stored code and
        /// leads to the dialog or a failure.
        /// </summary>
        public bool CheckLicens(Assembly aAssembly, bool noMsgBox, string strLac, bool bShowError) {
            try {
                licensStatus = "BUSY";
                if (aAssembly != null) GetData(aAssembly);
                LacCode = strLac;
                return CheckLicensData(noMsgBox, strLac, bShowError);
            } catch (System.Exception) {
                licensStatus = "OK";
                return true;
            }
        }
        /// <summary>
        /// A non-empty ProductCode overrides Product after GetData. GetData's result goes into
        /// message, where CheckLicensData appends to it. An empty strLac keeps the current LacCode.
        /// </summary>
        public bool CheckLicens(string ProductCode, Assembly aAssembly, bool noMsgBox, string strLac, bool bShowError) {
            string step = "";
            try {
                licensStatus = "BUSY";
                step = "Check assembly";
                if (aAssembly != null) message = GetData(aAssembly);
                if (ProductCode != "") Product = ProductCode;
                return CheckLicensData(noMsgBox, strLac, bShowError);
            } catch (Exception e) {
                licensStatus = "OK";
                message = "Error " + e.Message + " (" + step + " : " + message+")";
                return true;
            }
        }

        public ClassLicence() {
        }
        /// <summary>
        /// Hands a still-held licence code back to the service when the object is collected; errors
        /// are swallowed because nothing can handle them here.
        /// </summary>
        ~ClassLicence() {
            try {
                if (ws1 != null && LicenseNumber != 0) {
                    ws1.FreeLicByCode(LicenseNumber);
                    LicenseNumber = 0;
                }
            } catch { }
        }

        /// <summary>
        /// Also clears licensStatus, so a later HeartBeat goes on to its LicenseNumber test instead
        /// of returning early.
        /// </summary>
        public void FreeLicense() {
            try {
                if (ws1 != null && LicenseNumber != 0) {
                    ws1.FreeLicByCode(LicenseNumber);
                    LicenseNumber = 0;
                    licensStatus = "";
                }
            } catch { }
        }
        public string ReadLacCode(string prod) {
            string ret = "";
            string s = "";
            ret=ReadLacCodeWithMessage(prod, ref s);
            return ret;
        }
        /// <summary>
        /// Looks in the current user's key first and falls back to the machine key only when that
        /// gave fewer than 6 characters. Value names match case-insensitively. Returns the trimmed
        /// code or "", and message says where it looked and what it got.
        /// </summary>
        public string ReadLacCodeWithMessage(string prod, ref string message ) {
            try {
                string s = "";

                message = "Open HKCU//SOFTWARE\\ObveTia\\LicenseKeys";
                RegistryKey key5 = Registry.CurrentUser.OpenSubKey("SOFTWARE\\ObveTia\\LicenseKeys", false);
                if (key5 != null) {
                    try {
                        string[] strNames = key5.GetValueNames();
                        for (int i = 0; i < strNames.Length; i++) {
                            if (strNames[i].ToUpper() == prod.ToUpper()) {
                                s = key5.GetValue(prod).ToString().Trim();
                            }
                        }
                    } catch (Exception e) {
                        message = message + " error: " + e.ToString();
                    } finally {
                        key5.Close();
                    }
                }
                // Resetting message here drops any error text from the current-user attempt.
                if (s.Length < 6) {
                    message = "Open HKLM//SOFTWARE\\ObveTia\\LicenseKeys";
                    key5 = Registry.LocalMachine.OpenSubKey("SOFTWARE\\ObveTia\\LicenseKeys", false);
                    if (key5 != null) {
                        try {
                            string[] strNames = key5.GetValueNames();
                            for (int i = 0; i < strNames.Length; i++) {
                                if (strNames[i].ToUpper() == prod.ToUpper()) {
                                    s = key5.GetValue(prod).ToString().Trim();
                                }
                            }
                        } catch (Exception e) {
                            message = message + " error: " + e.ToString();
                        } finally {
                            key5.Close();
                        }
                    }
                }
                // An 8-character code is reported as found; any other length, for example a
                // 7-character one from the user key that skipped the machine key, keeps the lookup
                // text with the code appended.
                if (s.Length == 8) {
                    message = "Found code: " + s;
                }else{
                    message = message + " - got code: " + s;
                }
                return s;
            }catch (Exception e) {
                message = e.Message;
                return "";
            }
        }
        /// <summary>
        /// Tries to create the machine-wide key first; a failure there, such as missing rights, is
        /// swallowed and the current user's key is used instead.
        /// </summary>
        private void WriteLacCode(string strLac, string Prod) {
            RegistryKey key5=null;
            try {
                key5 = Registry.LocalMachine.CreateSubKey("SOFTWARE\\ObveTia\\LicenseKeys");
            } catch { }
            if (key5 == null) { //Prøv at skrive til brugermiljøet
                key5 = Registry.CurrentUser.CreateSubKey("SOFTWARE\\ObveTia\\LicenseKeys");
                if (key5 == null) {
                    MessageBox.Show("Unable to create key in registry!");
                }
            }
            if (key5 != null) {
                try {
                    key5.SetValue(Prod, strLac);
                } catch (Exception ex) {
                    MessageBox.Show(ex.Message);
                } finally {
                    key5.Close();
                }
            }
        }             
    }
}
