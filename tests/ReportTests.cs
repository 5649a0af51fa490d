/*
 * Runs the form's report writers directly on the shared form and reads back the HTML each one
 * leaves under Program.Reports. get_sql_res takes a tree path, a node name and a view: 0 gives an
 * ordered list, 1 an unordered list, 2 a table. get_qry_col takes a fourth argument as well: 3
 * gives the included collections by level and 1 the devices of each collection. Several tests rely
 * on the seeded All Workstations query and on the _full and _name values a collection click
 * stores. Failures are read from the err field of the form's msql object.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

// The report jobs on the site database stand-in (DSN=SCCM), begun behind run_query's licence check.
public class ReportTests {
  private readonly sccmrepo form = Program.Form;
  private const string SYS = @"SCCM Reporter\All Systems";

  [Fact]
  public void Run_query_writes_ordered_list_unordered_list_or_table () {
    form.get_sql_res (SYS, "All Systems", 0);
    string html = File.ReadAllText (Program.Report (SYS));
    // View 0 joins each row's columns with tabs inside an ordered list item, and PCA-ADMIN must
    // not appear in this report.
    Assert.Contains ("<ol>\n  <li>PC101-01\t1\tMicrosoft Windows NT Workstation 10.0\t", html);
    Assert.DoesNotContain ("PCA-ADMIN", html);
    form.get_sql_res (SYS, "All Systems", 1);
    Assert.Contains ("<ul>\n  <li>PC101-01\t", File.ReadAllText (Program.Report (SYS)));
    form.get_sql_res (SYS, "All Systems", 2);
    html = File.ReadAllText (Program.Report (SYS));
    // View 2 writes a header row of gray cells, one per column, then one table row per record.
    Assert.Contains ("<th bgcolor='#e0e0e0'>Distinguished_Name0</th>", html);
    Assert.Contains ("<tr>\n  <td>SRV01</td>\n  <td>1</td>", html);
  }

  [Fact]
  public void Failed_query_leaves_the_error_and_a_report_without_rows () {
    // fn_ListLatestApplicationCIs exists on SQL Server alone; the query object has no log writer.
    string full = @"SCCM Reporter\All Applications";
    // This query fails on this database, so err must start with CSQL::. The report file is still
    // written, but with no data cells.
    form.get_sql_res (full, "All Applications", 2);
    Assert.StartsWith ("CSQL::", Program.Get<CSQL> ("msql").err);
    Assert.DoesNotContain ("<td>", File.ReadAllText (Program.Report (full)));
  }

  [Fact]
  public void Left_click_shows_the_last_report () {
    // Nodes[3] gets a report first, so the left click below has a file to show in mbrd.
    TreeNode node = Program.Get<TreeView> ("mtvw").Nodes[0].Nodes[3];
    string full = node.FullPath;
    form.get_sql_res (full, node.Text, 2);
    Label panel = Program.Get<Label> ("mbrd");
    panel.Hide ();
    Program.Click (node, MouseButtons.Left);
    Assert.True (panel.Visible);
    // A node that has no report yet leaves the panel hidden.
    panel.Hide ();
    // Nodes[11] has no report of its own, so the click leaves the panel hidden.
    Program.Click (Program.Get<TreeView> ("mtvw").Nodes[0].Nodes[11], MouseButtons.Left);
    Assert.False (panel.Visible);
  }

  [Fact]
  public void Collection_report_lists_included_collections_by_level () {
    form.get_qry_col (Program.WORK, "all workstations", 2, 3);
    string key = Program.KEY + @"\All Collections\All Workstations";
    // The hierarchy is stored as two parallel comma lists, names in inco and levels in inlo. Room
    // 102 sits at level 2, so it is drawn in gray behind one dash.
    Assert.Equal ("Building A,Room 101,Room 102,Building B", Program.Reg.get_sval (key, "inco"));
    Assert.Equal ("1,2,2,1", Program.Reg.get_sval (key, "inlo"));
    string html = File.ReadAllText (Program.Report (Program.WORK));
    Assert.Contains ("<font color = 'gray'>Building A</font><br>", html);
    Assert.Contains ("<font color = 'gray'> &mdash; Room 102</font><br>", html);
    Assert.DoesNotContain ("<table", html);
  }

  [Fact]
  public void Included_devices_report_counts_and_lists_each_collection () {
    form.get_qry_col (Program.WORK, "all workstations", 2, 1);
    string html = File.ReadAllText (Program.Report (Program.WORK));
    // Each included collection gets a heading with its device count in brackets, followed by its
    // devices.
    Assert.Contains ("<div class='h3'>Room 101 (2)</div>", html);
    Assert.Contains ("<td>PC101-02</td>", html);
    Assert.Contains ("<div class='h3'>Building B (2)</div>", html);
    Assert.DoesNotContain ("SRV01", html);
  }

  [Fact]
  public void Special_queries_add_detail_nodes_and_give_a_row_per_device () {
    Program.Reg.set_sval (Program.KEY, "_full", Program.WORK);
    Program.Reg.set_sval (Program.KEY, "_name", "all workstations");
    // cmnu_Ads adds five detail nodes under the node named by _full and _name. Each is stored with
    // isql equal to its number, as #4 shows.
    Program.Call ("cmnu_Ads", null, EventArgs.Empty);
    TreeNode work = Program.Get<TreeView> ("mtvw").Nodes[0].Nodes[1].Nodes.Cast<TreeNode> ().First (n => n.Text == "all workstations");
    Assert.Equal (5, work.Nodes.Count);
    string key = Program.KEY + @"\All Collections\All Workstations\#4 Details Errors";
    Assert.Equal (4, Program.Reg.get_dval (key, "isql"));

    string os = Program.WORK + @"\#2 Details OperatingSystem";
    form.get_qry_col (os, "#2 Details OperatingSystem", 2, 1);
    string html = File.ReadAllText (Program.Report (os));
    // The header cell keeps the leading space and the OS. prefix exactly as shown.
    Assert.Contains ("<th bgcolor='#e0e0e0'> OS.Caption0</th>", html);
    Assert.Contains ("<td>PC101-02</td>\n  <td>Microsoft Windows 11 Enterprise</td>", html);
    // A device without a row still gets its line of empty cells.
    Assert.Contains ("<td>PCA-ADMIN</td>\n  <td></td>", html);

    // #4 as stored needs SQL Server's DATEDIFF: the error is left for the status bar.
    string errs = Program.WORK + @"\#4 Details Errors";
    // The failing #4 raises a box, which is answered OK, and leaves err set.
    Program.Answer ("OK", () => form.get_qry_col (errs, "#4 Details Errors", 2, 1));
    Assert.StartsWith ("CSQL::", Program.Get<CSQL> ("msql").err);

    // #4 as a user edits it to run without SQL Server's DATEDIFF, keeping VE.ErrorCode.
    Program.Reg.set_sval (key, "qstr", "SELECT DISTINCT VW.TimeStamp AS 'TimeStamp', VE.ErrorCode AS 'ErrorCode' " +
        "FROM v_R_System AS VS, v_GS_WORKSTATION_STATUS AS VW, v_CIErrorDetails AS VE " +
        "WHERE VS.ResourceID = VW.ResourceID AND VS.ResourceID = VE.ResourceID AND VS.Name0=");
    // With the edited SQL the report adds an ErrorDescription column: 1603 maps to its text, and
    // an unmapped code gives UNKNOWN ERROR.
    form.get_qry_col (errs, "#4 Details Errors", 2, 1);
    html = File.ReadAllText (Program.Report (errs));
    Assert.Contains ("<th bgcolor='#e0e0e0'>ErrorDescription</th>", html);
    Assert.Contains ("<td>1603</td>\n  <td>Fatal error during installation.</td>", html);
    Assert.Contains ("<td>87654321</td>\n  <td>UNKNOWN ERROR</td>", html);
  }

  [Fact]
  public void Add_on_all_collections_lists_sorts_and_stores_the_checked () {
    TreeNode cat = Program.Get<TreeView> ("mtvw").Nodes[0].Nodes[1];
    Program.Click (cat, MouseButtons.Right);
    // Add on All Collections fills mlvw with the collections. The expected set is compared after
    // sorting, so the list's own order does not matter.
    Program.Call ("cmnu_Add", null, EventArgs.Empty);
    ListView list = Program.Get<ListView> ("mlvw");
    Assert.True (list.Visible);
    // O'Brien Lab is left out for its quote.
    Assert.Equal (new[] { "All Workstations", "Building A", "Building B", "Room 101", "Room 102", "Servers" },
        list.Items.Cast<ListViewItem> ().Select (i => i.Text).OrderBy (t => t).ToArray ());
    // A click on column 1 sorts by count, and bsrt read afterwards gives the direction the click
    // left.
    Program.Call ("List_Click", null, new ColumnClickEventArgs (1));
    int[] count = list.Items.Cast<ListViewItem> ().Select (i => int.Parse (i.SubItems[1].Text)).ToArray ();
    Assert.Equal (Program.Get<bool> ("bsrt") ? count.OrderBy (c => c) : count.OrderByDescending (c => c), count);
    // Checking an item copies its name into ed[3]. OK then stores it as a collection query with
    // ipar 1 and adds its node.
    list.Items.Cast<ListViewItem> ().First (i => i.Text == "Building B").Checked = true;
    TextBox[] ed = Program.Get<TextBox[]> ("ed");
    Assert.Equal ("Building B", ed[3].Text);
    Program.Call ("bnOK_Click", null, EventArgs.Empty);
    string key = Program.KEY + @"\All Collections\Building B";
    Assert.Equal ("Building B", Program.Reg.get_sval (key, "incl"));
    Assert.Equal (1, Program.Reg.get_dval (key, "ipar"));
    Assert.Contains (cat.Nodes.Cast<TreeNode> (), n => n.Text == "Building B");
  }

  [Fact]
  public void Csv_tab_writes_the_last_result_header_first () {
    // A CSQL built with null has no log writer. sql_tab runs the query, and csv_tab writes its
    // last result with the header line first and the columns comma-separated.
    CSQL sql = new CSQL (null);
    sql.sql_tab ("DSN=SCCM", "SELECT Name0, Build01 FROM v_R_System WHERE Name0 LIKE 'PC101%' ORDER BY Name0");
    string file = Path.Combine (Program.Reports, "last.csv");
    sql.csv_tab (file);
    Assert.Equal (new[] { "Name0,Build01", "PC101-01,10.0.19045", "PC101-02,10.0.22631" }, File.ReadAllLines (file));

    // Query objects whose log writer was closed first are collected without ending the process
    // (in a process of its own: this one runs the tests in an application domain of their own).
    string code = "var log = new System.IO.StreamWriter (System.IO.Stream.Null); " +
        "new System.Action (() => { for (int i = 0; i < 10; i ++) new CSQL (log); }) (); " +
        "log.Dispose (); System.GC.Collect (); System.GC.WaitForPendingFinalizers ();";
    // The csharp tool loads sccmrepo.exe and runs the snippet, in which the ten CSQL objects are
    // unreachable once the lambda returns. An exit code of 0 shows the process survived their
    // finalizers after the writer was disposed.
    using (Process csharp = Process.Start (new ProcessStartInfo ("csharp", "-r:sccmrepo.exe -e \"" + code + "\"") { UseShellExecute = false })) {
      csharp.WaitForExit ();
      Assert.Equal (0, csharp.ExitCode);
    }
  }
}
