/*
 * Reads and writes Windows registry keys and values under one root hive chosen at construction,
 * with every subkey path taken relative to that hive. Methods that open a subkey do so in a using
 * block, so the key is closed before they return. Failures are printed to the console, and the
 * getters then return a default value. enm_skey collects subkey names into the static sarr, which
 * all instances share.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

public class CReg
{
    public short hive;
    public RegistryKey ROOT;
    public RegistryKey RKEY;
    public RegistryKey SKEY;
    public RegistryKey TKEY;

    public string rval;
    public static List<string> sarr = new List<string>();

    /// <summary>
    /// h 0 selects HKEY_LOCAL_MACHINE, 1 HKEY_USERS and 2 HKEY_CURRENT_USER. Any other value leaves
    /// RKEY null, so every later call ends in its catch block.
    /// </summary>
    public CReg(short h)
    {
        hive = h;
        if (hive == 0) RKEY = Registry.LocalMachine;
        if (hive == 1) RKEY = Registry.Users;
        if (hive == 2) RKEY = Registry.CurrentUser;
    }

    public void new_skey(string skey) {
        try {
            using (RKEY.CreateSubKey(skey)) { }
        } catch(Exception e) {
            Console.WriteLine("CReg::new_skey () " + e.Message);
        }
    }

    /// <summary>
    /// Deletes the key together with all its subkeys; a missing key raises an exception that is
    /// only printed.
    /// </summary>
    public void del_skey(string skey) {
        try {
            RKEY.DeleteSubKeyTree(skey);
        } catch(Exception e) {
            Console.WriteLine("CReg::del_skey () " + e.Message);
        }
    }

    /// <summary>
    /// Appends the names to sarr without clearing it, so repeated calls accumulate names; a missing
    /// key adds nothing.
    /// </summary>
    public void enm_skey(string skey) {
        if (hive == 0) ROOT = Registry.LocalMachine;
        if (hive == 1) ROOT = Registry.Users;
        if (hive == 2) ROOT = Registry.CurrentUser;

        try {
            string[] names;
            using (TKEY = ROOT.OpenSubKey(skey))
            {
                if (TKEY == null) return;
                names = TKEY.GetSubKeyNames();
            }
            foreach (var s in names)
            {
                sarr.Add(s);
            }
        } catch (Exception e)
        {
            Console.WriteLine("CReg::enm_skey () " + skey + " " + e.Message);
        }
    }

    /// <summary>
    /// Returns -1 when the key or value is missing, or when the value is not stored as a 32-bit
    /// number, because the int cast then throws. A stored -1 therefore cannot be told apart from
    /// these cases.
    /// </summary>
    public int get_dval(string skey, string rvar)
    {
        try
        {
            using (SKEY = RKEY.OpenSubKey(skey, false))
            {
                if (SKEY == null) return(-1);
                if (SKEY.GetValue(rvar, null) == null) return (-1);
                return ((int)SKEY.GetValue(rvar));
            }

        } catch (Exception e)
        {
            Console.WriteLine("CReg::get_dval () " + skey + " " + rvar + " " + e.Message);
        }

        return (-1);
    }

    /// <summary>
    /// Returns an empty string for a missing key or value, but null when an exception occurs, for
    /// example when a non-string value fails the cast.
    /// </summary>
    public string get_sval(string skey, string rvar)
    {
        try
        {
            using (SKEY = RKEY.OpenSubKey(skey, false))
            {
                if (SKEY == null) return ("");
                if (SKEY.GetValue(rvar, null) == null) return ("");
                return ((string)SKEY.GetValue(rvar, ""));
            }

        } catch (Exception e)
        {
            Console.WriteLine("CReg::get_sval () " + skey + " " + rvar + " " + e.Message);
        }

        return (null);
    }

    public void set_dval(string skey, string rvar, uint dwrd)
    {
        try
        {
            // CreateSubKey opens the key if it exists and creates it if not.
            using (RegistryKey key = RKEY.CreateSubKey(skey))
            {
                if (key == null) return;
                // Writes the number as a DWORD; set_dval takes a uint while get_dval returns it as
                // an int, so a value above the int range comes back negative.
                key.SetValue(rvar, unchecked((int)dwrd), RegistryValueKind.DWord); // DWord, QWord
            }

        } catch (Exception e)
        {
            Console.WriteLine("CReg::set_dval () " + skey + " " + rvar + " " + dwrd + " " + e.Message);
        }
    }

    /// <summary>
    /// Creates the key path if needed and stores rstr as a REG_SZ string.
    /// </summary>
    public void set_sval(string skey, string rvar, string rstr)
    {
        try
        {
            using (RegistryKey key = RKEY.CreateSubKey(skey))
            {
                if (key == null) return;
                key.SetValue(rvar, rstr, RegistryValueKind.String);
            }

        } catch (Exception e)
        {
            Console.WriteLine("CReg::set_sval () " + skey + " " + rvar + " " + rstr + " " + e.Message);
        }
    }
}
