using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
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
    Directory.CreateDirectory (Reports);
    // Export and Import write and read the .reg file here, not in the user's home.
    Environment.SetEnvironmentVariable ("HOMEPATH", Reports);
    Reg.set_sval (KEY, "ConnectString", "DSN=SCCM");
    Reg.set_sval (KEY, "RootDirectory", Reports);
    // A collection query stored by an earlier session, as Add query on All Collections leaves it.
    Reg.set_sval (KEY + @"\All Collections\All Workstations", "incl", "All Workstations");
    Reg.set_dval (KEY + @"\All Collections\All Workstations", "ipar", 1);
    // Another with a detail query, as Add special queries leaves it.
    Reg.set_sval (KEY + @"\All Collections\Servers", "incl", "Servers");
    Reg.set_dval (KEY + @"\All Collections\Servers\#2 Details OperatingSystem", "isql", 2);
    sccmrepo form = new sccmrepo ();
    form.Show ();
    return form;
  }

  public const string WORK = @"SCCM Reporter\All Collections\all workstations";

  // The report file of a tree path: the node's name with .htm, in the folder of its parents.
  public static string Report (string full) {
    int cut = full.LastIndexOf ('\\');
    return Path.Combine (Reports, full.Substring (0, cut).Replace ('\\', '/'), full.Substring (cut + 1) + ".htm");
  }

  // A click on a tree node, as the tree reports it to the form.
  public static void Click (TreeNode node, MouseButtons button) {
    Call ("mtvw_MouseClick", null, new TreeNodeMouseClickEventArgs (node, button, 1, node.Bounds.X + 2, node.Bounds.Y + 2));
  }

  // Runs a call that shows a message box, and answers the box with the button of that text.
  public static void Answer (string button, Action call) {
    using (Timer timer = new Timer { Interval = 300 }) {
      timer.Tick += (s, e) => {
        foreach (Form box in Application.OpenForms.Cast<Form> ().Where (f => f != Form).ToList ())
          foreach (Button b in box.Controls.OfType<Button> ().Where (b => b.Text == button)) b.PerformClick ();
      };
      timer.Start ();
      call ();
    }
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
