using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// Export and Import through REG.EXE, and the ODBC administrator button (the stand-ins in stubs/).
public class ConfigTests {
  private readonly sccmrepo form = Program.Form;
  private readonly string file = Path.Combine (Program.Reports, "SCCM-Reporter.reg");

  [Fact]
  public void Export_writes_the_root_values_and_every_query_key () {
    Program.Call ("ECfg_Click", null, EventArgs.Empty);
    string reg = File.ReadAllText (file);
    string root = "[HKEY_CURRENT_USER\\SOFTWARE\\Dortavan\\SCCM Reporter";
    Assert.StartsWith ("Windows Registry Editor Version 5.00\r\n", reg);
    Assert.Contains (root + "]\r\n", reg);
    Assert.Contains ("\"ConnectString\"=\"DSN=SCCM\"\r\n", reg);
    Assert.Contains (root + "\\all collections]\r\n", reg);
    Assert.Contains ("\"vtyp\"=dword:00000000\r\n", reg);
    Assert.Contains (root + "\\all systems\\all systems diskspace less 5gb]\r\n", reg);
    Assert.Contains ("\"qstr\"=\"" + Program.Get<string[]> ("ESQL")[0] + "\"\r\n", reg);
  }

  [Fact]
  public void Import_sets_the_changed_sql_for_the_next_start () {
    string sql = "SELECT CollectionName FROM Collections ORDER BY CollectionName DESC";
    File.WriteAllText (file, "Windows Registry Editor Version 5.00\r\n\r\n" +
        "[HKEY_CURRENT_USER\\SOFTWARE\\Dortavan\\SCCM Reporter\\custom reports\\imported]\r\n" +
        "\"qstr\"=\"" + sql + "\"\r\n\"vtyp\"=dword:00000000\r\n", Encoding.Unicode);
    // The program's own box asks for a restart: it is answered OK.
    Program.Answer ("OK", () => Program.Call ("ICfg_Click", null, EventArgs.Empty));
    // The next start reads what Mono keeps on disk; a query of its own leaves the others' as seeded.
    string stored = Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.Personal),
        ".mono/registry/CurrentUser/software/dortavan/sccm reporter/custom reports/imported/values.xml");
    Assert.Contains (sql, File.ReadAllText (stored));
  }

  [Fact]
  public void Odbc_button_starts_the_administrator () {
    ToolBar bar = Program.Get<ToolBar> ("mtbr");
    Program.Call ("TBar_Click", bar, new ToolBarButtonClickEventArgs (bar.Buttons[0]));
    // The stand-in shows unixODBC's data sources in a window.
    Process shown = null;
    for (int i = 0; i < 50 && shown == null; i ++) {
      Thread.Sleep (100);
      shown = Process.GetProcesses ().FirstOrDefault (p => p.ProcessName.EndsWith ("xmessage") && File.ReadAllText ("/proc/" + p.Id + "/cmdline").Contains ("[SCCM]"));
    }
    Assert.NotNull (shown);
    shown.Kill ();
  }
}
