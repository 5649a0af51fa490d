/*
 * Drives the handlers of the one shared form with Program.Click and Program.Call, then checks the
 * registry keys, report files and tree nodes they leave behind. The tests share state: they reuse
 * the seeded All Collections queries, the Custom Reports category at root.Nodes[11], and the _full
 * and _name values that a collection click stores. The settings test puts the connect string and
 * the report folder back at its end, so later tests still reach the seeded database and write
 * under Program.Reports. Handlers that end the program run through Exits, and handlers that raise
 * a message box run through Program.Answer.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

// The query jobs: settings, add, edit, delete, refresh, help, exit and /demo.
public class QueryTests {
  private readonly sccmrepo form = Program.Form;
  private readonly TreeNode root = Program.Get<TreeView> ("mtvw").Nodes[0];
  private readonly TextBox[] ed = Program.Get<TextBox[]> ("ed");

  // Runs a call that ends the program, and keeps the shared form open; gives how it was asked to close.
  private CloseReason Exits (string call) {
    CloseReason asked = CloseReason.None;
    // The handler records the reason and cancels the close, so the shared form stays open for
    // later tests. CloseReason.None then means no close was asked for.
    FormClosingEventHandler stay = (s, e) => { asked = e.CloseReason; e.Cancel = true; };
    form.FormClosing += stay;
    // The handler is removed in finally, even if the call throws, so later closes are not
    // cancelled too.
    try { Program.Call (call, null, EventArgs.Empty); } finally { form.FormClosing -= stay; }
    return asked;
  }

  /// <summary>
  /// Follows a user's steps: a right click selects the category, cmnu_Add opens the fields, the
  /// name goes into ed[1] and the SQL into ed[3], and bnOK_Click stores them. When the handler
  /// refuses with a box, callers wrap this in Program.Answer.
  /// </summary>
  private void Add (TreeNode category, string name, string sql) {
    Program.Click (category, MouseButtons.Right);
    Program.Call ("cmnu_Add", null, EventArgs.Empty);
    ed[1].Text = name;
    ed[3].Text = sql;
    Program.Call ("bnOK_Click", null, EventArgs.Empty);
  }

  [Fact]
  public void Settings_store_the_connection_and_exit_or_only_the_folder () {
    Program.Click (root, MouseButtons.Right);
    // The first three boxes show an empty DB value, then the connect string and report folder
    // seeded by Program.Start.
    Assert.Equal (new[] { "", "DSN=SCCM", Program.Reports }, ed.Take (3).Select (t => t.Text));
    ed[0].Text = "CM_P01";
    ed[1].Text = "DSN=SCCM;Timeout=5";
    // A changed connection is stored under DB and ConnectString, and the program is then asked to
    // exit.
    Assert.Equal (CloseReason.ApplicationExitCall, Exits ("bnOK_Click"));
    Assert.Equal ("CM_P01", Program.Reg.get_sval (Program.KEY, "DB"));
    Assert.Equal ("DSN=SCCM;Timeout=5", Program.Reg.get_sval (Program.KEY, "ConnectString"));

    string folder = Path.Combine (Program.Reports, "other");
    Program.Click (root, MouseButtons.Right);
    // An empty connect string with a new folder stores only RootDirectory and updates RDIR without
    // exiting; the stored ConnectString stays as it was.
    ed[1].Text = "";
    ed[2].Text = folder;
    Assert.Equal (CloseReason.None, Exits ("bnOK_Click"));
    Assert.Equal (folder, Program.Reg.get_sval (Program.KEY, "RootDirectory"));
    Assert.Equal (folder, Program.Get<string> ("RDIR"));
    Assert.Equal ("DSN=SCCM;Timeout=5", Program.Reg.get_sval (Program.KEY, "ConnectString"));

    // Puts the report folder and the original connect string back, so later tests write under
    // Program.Reports and use the seeded data source.
    Program.Click (root, MouseButtons.Right);
    ed[1].Text = "";
    ed[2].Text = Program.Reports;
    Program.Call ("bnOK_Click", null, EventArgs.Empty);
    Program.Reg.set_sval (Program.KEY, "ConnectString", "DSN=SCCM");
  }

  [Fact]
  public void Add_query_on_a_category_stores_name_sql_and_view_once () {
    // The collection list, once shown for All Collections, must not stay for another category.
    Program.Click (root.Nodes[1], MouseButtons.Right);
    // Add on All Collections shows the collection list, so the second Add, on Custom Reports, must
    // hide it again.
    Program.Call ("cmnu_Add", null, EventArgs.Empty);
    TreeNode custom = root.Nodes[11];
    Program.Click (custom, MouseButtons.Right);
    Program.Call ("cmnu_Add", null, EventArgs.Empty);
    Assert.False (Program.Get<ListView> ("mlvw").Visible);
    Program.Get<RadioButton[]> ("rb")[0].Checked = true;
    ed[1].Text = "Big Disks";
    // The line break and double space are expected to collapse to single spaces in the stored
    // qstr.
    ed[3].Text = "SELECT Name0\r\nFROM  v_R_System";
    Program.Call ("bnOK_Click", null, EventArgs.Empty);
    string key = Program.KEY + @"\Custom Reports\Big Disks";
    Assert.Equal ("SELECT Name0 FROM v_R_System", Program.Reg.get_sval (key, "qstr"));
    Assert.Equal (0, Program.Reg.get_dval (key, "vtyp"));
    // This query is stored with ipar -1, while the seeded collection queries, and those added
    // under All Collections, carry 1.
    Assert.Equal (-1, Program.Reg.get_dval (key, "ipar"));

    // A name that exists, and an empty name, are refused.
    Program.Answer ("OK", () => Add (custom, "Big Disks", "SELECT 1"));
    Program.Answer ("OK", () => Add (custom, "", "SELECT 1"));
    Assert.Equal (new[] { "Big Disks" }, custom.Nodes.Cast<TreeNode> ().Select (n => n.Text));
    Assert.Equal ("SELECT Name0 FROM v_R_System", Program.Reg.get_sval (key, "qstr"));
  }

  [Fact]
  public void Edit_query_shows_the_stored_sql_laid_out_or_the_checked_collections () {
    Program.Click (root.Nodes[1], MouseButtons.Right);
    Program.Call ("cmnu_Edt", null, EventArgs.Empty);
    // cmnu_Edt acts on the All Collections node right-clicked above. Its stored SQL comes back
    // with each keyword on its own line and each body indented by one space.
    Assert.Equal ("SELECT\r\n CollectionName \r\nFROM\r\n Collections \r\nORDER BY\r\n CollectionName", ed[3].Text);
    Assert.True (Program.Get<RadioButton[]> ("rb")[0].Checked);

    // A collection node runs its report when clicked, so its selection is stored as the click stores it.
    Program.Reg.set_sval (Program.KEY, "_full", Program.WORK);
    Program.Reg.set_sval (Program.KEY, "_name", "all workstations");
    Program.Call ("cmnu_Edt", null, EventArgs.Empty);
    ListView list = Program.Get<ListView> ("mlvw");
    Assert.True (list.Visible);
    Assert.Equal ("All Workstations", ed[3].Text);
    Assert.Equal (new[] { "All Workstations" }, list.CheckedItems.Cast<ListViewItem> ().Select (i => i.Text));
  }

  [Fact]
  public void Delete_query_removes_key_report_and_node () {
    TreeNode custom = root.Nodes[11];
    Add (custom, "Old Query", "SELECT Name0 FROM v_R_System");
    TreeNode node = custom.Nodes.Cast<TreeNode> ().First (n => n.Text == "Old Query");
    // Program.Report maps the node's path to Old Query.htm inside the folders of its parents, the
    // root node's and then Custom Reports. get_sql_res writes that file first, so the delete has a
    // report to remove.
    string report = Program.Report (node.FullPath);
    form.get_sql_res (node.FullPath, node.Text, 2);
    Assert.True (File.Exists (report));
    Program.Click (node, MouseButtons.Right);
    // cmnu_Del asks for confirmation in a box, which is answered OK.
    Program.Answer ("OK", () => Program.Call ("cmnu_Del", null, EventArgs.Empty));
    Assert.Null (Registry.CurrentUser.OpenSubKey (Program.KEY + @"\Custom Reports\Old Query"));
    Assert.False (File.Exists (report));
    Assert.DoesNotContain (node, custom.Nodes.Cast<TreeNode> ());

    // A detail node goes from its own collection; the same name under another collection stays.
    Program.Reg.set_sval (Program.KEY, "_full", Program.WORK);
    Program.Reg.set_sval (Program.KEY, "_name", "all workstations");
    // cmnu_Ads adds detail nodes under all workstations, so a node with the seeded #2 name exists
    // under both collections.
    Program.Call ("cmnu_Ads", null, EventArgs.Empty);
    TreeNode servers = root.Nodes[1].Nodes.Cast<TreeNode> ().First (n => n.Text == "servers");
    TreeNode os = servers.Nodes[0];
    // Expands the parents so that the node is laid out before Program.Click reads its Bounds.
    os.EnsureVisible ();
    form.get_qry_col (os.FullPath, os.Text, 2, 1);
    report = Program.Report (os.FullPath);
    Assert.True (File.Exists (report));
    Program.Click (os, MouseButtons.Right);
    Program.Answer ("OK", () => Program.Call ("cmnu_Del", null, EventArgs.Empty));
    // Only the servers copy of the key, its report and its node go; the all workstations copy must
    // remain.
    Assert.Null (Registry.CurrentUser.OpenSubKey (Program.KEY + @"\All Collections\Servers\#2 Details OperatingSystem"));
    Assert.False (File.Exists (report));
    Assert.Empty (servers.Nodes);
    Assert.Contains (root.Nodes[1].Nodes.Cast<TreeNode> ().First (n => n.Text == "all workstations").Nodes.Cast<TreeNode> (),
        n => n.Text == os.Text);
  }

  [Fact]
  public void Refresh_builds_the_kept_include_list_again () {
    // A collection query keeps its include list once built, here one from an older hierarchy.
    string key = Program.KEY + @"\All Collections\All Workstations";
    // An include list that names only Building A, at level 1, is written directly, so the first
    // run reports from it alone.
    Program.Reg.set_sval (key, "inco", "Building A");
    Program.Reg.set_sval (key, "inlo", "1");
    form.get_qry_col (Program.WORK, "all workstations", 2, 3);
    Assert.DoesNotContain ("Room 102", File.ReadAllText (Program.Report (Program.WORK)));
    // What the button does before it runs the query again (behind the licence check).
    Program.Call ("set_icl_col", Program.WORK, "all workstations");
    form.get_qry_col (Program.WORK, "all workstations", 2, 3);
    Assert.Contains ("&mdash; Room 102", File.ReadAllText (Program.Report (Program.WORK)));
  }

  [Fact]
  public void Help_file_is_beside_the_program () {
    byte[] chm = File.ReadAllBytes ("sccmrepo.chm");
    // A compiled help file starts with the ASCII signature ITSF. Decoding the whole file as ASCII
    // lets the stored topic path be found.
    Assert.Equal ("ITSF", System.Text.Encoding.ASCII.GetString (chm, 0, 4));
    Assert.Contains ("/sccmrepo.htm", System.Text.Encoding.ASCII.GetString (chm));
  }

  [Fact]
  public void Exit_closes_the_program () {
    Assert.Equal (CloseReason.ApplicationExitCall, Exits ("Extp_Click"));
  }

  [Fact]
  public void Demo_start_keeps_its_settings_apart () {
    // Removing the demo key first means values.xml can only appear once the new process has seeded
    // it again.
    Registry.CurrentUser.DeleteSubKeyTree (@"SOFTWARE\Dortavan.demo", false);
    string seeded = Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.Personal),
        ".mono/registry/CurrentUser/software/dortavan.demo/sccm reporter/all systems/values.xml");
    using (Process demo = Process.Start (new ProcessStartInfo ("mono", "sccmrepo.exe /demo") { UseShellExecute = false })) {
      // The loop polls up to 100 times at 100 ms, about ten seconds, and then kills the process in
      // any case; if the file never appeared, reading it below fails the test.
      for (int i = 0; i < 100 && !File.Exists (seeded); i ++) Thread.Sleep (100);
      demo.Kill ();
    }
    // The test expects Mono's XML store to write an apostrophe as &apos;, so the ninth seeded
    // query is escaped the same way before it is compared.
    Assert.Contains (Program.Get<string[]> ("MSQL")[8].Replace ("'", "&apos;"), File.ReadAllText (seeded));
  }
}
