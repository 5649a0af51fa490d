using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

// One form for all tests: the program keeps its tree and node lists in static fields.
public static class Program {
  public const string KEY = @"SOFTWARE\Dortavan\SCCM Reporter";
  public static readonly string Reports = Path.Combine (Path.GetTempPath (), "sccmrepo-tests");
  public static readonly CReg Reg = new CReg (2);
  public static readonly sccmrepo Form = Start ();

  // Each run starts as a first start, on the stand-in database, with its own report folder.
  private static sccmrepo Start () {
    Directory.SetCurrentDirectory (AppDomain.CurrentDomain.BaseDirectory);
    Registry.CurrentUser.DeleteSubKeyTree (KEY, false);
    if (Directory.Exists (Reports)) Directory.Delete (Reports, true);
    Reg.set_sval (KEY, "ConnectString", "DSN=SCCM");
    Reg.set_sval (KEY, "RootDirectory", Reports);
    sccmrepo form = new sccmrepo ();
    form.Show ();
    return form;
  }

  public static T Get<T> (string name) {
    return (T)typeof (sccmrepo).GetField (name, BindingFlags.NonPublic | BindingFlags.Static).GetValue (null);
  }

  // Calls a handler or helper of the form as its event would.
  public static object Call (string name, params object[] args) {
    MethodInfo m = typeof (sccmrepo).GetMethod (name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);
    return m.Invoke (m.IsStatic ? null : Form, args);
  }
}
