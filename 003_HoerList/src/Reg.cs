/*
 * Persists settings as string values under one fixed subkey of HKEY_CURRENT_USER. Reads and
 * existence checks find value names case-insensitively, and registry or conversion errors are
 * swallowed, so callers see false or an empty string instead. GetRegs and PutRegs walk a form's
 * controls recursively through group boxes, panels and tab controls, keying each value as
 * "FormName.ControlName". ComboBox and TextBox text is stored as is, and CheckBox state as "1" or
 * "0". TextBoxes whose name contains "Password" are never saved or restored.
 */
using Microsoft.Win32;
using System;
using System.Windows.Forms;

internal static class Reg
{
    /// <summary>
    /// A missing key, an unmatched name, or an exception all give false.
    /// </summary>
    public static bool RegistryValueExists(string name)
    {
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Branovan A/S\\Proplan GIS", false))
        {
            if (key != null)
            {
                try
                {
                    foreach (string existing in key.GetValueNames())
                    {
                        if (existing.ToUpper() == name.ToUpper()) return true;
                    }
                }
                catch { }
            }
        }
        return false;
    }

    /// <summary>
    /// Relies on RegValueWrite treating a null value as a delete.
    /// </summary>
    public static void RemoveRegistryValue(string name)
    {
        RegValueWrite(name, null);
    }

    /// <summary>
    /// Opens the key writable, creating it if absent. Returns true only after a successful
    /// SetValue, so a delete, or a delete of a missing value that throws and is caught, returns
    /// false.
    /// </summary>
    public static bool RegValueWrite(string name, string value)
    {
        RegistryKey key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Branovan A/S\\Proplan GIS", true);
        if (key == null) key = Registry.CurrentUser.CreateSubKey("SOFTWARE\\Branovan A/S\\Proplan GIS");
        if (key != null)
        {
            try
            {
                if (value == null)
                    key.DeleteValue(name);
                else
                {
                    key.SetValue(name, value); return true;
                }
            }
            catch { }
        }
        return false;
    }

    /// <summary>
    /// Yields an empty string when the key or value is absent. It also yields one when GetValue or
    /// ToString throws, since the catch leaves result unchanged.
    /// </summary>
    public static string RegValueRead(string valueName)
    {
        string result = "";
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Branovan A/S\\Proplan GIS", false))
        {
            if (key != null)
            {
                try
                {
                    foreach (string existing in key.GetValueNames())
                    {
                        if (existing.ToUpper() == valueName.ToUpper())
                        {
                            result = key.GetValue(valueName).ToString();
                            return result;
                        }
                    }
                }
                catch { }
            }
        }
        return result;
    }

    public static string txtLastRun = "LastRun";

    /// <summary>
    /// Compares trimmed item text with the trimmed value and has no break, so the last match wins.
    /// With no match the current selection is left as it is.
    /// </summary>
    public static void CmbSetValue(ComboBox tb, string v)
    {
        for (int i = 0; i < tb.Items.Count; i++)
        {
            if (tb.Items[i].ToString().Trim() == v.Trim())
                tb.SelectedIndex = i;
        }
    }

    /// <summary>
    /// Matches exact types only, so subclasses of these controls are skipped. A stored value that
    /// is missing reads as an empty string, which clears TextBoxes and unchecks CheckBoxes. An
    /// exception stops the remaining controls at this nesting level only, since each recursive call
    /// has its own try.
    /// </summary>
    public static void GetRegs(string frmName, Control.ControlCollection f)
    {
        try
        {
            foreach (Control c in f)
            {
                if (c.GetType() == typeof(GroupBox))
                {
                    GroupBox gb = c as GroupBox;
                    GetRegs(frmName, gb.Controls);
                }
                if (c.GetType() == typeof(Panel))
                {
                    Panel p = c as Panel;
                    GetRegs(frmName, p.Controls);
                }
                if (c.GetType() == typeof(TabControl))
                {
                    TabControl tc = c as TabControl;
                    GetRegs(frmName, tc.Controls);
                }
                if (c.GetType() == typeof(TabPage))
                {
                    TabPage tp = c as TabPage;
                    GetRegs(frmName, tp.Controls);
                }
                if (c.GetType() == typeof(ComboBox))
                {
                    ComboBox tb = c as ComboBox;
                    string v = RegValueRead(frmName + "." + tb.Name);
                    CmbSetValue(tb, v);
                }
                if (c.GetType() == typeof(TextBox))
                {
                    TextBox tb = c as TextBox;
                    if (tb.Name.IndexOf("Password") < 0)
                    {
                        string v = RegValueRead(frmName + "." + tb.Name);
                        tb.Text = v;
                    }
                }
                if (c.GetType() == typeof(CheckBox))
                {
                    CheckBox tb = c as CheckBox;
                    string v = RegValueRead(frmName + "." + tb.Name);
                    if (v == "1") tb.Checked = true; else tb.Checked = false;
                }
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// The form's Name is the key prefix, so forms sharing a Name share saved values.
    /// </summary>
    public static void GetRegs(Form f)
    {
        GetRegs(f.Name, f.Controls);
    }

    /// <summary>
    /// No try here, but RegValueWrite swallows its own errors, so a failed write does not stop the
    /// walk.
    /// </summary>
    public static void PutRegs(string frmName, Control.ControlCollection f)
    {
        foreach (Control c in f)
        {
            string name = "";
            string value = "";
            if (c.GetType() == typeof(GroupBox))
            {
                GroupBox gb = c as GroupBox;
                PutRegs(frmName, gb.Controls);
            }
            if (c.GetType() == typeof(Panel))
            {
                Panel p = c as Panel;
                PutRegs(frmName, p.Controls);
            }
            if (c.GetType() == typeof(TabControl))
            {
                TabControl tc = c as TabControl;
                PutRegs(frmName, tc.Controls);
            }
            if (c.GetType() == typeof(TabPage))
            {
                TabPage tp = c as TabPage;
                PutRegs(frmName, tp.Controls);
            }
            if (c.GetType() == typeof(ComboBox))
            {
                ComboBox tb = c as ComboBox;
                name = frmName + "." + tb.Name;
                value = tb.Text;
            }
            if (c.GetType() == typeof(TextBox))
            {
                TextBox tb = c as TextBox;
                if (tb.Name.IndexOf("Password") < 0)
                {
                    name = frmName + "." + tb.Name;
                    value = tb.Text;
                }
            }
            if (c.GetType() == typeof(CheckBox))
            {
                CheckBox tb = c as CheckBox;
                name = frmName + "." + tb.Name;
                if (tb.Checked) value = "1"; else value = "0";
            }
            // name stays empty for containers, Password TextBoxes and other control types, so
            // nothing is written for them.
            if (name.Length > 0)
            {
                Reg.RegValueWrite(name, value);
            }
        }
    }
    public static void PutRegs(Form f)
    {
        PutRegs(f.Name, f.Controls);
    }
}
