// Stand-in for Windows' REG.EXE (run through stubs/REG.EXE): the two verbs that ECfg_Click and
// ICfg_Click call, done on the registry that Mono keeps for this user, in the .reg text format of
// Windows' REG.EXE (UTF-16, string and DWORD values).
//   REG.EXE EXPORT "HKCU\<key>" "<file>" /y   writes the key and every subkey below it
//   REG.EXE IMPORT "<file>"                   sets each key and value that the file holds
using System;
using System.IO;
using System.Text;
using Microsoft.Win32;

public class Reg {
  private const string HKCU = "HKEY_CURRENT_USER\\";

  public static int Main (string[] args) {
    try {
      string verb = args.Length > 1 ? args[0].ToUpperInvariant () : "";
      if (verb == "EXPORT" && args.Length > 2) {
        string key = args[1].Substring (args[1].IndexOf ('\\') + 1);
        using (RegistryKey rkey = Registry.CurrentUser.OpenSubKey (key)) {
          if (rkey == null) throw new IOException ("The system was unable to find the specified registry key or value.");
          StringBuilder text = new StringBuilder ("Windows Registry Editor Version 5.00\r\n");
          Export (rkey, HKCU + key, text);
          File.WriteAllText (args[2], text.ToString (), Encoding.Unicode);
        }
      } else if (verb == "IMPORT") {
        RegistryKey rkey = null;
        foreach (string line in File.ReadAllLines (args[1])) {
          if (line.StartsWith ("[" + HKCU) && line.EndsWith ("]"))
            rkey = Registry.CurrentUser.CreateSubKey (line.Substring (HKCU.Length + 1, line.Length - HKCU.Length - 2));
          else if (rkey != null && line.StartsWith ("\"")) {
            int cut = line.IndexOf ("\"=", 1);
            string name = Unescape (line.Substring (1, cut - 1));
            string data = line.Substring (cut + 2);
            if (data.StartsWith ("dword:"))
              rkey.SetValue (name, unchecked ((int)Convert.ToUInt32 (data.Substring (6), 16)), RegistryValueKind.DWord);
            else
              rkey.SetValue (name, Unescape (data.Substring (1, data.Length - 2)), RegistryValueKind.String);
          }
        }
      } else {
        Console.Error.WriteLine ("ERROR: Invalid syntax.");
        return 1;
      }
      Console.WriteLine ("The operation completed successfully.");
      return 0;
    } catch (Exception e) {
      Console.Error.WriteLine ("ERROR: " + e.Message);
      return 1;
    }
  }

  private static void Export (RegistryKey rkey, string path, StringBuilder text) {
    text.Append ("\r\n[" + path + "]\r\n");
    foreach (string name in rkey.GetValueNames ()) {
      object data = rkey.GetValue (name);
      text.Append ("\"" + Escape (name) + "\"=");
      if (rkey.GetValueKind (name) == RegistryValueKind.DWord) text.Append ("dword:" + ((int)data).ToString ("x8") + "\r\n");
      else text.Append ("\"" + Escape (data.ToString ()) + "\"\r\n");
    }
    foreach (string name in rkey.GetSubKeyNames ())
      using (RegistryKey skey = rkey.OpenSubKey (name))
        Export (skey, path + "\\" + name, text);
  }

  private static string Escape (string s) {
    return s.Replace ("\\", "\\\\").Replace ("\"", "\\\"");
  }

  private static string Unescape (string s) {
    StringBuilder text = new StringBuilder ();
    for (int i = 0; i < s.Length; i ++) {
      if (s[i] == '\\' && i + 1 < s.Length) i ++;
      text.Append (s[i]);
    }
    return text.ToString ();
  }
}
