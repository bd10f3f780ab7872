/*
 * Keeps the state of WinForms controls in an XML document whose `<settings>` root holds one child
 * element per "form.control" key, and finds or creates the file that backs it using the registry,
 * the install folder and a chain of profile folders. `Load` must run first: it chooses the file
 * path, copies a template there if the file is missing, and loads it into the shared static
 * `xSetup`. `GetControls` then pushes stored values into a form's controls. `SetControls` reads
 * them back through `AddValue`, which sets `bChanges` when a value differs. `Save` writes the file
 * only after a successful `Load` and only when something changed. Registry helpers read and write
 * string values under the product's key, and a separate dictionary holds values that are never
 * written to disk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using System.Reflection;
using System.Data;
using System.Xml.Linq;
using System.IO;

namespace HoerList
{
    #region ComboboxItem
    /// <summary>
    /// Pairs a display string with an arbitrary payload for use as a ComboBox item. Because
    /// `ToString` returns `Text`, the ComboBox shows `Text`, `CmbSetValue` matches against it, and
    /// `SetControls` stores the combo's `Text` rather than `Value`.
    /// </summary>
    public class ComboboxItem
    {
        public string Text { get; set; }
        public object Value { get; set; }

        public override string ToString()
        {
            return Text;
        }
    }
    #endregion
}

namespace Setup
{
    #region Settings - Løsning der arbejder mod en xml template - typisk program_setup.xml

    public class Settings
    {
        #region Kontrol og forms handling
        /// <summary>
        /// Single in-memory settings document shared by every form. `Load` fills it from disk,
        /// `AddValue` and `GetValue` read and edit it, and the `Save` overloads and `SaveAs` write
        /// it out.
        /// </summary>
        public static XmlDocument xSetup = new XmlDocument();
        /// <summary>
        /// Process-lifetime values that are never written to the XML file; see `AddRuntimeValue`
        /// and `GetRuntimeValue`.
        /// </summary>
        public static Dictionary<string, string> runtimeSettings = new Dictionary<string, string>();
        /// <summary>
        /// During `Load` this first holds a candidate folder and then the full file path; the
        /// `Save` overloads write to it.
        /// </summary>
        public static string path = "";
        /// <summary>
        /// Set only when `Load` reaches its final step without throwing. Until then `Save` refuses
        /// to write, so an empty document cannot overwrite a real file.
        /// </summary>
        static bool bLoadOK = false;
        /// <summary>
        /// Dirty flag, set by `AddValue` when a stored value actually changes or the root has to be
        /// created, and cleared after each successful save.
        /// </summary>
        static bool bChanges = false;
        public static string fullpath = "";
        public static string folder = "";
        public static string InstallFolder = "";
        public static string certFile = "";
        public static string certKode = "";
        /// <summary>
        /// When true, error message boxes from the registry writers, `Load` and `Save` are
        /// suppressed so unattended runs do not block.
        /// </summary>
        public static bool batchMode = false;
        /// <summary>
        /// Selects the first item whose trimmed `ToString()` equals the trimmed `v`. For data-bound
        /// items (`DataRowView`) it also compares the row's first column. For example, with items
        /// "A", " B " and `v` "B", index 1 is selected and true is returned. If nothing matches,
        /// the current selection is left as it was and false is returned.
        /// </summary>
        public static bool CmbSetValue(ComboBox c, string v)
        {
            for (int i = 0; i < c.Items.Count; i++)
            {
                if (c.Items[i].ToString().Trim() == v.Trim())
                {
                    c.SelectedIndex = i;
                    return true;
                }
                if (c.Items[i] is DataRowView)
                {
                    DataRowView d = c.Items[i] as DataRowView;
                    if (d.Row[0].ToString().Trim() == v.Trim())
                    {
                        c.SelectedIndex = i;
                        return true;
                    }
                }
            }
            return false;
        }
      
        /// <summary>
        /// Recursively walks a control tree and loads each supported control from the key `frmName
        /// + "." + control.Name`. Types are compared exactly with `GetType() ==`, so a class
        /// derived from `TextBox` or `Panel` is neither filled nor descended into. A `TabControl`'s
        /// children are its `TabPage`s, which are then walked in turn.
        /// </summary>
        public static void GetControls(string frmName, Control.ControlCollection f)
        {
            foreach (var ctrl in f)
            {
                if (ctrl.GetType() == typeof(GroupBox))
                {
                    GroupBox gp = ctrl as GroupBox;
                    GetControls(frmName, gp.Controls);
                }
                if (ctrl.GetType() == typeof(Panel))
                {
                    Panel ps = ctrl as Panel;
                    GetControls(frmName, ps.Controls);
                }
                if (ctrl.GetType() == typeof(TabControl))
                {
                    TabControl tc = ctrl as TabControl;
                    GetControls(frmName, tc.Controls);
                }
                if (ctrl.GetType() == typeof(TabPage))
                {
                    TabPage tp = ctrl as TabPage;
                    GetControls(frmName, tp.Controls);
                }
                if (ctrl.GetType() == typeof(ComboBox))
                {
                    ComboBox c = ctrl as ComboBox;
                    // A missing key gives "", which matches no item unless one has empty text, so
                    // the combo keeps its current selection.
                    string value = GetValue(frmName + "." + c.Name);
                    CmbSetValue(c, value);
                }
                if (ctrl.GetType() == typeof(CheckedListBox))
                {
                    CheckedListBox c = ctrl as CheckedListBox;
                    string value = GetValue(frmName + "." + c.Name);
                    // The stored value is a ";"-separated list of item texts, as written by
                    // `SetControls`. For example, "A;C" checks items "A" and "C". Items not in the
                    // list are not unchecked, so any check state already present is kept.
                    List<string> l = value.Split(';').ToList();
                    for (int i = 0; i < c.Items.Count; i++)
                    {
                        if (l.IndexOf(c.Items[i].ToString()) >= 0)
                        {
                            c.SetItemCheckState(i, CheckState.Checked);
                        }
                    }
                    c.Text = value;
                }
                if (ctrl.GetType() == typeof(TextBox))
                {
                    TextBox c = ctrl as TextBox;
                    string value = GetValue(frmName + "." + c.Name);
                    c.Text = value;
                }
                if (ctrl.GetType() == typeof(CheckBox))
                {
                    CheckBox c = ctrl as CheckBox;
                    string value = GetValue(frmName + "." + c.Name);
                    // Only the exact string "1" checks the box. "0", "" (missing key) or any other
                    // text clears it, which mirrors the "1"/"0" that `SetControls` writes.
                    if (value == "1")
                    {
                        c.Checked = true;
                    }
                    else
                    {
                        c.Checked = false;
                    }
                }
            }
        }
        /// <summary>
        /// Inverse of `GetControls`: walks the same control tree and writes each supported
        /// control's current value with `AddValue` under `frmName + "." + control.Name`. This only
        /// changes `xSetup`; a `Save` call is still needed to reach disk.
        /// </summary>
        public static void SetControls(string frmName, Control.ControlCollection f)
        {
            foreach (var ctrl in f)
            {
                // Reset for every control so that containers, which only recurse, leave `name`
                // empty and are skipped by the length check at the end.
                string name = "";
                string value = "";
                if (ctrl.GetType() == typeof(GroupBox))
                {
                    GroupBox gp = ctrl as GroupBox;
                    SetControls(frmName, gp.Controls);
                }
                if (ctrl.GetType() == typeof(Panel))
                {
                    Panel ps = ctrl as Panel;
                    SetControls(frmName, ps.Controls);
                }
                if (ctrl.GetType() == typeof(TabControl))
                {
                    TabControl tc = ctrl as TabControl;
                    SetControls(frmName, tc.Controls);
                }
                if (ctrl.GetType() == typeof(TabPage))
                {
                    TabPage tp = ctrl as TabPage;
                    SetControls(frmName, tp.Controls);
                }
                if (ctrl.GetType() == typeof(ComboBox))
                {
                    ComboBox c = ctrl as ComboBox;
                    name = frmName + "." + c.Name;
                    value = c.Text;
                }
                if (ctrl.GetType() == typeof(CheckedListBox))
                {
                    CheckedListBox c = ctrl as CheckedListBox;
                    name = frmName + "." + c.Name;
                    string v = "";
                    // Joins checked item texts with ";" and removes the trailing one. For example,
                    // checked "A" and "C" give "A;C;", which becomes "A;C". With nothing checked
                    // the value is "".
                    foreach (var cv in c.CheckedItems)
                    {
                        v = v + cv.ToString() + ";";
                    }
                    value = v.TrimEnd(';');
                }
                if (ctrl.GetType() == typeof(TextBox))
                {
                    TextBox c = ctrl as TextBox;
                    name = frmName + "." + c.Name;
                    value = c.Text;
                }
                if (ctrl.GetType() == typeof(CheckBox))
                {
                    CheckBox c = ctrl as CheckBox;
                    name = frmName + "." + c.Name;
                    if (c.Checked)
                    {
                        value = "1";
                    }
                    else
                    {
                        value = "0";
                    }
                }
                // Only controls handled above set `name`; for unsupported types and containers
                // nothing is stored.
                if (name.Length > 0)
                {
                    AddValue(name, value);
                }
            }
        }
        #endregion

        #region Read/Write ind i NEW registry
        /// <summary>
        ///  Read registry
        /// </summary>
        public static string ReadRegValue(string ProductName, string valueName)
        {
            // Looks in the current-user hive first and falls back to the local-machine hive only
            // when the first lookup produced "". A per-user value therefore overrides a
            // machine-wide one, and "" is returned when the value exists in neither.
            string value = "";
            RegistryKey RegKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\ObveTia\\" + ProductName, false);
            if (RegKey != null)
            {
                try
                {
                    // Value names are matched without regard to case by comparing upper-cased
                    // strings. The key is closed in `finally` even if reading throws, but the
                    // exception itself still propagates to the caller.
                    foreach (string s in RegKey.GetValueNames())
                    {
                        if (s.ToUpper() == valueName.ToUpper())
                            value = RegKey.GetValue(valueName).ToString();
                    }
                }
                finally
                {
                    RegKey.Close();
                }
            }
            if (value == "")
            {
                RegKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\ObveTia\\" + ProductName, false);
                if (RegKey != null)
                {
                    try
                    {
                        foreach (string s in RegKey.GetValueNames())
                        {
                            if (s.ToUpper() == valueName.ToUpper())
                                value = RegKey.GetValue(valueName).ToString();
                        }
                    }
                    finally
                    {
                        RegKey.Close();
                    }
                }
            }
            return value;
        }
        /// <summary>
        /// Writes to the local-machine hive, creating the product key if it is missing. Every
        /// failure, including opening, creating or writing the key, is reported only as false and
        /// shows no message, whatever `batchMode` is.
        /// </summary>
        public static bool WriteRegValueAllUsers(string ProductName, string valueName, string value)
        {
            RegistryKey RegKey = null;
            try
            {
                RegKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\ObveTia\\" + ProductName, true);
                if (RegKey == null)
                    RegKey = Registry.LocalMachine.CreateSubKey("SOFTWARE\\ObveTia\\" + ProductName);
            }
            catch (Exception)
            {
                return false;
            }
            if (RegKey == null)
            {
                return false;
            }
            if (RegKey != null)
            {
                try
                {
                    RegKey.SetValue(valueName, value);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
                finally
                {
                    RegKey.Close();
                }
            }
            return true;
        }
        /// <summary>
        /// Same flow as `WriteRegValueAllUsers`, but on the current-user hive. Unless `batchMode`
        /// is set, it shows a message box before returning false. `Load` uses it to remember a
        /// folder picked in its dialog.
        /// </summary>
        public static bool WriteRegValue(string ProductName, string valueName, string value)
        {
            RegistryKey RegKey = null;
            try
            {
                // Minépå prover current user ..
                RegKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\ObveTia\\" + ProductName, true);
                if (RegKey == null)
                    RegKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\ObveTia\\" + ProductName);
            }
            catch (Exception ex)
            {
                if (!batchMode)
                    MessageBox.Show("FEJL ved gem i registry: " + ex.Message);
                return false;
            }
            if (RegKey == null)
            {
                if (!batchMode)
                    MessageBox.Show("Kan ikke oprette registry nøgle!");
                return false;
            }
            if (RegKey != null)
            {
                try
                {
                    RegKey.SetValue(valueName, value);
                    return true;
                }
                catch (Exception ex)
                {
                    if (!batchMode)
                        MessageBox.Show(ex.Message);
                    return false;
                }
                finally
                {
                    RegKey.Close();
                }
            }
            return true;
        }
        #endregion

        #region load/Save Settings (load fra HKLM, write til HKLM / HKLU )
        /// <summary>
        /// Resolves the settings file and loads it into `xSetup`. An existing, writable `fileName`
        /// is used directly. Otherwise a folder is searched for in this order: registry, install
        /// folder, ALLUSERSPROFILE, USERPROFILE, LOCALAPPDATA and finally a folder dialog. The file
        /// name comes from `fileName` or from the assembly name. Any exception is swallowed; if it
        /// happens before the last step, `bLoadOK` stays false and saving is disabled.
        /// </summary>
        public static void Load(string fileName)
        {
            try
            {
                AssemblyProductAttribute myProduct = (AssemblyProductAttribute)AssemblyProductAttribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyProductAttribute));
                // For example, an assembly in "C:\src\App\bin\Debug" gives that folder. The checks
                // below strip one trailing segment when the path contains "\debug" or "\release",
                // giving "C:\src\App\bin", so template files next to the build output's parent are
                // found.
                InstallFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (File.Exists(fileName))
                {
                    path = fileName;
                    folder = Directory.GetParent(path)?.ToString() ?? "";
                    // `CheckFolderAccess` clears `folder` when the file's folder is not writable.
                    // In that case `path` is reset too, and the registry search below runs as if
                    // no file had been given.
                    if (!CheckFolderAccess(ref folder))
                        path = "";
                }
                if (InstallFolder.ToLower().IndexOf("\\debug") > 0)
                    InstallFolder = Path.GetDirectoryName(InstallFolder);
                if (InstallFolder.ToLower().IndexOf("\\release") > 0)
                    InstallFolder = Path.GetDirectoryName(InstallFolder);
                if (path == "")
                {
                    // Lav nu en ny xml fil, som varetager indstillingerne ..
                    try
                    {
                        // Først check LocalMachine - hvis programmet er installeret (setup.exe) .. der er værdien.
                        var rl = Microsoft.Win32.Registry.LocalMachine;
                        if (rl != null)
                        {
                            RegistryKey ar = rl.OpenSubKey("SOFTWARE\\ObveTia\\" + myProduct.Product + "\\", false);
                            if (ar != null)
                            {
                                // The "Settings" value may name either a folder or a file. The
                                // second argument of `GetValue` makes a missing value come back as
                                // "" instead of null.
                                path = ar.GetValue("Settings", "").ToString();
                                ar.Close();
                            }
                        }
                        if (path == "")
                        {
                            // Check for produktets eget navn ..
                            var ru = Microsoft.Win32.Registry.CurrentUser;
                            if (ru != null)
                            {
                                RegistryKey ar = ru.OpenSubKey("SOFTWARE\\ObveTia\\" + myProduct.Product + "\\", false);
                                if (ar != null)
                                {
                                    path = ar.GetValue("Settings", "").ToString();
                                    ar.Close();
                                }
                                if (path == "")
                                {
                                    // Nu check for ObveTia ..
                                    ar = ru.OpenSubKey("SOFTWARE\\ObveTia\\", false);
                                    if (ar != null)
                                    {
                                        path = ar.GetValue("Settings", "").ToString();
                                        ar.Close();
                                    }
                                }
                            }
                        }
                        // Environment variables in the registry value are expanded. For example, a
                        // value "%APPDATA%\x\my.xml" becomes an absolute path. If it names an
                        // existing file, that file's base name replaces `fileName` and its folder
                        // becomes `path`.
                        if (path != "")
                        {
                            path = Environment.ExpandEnvironmentVariables(path);
                            if (File.Exists(path))
                            {
                                fileName = Path.GetFileNameWithoutExtension(path);
                                path = Path.GetDirectoryName(path) ?? "";
                                CheckFolderAccess(ref path);
                            }
                            // A configured folder that does not exist yet is created. If it still
                            // cannot be found afterwards, `path` is cleared so the fallback
                            // folders below are tried.
                            if (!Directory.Exists(path))
                            {
                                Directory.CreateDirectory(path);
                                if (!Directory.Exists(path))
                                {
                                    if (!batchMode)
                                        MessageBox.Show("Settings folder findes ikke: " + path, @"HKLM:\SOFTWARE\ObveTia\Settings");
                                    path = "";
                                }
                            }
                        }
                    }
                    catch
                    {
                        path = "";

                    }
                    // Hvis vi ikke fandt noget i registry, så find det på et fornuftigt sted ..
                    if (path == "")
                        path = InstallFolder;
                    // `CheckFolderAccess` empties `path` when the folder cannot be written. Each
                    // fallback below runs only when every earlier step left `path` empty.
                    CheckFolderAccess(ref path);
                    // USERPROFILE er IKKE altid skrivbar ..
                    if (path == "")
                    {
                        path = Environment.GetEnvironmentVariable("ALLUSERSPROFILE") ?? "";
                        try
                        {
                            // Write access is tested on the profile folder itself, and only then
                            // is the sub-folder appended and created. Any exception while creating
                            // it empties `path`, which moves on to the next candidate.
                            if (CheckFolderAccess(ref path))
                            {
                                path = path + "\\ObveTia";
                                if (!Directory.Exists(path))
                                    Directory.CreateDirectory(path);
                            }
                        }
                        catch
                        {
                            path = "";
                        }
                    }
                    // USERPROFILE er IKKE altid skrivbar ..
                    if (path == "")
                    {
                        path = Environment.GetEnvironmentVariable("USERPROFILE") ?? "";
                        try
                        {
                            if (CheckFolderAccess(ref path))
                            {
                                path = path + "\\ObveTia";
                                if (!Directory.Exists(path))
                                    Directory.CreateDirectory(path);
                            }
                        }
                        catch
                        {
                            path = "";
                        }
                    }
                    if (path == "")
                    {
                        path = Environment.GetEnvironmentVariable("LOCALAPPDATA") ?? "";
                        try
                        {
                            if (CheckFolderAccess(ref path))
                            {
                                path = path + "\\ObveTia";
                                if (!Directory.Exists(path))
                                    Directory.CreateDirectory(path);
                            }
                        }
                        catch
                        {
                            path = "";
                        }
                    }
                    // Hvis der ikke findes en path, så find en ..
                    if (path != "")
                    {
                        if (!Directory.Exists(path))
                            Directory.CreateDirectory(path);
                    }
                    else
                    {
                        // Last resort when no writable folder was found. A chosen folder is also
                        // stored in the current-user "Settings" value, which this same search
                        // reads on later runs. If the dialog is cancelled, `path` stays "".
                        FolderBrowserDialog fb = new FolderBrowserDialog();
                        fb.Description = "Vælg placering til opsætning";
                        if (fb.ShowDialog() == DialogResult.OK)
                        {
                            path = fb.SelectedPath;
                            WriteRegValue(myProduct.Product, "Settings", path);
                        }

                    }
                    folder = path;
                    // Builds the file path. With an empty `fileName` the assembly name plus
                    // "_setup.xml" is used, for example "HoerList_setup.xml". Otherwise `fileName`
                    // plus ".xml" is used.
                    if (fileName == "")
                        path = path + "/" + Assembly.GetExecutingAssembly().GetName().Name.ToString() + "_setup.xml";
                    else
                        path = path + "\\" + fileName + ".xml";
                    try
                    {
                        // A missing settings file is seeded by copying a template of the same
                        // name, searched for in the install folder and then in the
                        // ALLUSERSPROFILE, USERPROFILE and LOCALAPPDATA sub-folders. Copy failures
                        // are ignored, and the file is then simply left absent.
                        if (!File.Exists(path))
                        {
                            string SourceSetup = "";
                            if (fileName == "")
                                SourceSetup = InstallFolder + "\\" + Assembly.GetExecutingAssembly().GetName().Name.ToString() + "_setup.xml";
                            else
                                SourceSetup = InstallFolder + "\\" + fileName + ".xml";
                            if (File.Exists(SourceSetup))
                            {
                                File.Copy(SourceSetup, path);
                            }
                            else
                            {
                                SourceSetup = Environment.GetEnvironmentVariable("ALLUSERSPROFILE") + "\\ObveTia";
                                SourceSetup += "\\" + fileName + ".xml";
                                if (File.Exists(SourceSetup))
                                {
                                    File.Copy(SourceSetup, path);
                                }
                                else
                                {
                                    SourceSetup = Environment.GetEnvironmentVariable("USERPROFILE") + "\\ObveTia";
                                    SourceSetup += "\\" + fileName + ".xml";
                                    if (File.Exists(SourceSetup))
                                    {
                                        File.Copy(SourceSetup, path);
                                    }
                                    else
                                    {
                                        SourceSetup = Environment.GetEnvironmentVariable("LOCALAPPDATA") + "\\ObveTia";
                                        SourceSetup += "\\" + fileName + ".xml";
                                        if (File.Exists(SourceSetup))
                                        {
                                            File.Copy(SourceSetup, path);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }

                // Set before the file load so that saving is enabled even when no file exists yet.
                // In that case `xSetup` stays as it was, and the first `AddValue` creates the
                // `<settings>` root that `Save` later writes to `path`.
                bLoadOK = true;
                if (File.Exists(path))
                    xSetup.Load(path);
                fullpath = path;
                folder = Path.GetDirectoryName(path);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Writes only after a successful `Load` and only when `AddValue` has recorded a change, so
        /// repeated calls without edits do not touch the file. Errors are shown unless `batchMode`
        /// is set, and `bChanges` then stays set.
        /// </summary>
        public static void Save()
        {
            try
            {
                if (bLoadOK && bChanges)
                {
                    xSetup.Save(path);
                    bChanges = false;
                }
            }
            catch (Exception ex)
            {
                if (!batchMode)
                    MessageBox.Show("FEJL ved save (" + path + ") \n" + ex.Message);
            }
        }
        /// <summary>
        /// Like `Save()`, but `force` writes the document even when nothing is recorded as changed.
        /// It still requires a prior successful `Load`.
        /// </summary>
        public static void Save(bool force)
        {
            try
            {
                if (bLoadOK)
                {
                    if (bChanges || force)
                    {
                        xSetup.Save(path);
                        bChanges = false;
                    }
                }
            }
            catch (Exception ex)
            {
                if (!batchMode)
                    MessageBox.Show("FEJL ved save (" + path + ") \n" + ex.Message);
            }
        }
        /// <summary>
        /// Writes the document to another file and repoints `path` and `fullpath` there, so later
        /// `Save` calls go to the new file. It does not require `bLoadOK`, leaves `bChanges`
        /// unchanged and ignores every error silently.
        /// </summary>
        public static void SaveAs(string fil)
        {
            try
            {
                xSetup.Save(fil);
                fullpath = path = fil;
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Runtime value (Dictionary)
        /// <summary>
        /// Returns "" for unknown names, the same empty result `GetValue` gives for a missing XML
        /// entry.
        /// </summary>
        public static string GetRuntimeValue(string name)
        {
            if (runtimeSettings.ContainsKey(name))
            {
                return runtimeSettings[name];
            }
            return "";
        }
        /// <summary>
        /// Last write wins: an existing entry is removed before the new one is added. Exceptions,
        /// for example from a null name, are swallowed.
        /// </summary>
        public static void AddRuntimeValue(string name, string value)
        {
            try
            {
                if (runtimeSettings.ContainsKey(name))
                {
                    runtimeSettings.Remove(name);
                }
                runtimeSettings.Add(name, value);
            }
            catch
            {
            }
        }
        #endregion

        #region Add/Get Value (xml fil)
        /// <summary>
        /// Turns a setting key into an XML element name. The key is upper-cased, which makes keys
        /// case-insensitive, then trimmed. Space, backslash, colon, parentheses, '#', '@', '&amp;',
        /// '%' and U+0098 each become '_', and the listed two-character sequences are replaced by
        /// the single letters shown. Any character still invalid in an XML name is then escaped by
        /// `XmlConvert.EncodeName`. For example, "frmMain.txt Name" becomes "FRMMAIN.TXT_NAME"; the
        /// dot is kept because it is valid in element names.
        /// </summary>
        private static string FixName(string Name)
        {
            return XmlConvert.EncodeName(Name.ToUpper()
                .Trim()
                .Replace(' ', '_')
                .Replace('\\', '_')
                .Replace(':', '_')
                .Replace("(", "_")
                .Replace(")", "_")
                .Replace('#', '_')
                .Replace('\u0098', '_')
                .Replace("Ã¦", "æ")
                .Replace("Ã¸", "ø")
                .Replace("Ã¥", "å")
                .Replace("Ã†", "Æ")
                .Replace("Ã˜", "Ø")
                .Replace("Ã…", "Å")
                .Replace("@", "_")
                .Replace("&", "_")
                .Replace("%", "_")
                );
        }
        /// <summary>
        /// Stores `value` as the inner text of the element named by the key, creating the element
        /// under `/settings` when it is missing. `GetValue` applies the same name rules, so both
        /// resolve a key to the same element.
        /// </summary>
        public static void AddValue(string name, string value)
        {
            string n = FixName(name);
            if (Char.IsNumber(n[0]))
            {
                n = "_" + n;
            }
            while (n.Substring(0, 1) == "-" && n.Length > 0)
            {
                n = n.Substring(1);
            }
            XmlNode xm = xSetup.SelectSingleNode("/settings");
            // With no `<settings>` root, for example before any file has been loaded, the document
            // is replaced by an empty settings document, and this counts as a change.
            if (xm == null)
            {
                bChanges = true;
                xSetup.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?><settings></settings>");
                xm = xSetup.SelectSingleNode("settings");
            }
            if (xm != null)
            {
                XmlNode xm2 = xm.SelectSingleNode(n);
                if (xm2 == null)
                    xm2 = xm.AppendChild(xm.OwnerDocument.CreateElement(n));
                // `bChanges` is set only when the text really differs, so `Save()` skips writing
                // when a form is saved back unchanged.
                if (xm2.InnerText != value)
                {
                    bChanges = true;
                }
                xm2.InnerText = value;
            }
        }
        /// <summary>
        /// Falls back to `defaultValue` whenever the stored text is not a valid `Int32`. For
        /// example, "42" gives 42, while "", "4.2" or "abc" give `defaultValue`.
        /// </summary>
        public static int GetIntValue(string name, int defaultValue)
        {
            int i = defaultValue;
            string v = GetValue(name);
            if (Int32.TryParse(v, out i))
            {
                return i;
            }
            return defaultValue;
        }
        /// <summary>
        /// Returns the inner text of the matching element, or "" when there is no
        /// `&lt;settings&gt;` root or no such element. Callers therefore cannot tell a missing key
        /// from an empty one.
        /// </summary>
        public static string GetValue(string name)
        {
            XmlNode xm = xSetup.SelectSingleNode("/settings");
            if (xm != null)
            {
                string n = FixName(name);
                if (Char.IsNumber(n[0]))
                {
                    n = "_" + n;
                }
                while (n.Substring(0, 1) == "-" && n.Length > 0)
                {
                    n = n.Substring(1);
                }
                // The encoded name is used as a relative XPath step, which finds the first direct
                // child of `<settings>` with that element name.
                XmlNode xm2 = xm.SelectSingleNode(n);
                if (xm2 != null)
                    return xm2.InnerText;
            }
            return "";
        }
        /// <summary>
        /// Tests write access by creating "Access.txt" in the folder with a one-byte buffer and
        /// `DeleteOnClose`, so the probe file is removed when the stream is disposed. On any
        /// failure it sets the caller's `path` to "" and returns false; `Load`'s fallback chain
        /// relies on that cleared path to move to the next candidate folder.
        /// </summary>
        public static bool CheckFolderAccess(ref string path)
        {
            try
            {
                using (var fs = System.IO.File.Create(
                    System.IO.Path.Combine(
                        path, 
                        "Access.txt"
                    ),
                    1,
                    System.IO.FileOptions.DeleteOnClose)
                )
                    return true;
            }
            catch
            {
                path = "";
                return false;
            }
        }
        #endregion

    }
    #endregion
}
