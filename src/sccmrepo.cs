/*
 * Builds a desktop reporting tool that runs SQL queries over an ODBC connect string, writes each
 * result as an HTML page under a report directory and shows that page in an embedded browser. The
 * static tables of names and SQL seed a registry tree at start-up. Init then reads that tree back
 * into a TreeView, and each node's full path serves both as a registry subkey below SKEY and as a
 * report subfolder below RDIR. A node click stores the node's path, name and category in the
 * registry, and the dialog, context menu and query runners read those values back instead of the
 * selected node. Plain queries go through get_sql_res. Queries under the collections category go
 * through get_qry_col, which relies on the shared static fields inco, inlo and levl that
 * get_icl_col fills recursively and set_icl_col stores.
 */
using System;
using System.IO;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using System.Net;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;

public class sccmrepo : Form {

/** Declarations
 */
  public  static StreamWriter        lp;
  private static string[]     ERRS   =
          {    "Empty ConnectString!",            // 00
               "Error in ConnectString!"          // 01 ...
          };
  /// <summary>
  /// Collection names get_all_col uses instead of a database query when skey contains ".demo" (the
  /// /demo switch); each one is given a device count of 4.
  /// </summary>
  private static string[]     DEMO   =
          {    "PCs in Room 1,2,3",               // 00
               "PCs in Room 4,5,6",               // 01
               "PCs in Room 7,8,9",               // 02 ...
          };
  /// <summary>
  /// Tooltips for the three toolbar buttons, indexed the same way as tbbn and as the switch in
  /// TBar_Click.
  /// </summary>
  private static string[]     tbtx   =
          {    "Create ODBC Connection to SCCM SQL Instance ...",            // 00
               "Refresh Collection Membership for included Collections ...", // 01
               "Run SQL Query for selected TreeView Item ..."                // 02 ...
          };
  /// <summary>
  /// Category names shown under the root node, each also naming a registry subkey under skey. Other
  /// code uses these by index: 0 holds application sub-queries, 1 is the collections category (ipar
  /// 1) and 8 holds system sub-queries. Reordering them changes which queries take the collection
  /// path.
  /// </summary>
  private static string[]     MTXT   =
          {    "All Applications",           // 00
               "All Collections",            // 01
               "All Content Source",         // 02
               "All Deployments",            // 03
               "All Deployments Status",     // 04
               "All Network Printers",       // 05
               "All Software Metering Results", // 06
               "All Software Metering Rules", // 07
               "All Systems",                // 08
               "All Systems Malware Threats", // 09
               "Collection Memberships",     // 10
               "Custom Reports"              // 11 ...
          };
  /// <summary>
  /// Parallel to MTXT: entry i seeds the qstr of category MTXT[i]. get_all_col also runs entry 1
  /// and reads each result row as one collection name.
  /// </summary>
  private static string[]     MSQL   =
          {    "SELECT DisplayName, SoftwareVersion, Manufacturer, CreatedBy, LastModifiedBy, DateLastModified, IsExpired, IsSuperseding FROM fn_ListLatestApplicationCIs (1033) ORDER BY DisplayName",    // 00
               "SELECT CollectionName FROM Collections ORDER BY CollectionName", // 01
               "SELECT DISTINCT ContentSource, SourceSize AS 'Size in KB' FROM v_ContentInfo WHERE SourceSize > 0 ORDER BY ContentSource", // 02
               "SELECT ApplicationName, CollectionName, LastModifiedBy, LastModificationTime FROM v_ApplicationAssignment ORDER BY ApplicationName, CollectionName", // 03
               "SELECT SoftwareName, CollectionName, NumberSuccess AS Success, NumberTotal AS Total, 100*NumberSuccess/NumberTotal AS 'Status [%]', DeploymentTime, ModificationTime FROM v_DeploymentSummary WHERE NumberTotal > 0 ORDER BY SoftwareName", // 04
               "SELECT CS.Name0 AS Name, PD.Caption0 AS Caption, PD.CapabilityDescriptions0 AS Description, PD.DriverName0 AS Driver, PD.PortName0 AS Port FROM v_GS_COMPUTER_SYSTEM AS CS, v_GS_PRINTER_DEVICE AS PD WHERE CS.ResourceID=PD.ResourceID AND PD.PortName0 LIKE 'IP_%' ORDER BY PD.PortName0, CS.Name0", // 05
               "SELECT MF.ProductName, MF.FileName, MF.FileVersion, MF.MeteredFileVersion, COUNT (*) AS Usage FROM v_MonthlyUsageSummary, v_MeteredFiles AS MF WHERE v_MonthlyUsageSummary.TimeKey LIKE '2021%' AND v_MonthlyUsageSummary.FileID=MF.MeteredFileID GROUP BY MF.FileName, MF.FileVersion, MF.MeteredFileVersion, MF.ProductName ORDER BY MF.ProductName, MF.MeteredFileVersion", // 06
               "SELECT RuleID, ProductName, OriginalFileName, FileName, FileVersion, LanguageID, Enabled FROM v_MeteredProductRule ORDER BY ProductName", // 07
               "SELECT Name0, Active0, Operating_System_Name_and0, Build01, Client_Version0, Distinguished_Name0, Is_Virtual_Machine0 FROM v_R_System WHERE Active0='1' ORDER BY Name0", // 08
               "SELECT Name0, DetectionTime, ActionTime, ProductVersion, ThreatName, Path, CleaningAction, ExecutionStatus, ActionSuccess, ErrorCode FROM v_R_System, EP_Malware WHERE v_R_System.ResourceID=MachineID ORDER BY Name0", // 09
               "SELECT v_R_System.Name0 AS Host, v_Collection.Name AS CollectionName FROM v_FullCollectionMembership AS v_FCM, v_Collection, v_R_System WHERE v_FCM.ResourceID = v_R_System.ResourceID AND v_FCM.CollectionID = v_Collection.CollectionID AND v_R_System.Name0 LIKE 'YOUR DEVICE NAME HERE' ORDER BY v_R_System.Name0, v_Collection.Name", // 10
               "SELECT * FROM "              // 11 ...
          };
  /// <summary>
  /// Names for the sub-queries seeded under MTXT[0]; entry i pairs with ASQL[i], and the seeding
  /// loop runs over ASQL.Length.
  /// </summary>
  private static string[]     ATXT   =
          {    "All Applications used in Dependencies", // 00
               "All Applications with Supersedence" // 01 ...
          };
  private static string[]     ASQL   =
          {    "SELECT DisplayName, Manufacturer, SoftwareVersion, NumberOfDeployments, NumberOfDeploymentTypes, IsDeployable, NumberOfDependedDTs FROM fn_ListLatestApplicationCIs(1033) WHERE IsExpired=0 AND NumberOfDependedDTs > 0 ORDER BY DisplayName", // 00
               "SELECT DisplayName, Manufacturer, SoftwareVersion, IsSuperseding FROM fn_ListLatestApplicationCIs(1033) WHERE IsExpired=0 AND IsSuperseding=1 ORDER BY DisplayName" // 01 ...
          };
  /// <summary>
  /// Query prefix that ends inside the opening quote of a collection name. Callers append the name
  /// with each ' doubled, then the closing quote, a rule-type filter and an ORDER BY clause.
  /// </summary>
  private static string       CSQL   = "SELECT CR.QueryName AS 'Name' FROM Collection_Rules AS CR, Collections AS CL WHERE CL.CollectionName='";
  /// <summary>
  /// Names for the sub-queries seeded under MTXT[8] with ipar 8, paired by index with DSQL.
  /// </summary>
  private static string[]     DTXT   =
          {    "All Systems with Adobe Acrobat Reader", // 00
               "All Systems with Microsoft Office 2013", // 01
               "All Systems with Microsoft Office 2016", // 02
               "All Systems with Microsoft Office 2019", // 03
               "All Systems with Microsoft Office 2021", // 04
               "All Systems with VLC Media Player" // 05 ...
          };
  private static string[]     DSQL   =
          {    "SELECT Name0, DisplayName0, InstallDate0, Publisher0, Version0 FROM v_Add_Remove_Programs, v_R_System WHERE v_Add_Remove_Programs.ResourceID=v_R_System.ResourceID AND DisplayName0 LIKE 'Adobe Acrobat Reader%' ORDER BY Name0", // 00
               "SELECT Name0, DisplayName0, InstallDate0, Publisher0, Version0 FROM v_Add_Remove_Programs, v_R_System WHERE InstallDate0 NOT LIKE '' AND v_Add_Remove_Programs.ResourceID=v_R_System.ResourceID AND DisplayName0 LIKE 'Microsoft Office Professional Plus 2013%' ORDER BY Name0", // 01
               "SELECT Name0, DisplayName0, InstallDate0, Publisher0, Version0 FROM v_Add_Remove_Programs, v_R_System WHERE InstallDate0 NOT LIKE '' AND v_Add_Remove_Programs.ResourceID=v_R_System.ResourceID AND DisplayName0 LIKE 'Microsoft Office Professional Plus 2016%' ORDER BY Name0", // 02
               "SELECT Name0, DisplayName0, InstallDate0, Publisher0, Version0 FROM v_Add_Remove_Programs, v_R_System WHERE v_Add_Remove_Programs.ResourceID=v_R_System.ResourceID AND DisplayName0 LIKE 'Microsoft Office Professional Plus 2019 - de-de' ORDER BY Name0", // 03
               "SELECT Name0, DisplayName0, InstallDate0, Publisher0, Version0 FROM v_Add_Remove_Programs, v_R_System WHERE v_Add_Remove_Programs.ResourceID=v_R_System.ResourceID AND DisplayName0 LIKE 'Microsoft Office LTSC Professional Plus 2021 - de-de' ORDER BY Name0", // 04
               "SELECT Name0, DisplayName0, InstallDate0, Publisher0, Version0 FROM v_Add_Remove_Programs, v_R_System WHERE v_Add_Remove_Programs.ResourceID=v_R_System.ResourceID AND DisplayName0 LIKE 'VLC media player %' ORDER BY Name0" // 05 ...
          };
  /// <summary>
  /// Name for the sub-query seeded under MTXT[8], paired by index with ESQL.
  /// </summary>
  private static string[]     ETXT   =
          {    "All Systems Diskspace less 5GB" // 00 ...
          };
  private static string[]     ESQL   =
          {    "SELECT v_SYS.Netbios_Name0, v_DSK.DeviceID0, v_DSK.DriveType0, v_DSK.Description0, v_DSK.Size0 AS 'Size[MB]', v_DSK.FreeSpace0 AS 'FreeSpace[MB]' FROM v_R_System AS v_SYS, v_GS_LOGICAL_DISK AS v_DSK WHERE v_SYS.ResourceID=v_DSK.ResourceID AND v_DSK.DriveType0='3' AND v_DSK.DeviceID0 LIKE 'C:' AND v_DSK.FreeSpace0<5120 ORDER BY v_SYS.Netbios_Name0" // 00 ...
          };
  /// <summary>
  /// Names of the per-collection detail sub-queries that cmnu_Ads creates. The leading '#' is what
  /// mtvw_MouseClick, get_qry_col and set_icl_col test to recognise a sub-query node.
  /// </summary>
  private static string[]     STXT   =
          {    "#0 Details Network", // 00
               "#1 Details ClientVersion", // 01
               "#2 Details OperatingSystem", // 02
               "#3 Details Installed Software", // 03
               "#4 Details Errors" // 04 ...
          };
  /// <summary>
  /// Each entry ends with a comparison so that get_qry_col can append a quoted device name.
  /// get_qry_col takes the column headers from the text between the first six characters and the
  /// first "FROM", so an alias only becomes a header when written as AS 'x'. Entry 4 contains
  /// VE.ErrorCode, which switches on the error-description column.
  /// </summary>
  private static string[]     SSQL   =
          {    "SELECT MACAddress0, IPAddress0, DefaultIPGateway0, DHCPEnabled0 FROM v_GS_NETWORK_ADAPTER_CONFIGURATION WHERE DNSHostName0=", // 00
               "SELECT ClientVersion, LastDDR, LastPolicyRequest FROM vWorkstationStatus WHERE Name = ", // 01
               "SELECT OS.Caption0, OS.BuildNumber0, OS.LastBootUpTime0, OS.Organization0, OS.RegisteredUser0 FROM v_GS_OPERATING_SYSTEM AS OS, v_R_System WHERE v_R_System.ResourceID = OS.ResourceID AND v_R_System.Name0=", // 02
               "SELECT ROW_NUMBER() OVER (ORDER BY ARP.DisplayName0) AS 'NR', ARP.DisplayName0, ARP.Publisher0, ARP.Version0, ARP.InstallDate0 FROM v_R_System AS VS INNER JOIN v_Add_Remove_Programs AS ARP ON VS.ResourceID = ARP.ResourceID WHERE ARP.InstallDate0 Not LIKE ' ' AND VS.Name0=", // 03
               "SELECT DISTINCT VW.TimeStamp AS 'TimeStamp', VE.ErrorCode AS 'ErrorCode' FROM v_R_System AS VS, v_GS_WORKSTATION_STATUS AS VW, v_CIErrorDetails AS VE WHERE VS.ResourceID = VW.ResourceID AND VS.ResourceID = VE.ResourceID AND DATEDIFF (day, VW.TimeStamp, GETDATE()) < 31 AND VS.Name0=" // 04 ...
          };
  /// <summary>
  /// Names for the XML-digest sub-queries seeded under MTXT[0], paired by index with XSQL.
  /// </summary>
  private static string[]     XTXT   =
          {    "All Applications with Owner", // 00
               "All Applications with Requirements" // 01 ...
          };
  private static string[]     XSQL   =
          {    ";WITH XMLNAMESPACES (DEFAULT 'http://schemas.microsoft.com/SystemCenterConfigurationManager/2009/AppMgmtDigest') SELECT SDMPackageDigest.value('(/AppMgmtDigest/Application/Owners/User/@Id)[1]', 'nvarchar(32)')[Owner],DisplayName, Manufacturer, SoftwareVersion, CreatedBy, LastModifiedBy, DateLastModified, IsExpired FROM fn_ListLatestApplicationCIs(1033) WHERE IsExpired=0 AND SDMPackageDigest.value('(/AppMgmtDigest/Application/Owners/User/@Id)[1]', 'nvarchar(32)') LIKE 'YOUR OWNER NAME HERE' ORDER BY DisplayName", // 00
               ";WITH XMLNAMESPACES ('http://schemas.microsoft.com/SystemCenterConfigurationManager/2009/AppMgmtDigest' as AD, DEFAULT 'http://schemas.microsoft.com/SystemsCenterConfigurationManager/2009/06/14/Rules') SELECT AP.DisplayName, AP.Manufacturer, DT.SDMPackageDigest.value('(/AD:AppMgmtDigest/AD:DeploymentType/AD:Requirements/Rule/OperatingSystemExpression/Operands/RuleExpression/@RuleId)[1]', 'nvarchar(MAX)')[DeploymentTypeRule 1], DT.SDMPackageDigest.value('(/AD:AppMgmtDigest/AD:DeploymentType/AD:Requirements/Rule/OperatingSystemExpression/Operands/RuleExpression/@RuleId)[2]', 'nvarchar(MAX)')[DeploymentTypeRule 2], DT.SDMPackageDigest.value('(/AD:AppMgmtDigest/AD:DeploymentType/AD:Requirements/Rule/OperatingSystemExpression/Operands/RuleExpression/@RuleId)[3]', 'nvarchar(MAX)')[DeploymentTypeRule 3] FROM fn_ListLatestApplicationCIs(1033) AS AP, fn_ListDeploymentTypeCIs(1033) AS DT WHERE DT.AppModelName = AP.ModelName AND AP.IsExpired=0 AND DT.SDMPackageDigest.value('(/AD:AppMgmtDigest/AD:DeploymentType/AD:Requirements/Rule/OperatingSystemExpression/Operands/RuleExpression/@RuleId)[1]', 'nvarchar(MAX)') NOT LIKE '' AND DT.IsLatest = 1 ORDER BY AP.DisplayName, DT.PriorityInLatestApp" // 01 ...
          };

  /// <summary>
  /// Parallel lists filled by Init from the error-code file, where index n of one list belongs to
  /// index n of the other; get_qry_col searches the codes linearly.
  /// </summary>
  private static List<int>    SCCM_ERROR_CODE = new List<int> ();
  private static List<string> SCCM_ERROR_TEXT = new List<string> ();
  /// <summary>
  /// Cache of every collection together with its direct-member count. get_all_col fills it once,
  /// when it is empty, and also fills mlvw from it.
  /// </summary>
  private static List<CCol>   SCCM_COLS = new List<CCol> ();
  /// <summary>
  /// Device counts that run parallel to the local list ccol in get_qry_col; entry 0 belongs to the
  /// queried collection itself.
  /// </summary>
  private static List<uint>   ncol = new List<uint> ();
  /// <summary>
  /// ODBC connect string, read once in Init; a new value saved from the settings dialog only takes
  /// effect after a restart.
  /// </summary>
  private static string       cstr = "";
  /// <summary>
  /// Comma-separated names of collections reached through include rules, built by get_icl_col in
  /// depth-first order.
  /// </summary>
  private static string       inco = "";
  /// <summary>
  /// Comma-separated nesting levels parallel to inco; the level at position i gives the depth of
  /// the name at position i.
  /// </summary>
  private static string       inlo = "";
  /// <summary>
  /// Report root. get_sql_res and get_qry_col write a node whose path is ROOT\Category\Query to
  /// RDIR\ROOT\Category\Query.htm.
  /// </summary>
  private static string       RDIR = "";  // ReportDirectory
  /// <summary>
  /// Root node text, window title and last registry component. Because every FullPath starts with
  /// it, SKEY + "\" + full addresses the same key as skey + "\" + the rest of the path.
  /// </summary>
  private static string       ROOT = "SCCM Reporter";
  /// <summary>
  /// Registry base path; the /demo switch appends ".demo" so that demo settings stay apart.
  /// </summary>
  private static string       SKEY = @"SOFTWARE\Dortavan";
  private static string       skey = SKEY + @"\" + ROOT;

  private static Icon         mico;
  /// <summary>
  /// Eleven 16x16 slots, of which Init loads nine from resources. The image indices in use are 0–1
  /// for menu items, 2–4 for toolbar buttons, 5 for the root, 6 for categories, 7 for queries and 8
  /// for list rows.
  /// </summary>
  private static Bitmap[] bm = new Bitmap[11];
  private static ImageList    miml;
  private static MenuStrip    menu;
  private static ToolBar      mtbr;
  private static ToolBarButton[] tbbn = new ToolBarButton[3];
  private static SplitContainer mspc;
  private static TreeView     mtvw;
  private static ListView     mlvw;
  private static Label        mbrd;
  private static WebBrowser   mweb;
  private static GroupBox     mgrp;
  /// <summary>
  /// Five label/textbox pairs for the shared dialog. While bset is true they show database name,
  /// connect string and root directory; otherwise they show parent, name, path and either the SQL
  /// text or the include list.
  /// </summary>
  private static Label[]   lb = new Label[5];
  private static TextBox[] ed = new TextBox[5];
  /// <summary>
  /// View-type radio buttons whose index equals the vtyp stored in the registry: 0 ordered list, 1
  /// unordered list, 2 table.
  /// </summary>
  private static RadioButton[] rb = new RadioButton[3];
  /// <summary>
  /// Toolbar radio buttons that set rtyp 3 (show included collections) or rtyp 1 (show included
  /// devices) for a collection query.
  /// </summary>
  private static RadioButton[] rc = new RadioButton[2];
  private static Button       bnOK, bnQT;
  private static StatusBar    msbr;
  private static StatusBarPanel pnl1, pnl2;

  private static TreeNode          ttop = new TreeNode (ROOT);
  /// <summary>
  /// Category nodes in MTXT order, so tnod[ipar] is the node of category ipar.
  /// </summary>
  private static List<TreeNode> tnod = new List<TreeNode> ();
  /// <summary>
  /// Every query node under any category. Duplicate checks and deletion search this list by text,
  /// so a name is compared across all categories.
  /// </summary>
  private static List<TreeNode> tcnd = new List<TreeNode> ();
  /// <summary>
  /// The '#' sub-query nodes. Several of them share a text under different collections, so deletion
  /// has to match them by FullPath.
  /// </summary>
  private static List<TreeNode> tsub = new List<TreeNode> ();

  private static CDaT         mdat = new CDaT ();   // return date in 'YYYY-MM-DD'; 't'="HH:MM:SS"
  /// <summary>
  /// Registry helper; a get_dval result of -1 is treated throughout as "value not set".
  /// </summary>
  private static CReg         mreg = new CReg (2);
  private static CSQL         msql;

  /// <summary>
  /// Current depth of the get_icl_col recursion, reset to 0 by set_icl_col before each expansion.
  /// </summary>
  private static uint         levl = 0;
  /// <summary>
  /// Border allowance in pixels added to the stored window size: twice in width, once in height.
  /// </summary>
  private static int          BRDS = 7;
  /// <summary>
  /// Trace level taken from the command line. At 0 the log goes to TEMP and CSQL gets no writer; 1
  /// adds trace lines and passes lp to CSQL; 2 also logs SQL text and raw values.
  /// </summary>
  private static int          lvrb = 0;
  /// <summary>
  /// True while the dialog shows the settings; mfrm_Resize picks labels and visible fields from it.
  /// </summary>
  private static bool         bset = false;
  /// <summary>
  /// Sort direction, flipped on every column click and read by ListViewItemComparer.
  /// </summary>
  private static bool         bsrt = false;

/** 
 *  Constructor
 */
[STAThread] 
public static void Main (string[] args) {
  // Only args[0] is examined, and by substring, so both switches must sit in the first argument,
  // for example "/demo/lvrb=2". If both lvrb values are present, 2 wins because it is tested last.
  if (args.Length > 0) {
    if (args[0].Contains ("/demo")) {
      // skey was built from the old SKEY during static initialisation, so it has to be rebuilt
      // here after the suffix is added.
      SKEY += ".demo";
      skey = SKEY + @"\" + ROOT;
    }
    if (args[0].Contains ("/lvrb=1")) lvrb = 1;
    if (args[0].Contains ("/lvrb=2")) lvrb = 2;
  }
  Application.EnableVisualStyles (); 
  Application.Run (new sccmrepo ()); 
}

public sccmrepo () { // constructor
  // Verbosity decides where the log goes and whether the shared CSQL instance logs through lp.
  if (lvrb == 0) {
    lp = new StreamWriter (Environment.GetEnvironmentVariable ("TEMP") + @"\sccmrepo.log");
    msql = new CSQL (null);
  }
  else {
    lp = new StreamWriter (@"sccmrepo.log");
    msql = new CSQL (lp);
  }
  Init ();
}

/// <summary>
/// Builds the form and seeds the registry inside one try block, so an exception stops the remaining
/// UI setup and shows only a message. The error-code file is read in a separate try block
/// afterwards, so it is read regardless.
/// </summary>
private void Init () {
  StreamReader   fp;
  TreeNode     node;
  string[] cde = new string[10];
  string      str, istr, tkey, file;
  int         val, cval, var, skpt, snum;
  int         idx = 0;

  Text = ROOT;
  MaximizeBox = true;
  MinimizeBox = true;
  Resize += new EventHandler (mfrm_Resize);
  try {
    // Both values are read once here; the rest of the session works from cstr and RDIR.
    cstr = mreg.get_sval (skey, "ConnectString");
    RDIR = mreg.get_sval (skey, "RootDirectory");
    // An empty root directory falls back to _Reports under the user profile and is saved back, so
    // later runs read the same folder.
    if (RDIR.Length == 0) {
      RDIR = Environment.GetEnvironmentVariable ("USERPROFILE") + @"\_Reports";
      mreg.set_sval (skey, "RootDirectory", RDIR);
    }
    lp.WriteLine ("{0} {1} RDIR={2}", mdat.get_date (0), mdat.get_time (2), RDIR);
    lp.Flush ();
    if (!Directory.Exists (RDIR)) Directory.CreateDirectory (RDIR);
    // Main Form stuff ...
    ResourceManager mrm = new ResourceManager ("sccmrepo", Assembly.GetExecutingAssembly ());
    mico = (Icon)mrm.GetObject ("BASE");
    // Every slot first gets a blank bitmap; slots 9 and 10 keep their blank bitmap, and their
    // indices stay in the ImageList.
    for (var = 0; var < bm.Length; var ++)
      bm[var] = new Bitmap (16, 16);
    bm[0] = (Bitmap)mrm.GetObject ("ECFG");
    bm[1] = (Bitmap)mrm.GetObject ("ICFG");
    bm[2] = (Bitmap)mrm.GetObject ("ODBC");
    bm[3] = (Bitmap)mrm.GetObject ("RRED");
    bm[4] = (Bitmap)mrm.GetObject ("RBLU");
    bm[5] = (Bitmap)mrm.GetObject ("ROOT");
    bm[6] = (Bitmap)mrm.GetObject ("REPO");
    bm[7] = (Bitmap)mrm.GetObject ("REPS");
    bm[8] = (Bitmap)mrm.GetObject ("SCOL");
    Icon = mico;
    lp.WriteLine ("{0} {1} ResManager OK ...", mdat.get_date (0), mdat.get_time (2));
    lp.Flush ();
    miml = new ImageList ();
    for (var = 0; var < bm.Length; var ++)
      miml.Images.Add (bm[var]);
    lp.WriteLine ("{0} {1} ImageList  OK ...", mdat.get_date (0), mdat.get_time (2));
    lp.Flush ();
    menu = new MenuStrip ();
    MainMenuStrip = menu;
    var filemenu  = new ToolStripMenuItem ("File");
    var helpmenu  = new ToolStripMenuItem ("?");
    var ecfg_file = new ToolStripMenuItem ("Export Report Configuration", bm[0]);
    var icfg_file = new ToolStripMenuItem ("Import Report Configuration", bm[1]);
    var exit_menu = new ToolStripMenuItem ("Exit SCCM Reporter");
    var help_menu = new ToolStripMenuItem ("Help", null, null, Keys.F1);
    var info_menu = new ToolStripMenuItem ("Info", null, null, Keys.F2);
    ecfg_file.Click         += new EventHandler (ECfg_Click);
    ecfg_file.ToolTipText   = "Exports the current SCCM Reporter Settings and Query Syntax to SQL-Reporter.reg";
    icfg_file.Click         += new EventHandler (ICfg_Click);
    icfg_file.ToolTipText   = "Imports the SCCM Reporter Settings and Query Syntax from SQL-Reporter.reg\n" +
          "SCCM Reporter must be restarted for the settings to take effect!";
    exit_menu.Click         += new EventHandler (Extp_Click);
    exit_menu.ToolTipText   = "Exit SCCM Reporter...";
    help_menu.Click         += new EventHandler (Help_Click);
    help_menu.ToolTipText   = "Shows sccmrepo.chm in the directory of sccmrepo.exe";
    info_menu.Click         += new EventHandler (Info_Click);
    filemenu.DropDownItems.Add (ecfg_file);
    filemenu.DropDownItems.Add (icfg_file);
    filemenu.DropDownItems.Add (exit_menu);
    helpmenu.DropDownItems.Add (help_menu);
    helpmenu.DropDownItems.Add (info_menu);
    menu.Items.Add (filemenu);
    menu.Items.Add (helpmenu);
    lp.WriteLine ("{0} {1} MenuStrip  OK ...", mdat.get_date (0), mdat.get_time (2));
    lp.Flush ();
    mtbr = new ToolBar ();
    mtbr.ImageList = miml;
    for (var = 0; var < tbbn.Length; var ++) {
      tbbn[var] = new ToolBarButton ();
      // Button k shows image k + 2, so the three buttons use the ODBC, RRED and RBLU bitmaps.
      tbbn[var].ImageIndex = var + 2;
      tbbn[var].ToolTipText = tbtx[var];
      mtbr.Buttons.Add (tbbn[var]);
    }
    mtbr.ButtonClick += new ToolBarButtonClickEventHandler (TBar_Click);
    lp.WriteLine ("{0} {1} ToolBar    OK ...", mdat.get_date (0), mdat.get_time (2));
    lp.Flush ();
    // Splitter ...
    mspc = new SplitContainer ();
    // The vertical offset of 52 leaves room for the menu and toolbar; the resize handlers subtract
    // 72, which is these 52 plus the status bar.
    mspc.Location = new Point (0, 52);
    mspc.SplitterWidth = 4;
    mspc.SplitterMoved    += new SplitterEventHandler (mspc_Splitter);
    mspc.TabIndex         = 0;
    lp.WriteLine ("{0} {1} Splitter   OK ...", mdat.get_date (0), mdat.get_time (2));
    lp.Flush ();
    // Status Bar
    msbr = new StatusBar ();
    pnl1 = new StatusBarPanel ();
    pnl2 = new StatusBarPanel ();
    pnl1.BorderStyle = StatusBarPanelBorderStyle.Raised;
    pnl2.AutoSize    = StatusBarPanelAutoSize.Spring;
    pnl2.BorderStyle = StatusBarPanelBorderStyle.Sunken;
    msbr.ShowPanels  = true;
    msbr.Panels.Add (pnl1);
    msbr.Panels.Add (pnl2);
    pnl1.Text        = " Version: " + Assembly.GetExecutingAssembly ().GetName ().Version.ToString ();
    pnl1.ToolTipText = DateTime.Today.ToShortDateString () + " started: " + DateTime.Now.ToShortTimeString ();
    lp.WriteLine ("{0} {1} StatusBar  OK ...", mdat.get_date (0), mdat.get_time (2));
    lp.Flush ();
  
    // TreeView
    mtvw = new TreeView ();
    mtvw.ImageList = miml;
    ttop.ImageIndex  = 5;
    ttop.SelectedImageIndex = 5;
    mtvw.Nodes.Add (ttop);
    // Add TreeView structure above to skey
    for (var = 0; var < MTXT.Length; var ++) {
      node = new TreeNode (MTXT[var]);
      node.ImageIndex = 6;
      node.SelectedImageIndex = 6;
      tnod.Add (node);
      mtvw.Nodes[0].Nodes.Add (node);
      // The category's registry key, whose path matches the tree path of the category node.
      tkey = skey + @"\" + MTXT[var];
      // Defaults are written only while no vtyp exists. Only the collections category gets a vtyp
      // here, so other categories have their qstr rewritten at every start until an edit through
      // the dialog stores a vtyp.
      if (mreg.get_dval (tkey, "vtyp") == -1) {
        mreg.set_sval (tkey, "qstr", MSQL[var]);
        if (var == 1) mreg.set_dval (tkey, "vtyp", 0);
      }
    }
    // Seeds the sub-queries of the applications category: new_skey creates the key, then ipar and
    // qstr are set under the same vtyp rule.
    for (var = 0; var < ASQL.Length; var ++) {
      tkey = skey + @"\" + MTXT[0] + @"\" + ATXT[var];
      mreg.new_skey (tkey);
      if (mreg.get_dval (tkey, "vtyp") == -1) {
        mreg.set_dval (tkey, "ipar", 0);
        mreg.set_sval (tkey, "qstr", ASQL[var]);
      }
    }
    for (var = 0; var < XSQL.Length; var ++) {
      tkey = skey + @"\" + MTXT[0] + @"\" + XTXT[var];
      mreg.new_skey (tkey);
      if (mreg.get_dval (tkey, "vtyp") == -1) {
        mreg.set_dval (tkey, "ipar", 0);
        mreg.set_sval (tkey, "qstr", XSQL[var]);
      }
    }
    // Seeds the system sub-queries under MTXT[8] with ipar 8, so run_query sends them through
    // get_sql_res.
    for (var = 0; var < DSQL.Length; var ++) {
      tkey = skey + @"\" + MTXT[8] + @"\" + DTXT[var];
      mreg.new_skey (tkey);
      if (mreg.get_dval (tkey, "vtyp") == -1) {
        mreg.set_dval (tkey, "ipar", 8);
        mreg.set_sval (tkey, "qstr", DSQL[var]);
      }
    }
    for (var = 0; var < ESQL.Length; var ++) {
      tkey = skey + @"\" + MTXT[8] + @"\" + ETXT[var];
      mreg.new_skey (tkey);
      if (mreg.get_dval (tkey, "vtyp") == -1) {
        mreg.set_dval (tkey, "ipar", 8);
        mreg.set_sval (tkey, "qstr", ESQL[var]);
      }
    }
    // Build recent skey structure after all insertions ...
    for (var = 0; var < MTXT.Length; var ++) {
      // After seeding, each category's subkeys are enumerated into the shared list CReg.sarr, so
      // seeded queries and user-added ones both become nodes.
      mreg.enm_skey (skey + @"\" + MTXT[var]);
      for (snum = 0; snum < CReg.sarr.Count; snum ++) {
        istr = CReg.sarr[snum];
        tkey = skey + @"\" + MTXT[var] + @"\" + istr;
        node = new TreeNode (istr);
        tcnd.Add (node);
        node.ImageIndex = 7;
        node.SelectedImageIndex = 7;
        tnod[var].Nodes.Add (node);
        // Under the collections category, each query node gets one '#' child for every STXT entry
        // whose subkey has a non-negative isql, which are the entries cmnu_Ads creates.
        if (var == 1) {
          for (skpt = 0; skpt < STXT.Length; skpt ++) {
            cval = mreg.get_dval (tkey + @"\" + STXT[skpt], "isql");
            if (cval >= 0) {
              TreeNode mnod = new TreeNode (STXT[skpt]);
              mnod.ImageIndex = 7;
              mnod.SelectedImageIndex = 7;
              tsub.Add (mnod);
              node.Nodes.Add (mnod);
            }
          }
        }
      }
      // sarr is shared static state, so it is emptied before the next category is enumerated.
      CReg.sarr.Clear ();
    }
    mtvw.Nodes[0].Expand ();
    // The click handler records the node in the registry; the double-click handler relies on that
    // record to run the query.
    mtvw.NodeMouseClick   += new TreeNodeMouseClickEventHandler (mtvw_MouseClick);
    mtvw.NodeMouseDoubleClick   += new TreeNodeMouseClickEventHandler (mtvw_MouseDblck);
    lp.WriteLine ("{0} {1} TreeView   OK ...", mdat.get_date (0), mdat.get_time (2));
    lp.Flush ();

    // ListView
    mlvw = new ListView ();
    mlvw.SmallImageList = miml;
    // Checkboxes let the user pick collections; List_Check turns the checked rows into the include
    // list in ed[3].
    mlvw.CheckBoxes = true;
    mlvw.View = View.Details;
    mlvw.GridLines = true;
    mlvw.FullRowSelect = true;
    mlvw.MultiSelect = true;
    mlvw.HideSelection = true;
    // Columns start at width 0; mfrm_Resize gives them 3/4 and 1/4 of the free width.
    mlvw.Columns.Add ("Name", 0);
    mlvw.Columns.Add ("Number of Devices", 0, HorizontalAlignment.Right);
    mlvw.Hide ();
    mlvw.ColumnClick += new ColumnClickEventHandler (List_Click);
    lp.WriteLine ("{0} {1} ListView   OK ...", mdat.get_date (0), mdat.get_time (2));
    lp.Flush ();
    
    // GroupBox
    mgrp = new GroupBox ();
    // Labels at x 10 and text boxes at x 120 are stacked 25 px apart, beginning at y 25.
    for (var = 0; var < lb.Length; var ++) {
      lb[var] = new Label ();
      lb[var].Location = new Point (10, 25 * (var + 1));
      lb[var].Size = new Size (110, 18);
      ed[var] = new TextBox ();
      ed[var].Location = new Point (120, 25 * (var + 1));
    }
    // Parent and path are derived from the clicked node, so these fields are read-only by default;
    // ShowSets unlocks them for the settings.
    ed[0].ReadOnly = true;
    ed[2].ReadOnly = true;
    for (var = 0; var < rb.Length; var ++) {
      rb[var] = new RadioButton ();
      rb[var].Size = new Size (180, 20);
    }
    for (var = 0; var < rc.Length; var ++) {
      rc[var] = new RadioButton ();
      rc[var].Size = new Size (200, 20);
    }
    lb[2].Text = "Path:";
    rb[0].Text = "HTML Report List (ordered)";
    rb[1].Text = "HTML Report List (unordered)";
    rb[2].Text = "HTML Report Table";
    rb[2].Checked = true;
    rc[0].Checked = true;
    rc[0].Text = "Show Included Collections";
    rc[0].Click += new EventHandler (rc01_Click);
    rc[1].Text = "Show Included Devices";
    rc[1].Click += new EventHandler (rc01_Click);
    rc[0].Hide ();
    rc[1].Hide ();
    // These buttons sit on the toolbar, not in the dialog, so they stay usable while a report is
    // shown. The resize handlers place them just right of the splitter.
    mtbr.Controls.Add (rc[0]);
    mtbr.Controls.Add (rc[1]);
    ed[3].AcceptsReturn = true;
    ed[3].Multiline = true;
    ed[3].ScrollBars = ScrollBars.Vertical;
    bnOK = new Button ();
    bnQT = new Button ();
    bnOK.Text = "OK";
    bnQT.Text = "Cancle";
    bnOK.Click += new EventHandler (bnOK_Click);
    bnQT.Click += new EventHandler (bnQT_Click);
    for (var = 0; var < lb.Length; var ++) mgrp.Controls.Add (lb[var]);
    for (var = 0; var < ed.Length; var ++) mgrp.Controls.Add (ed[var]);
    for (var = 0; var < rb.Length; var ++) mgrp.Controls.Add (rb[var]);
    mgrp.Controls.Add (bnOK);
    mgrp.Controls.Add (bnQT);
    // The collection list lives inside the dialog and takes the place of the SQL text area when a
    // collection query is added or edited.
    mgrp.Controls.Add (mlvw);
    mgrp.Hide ();
    // Enter in any dialog field triggers bnOK_Click.
    AcceptButton = bnOK;
    lp.WriteLine ("{0} {1} DialogBox  OK ...", mdat.get_date (0), mdat.get_time (2));
    lp.Flush ();

    // WebBrowser
    mbrd = new Label ();
    // The bordered label hosts the browser, so hiding mbrd hides the report while the dialog is
    // open.
    mbrd.BorderStyle = BorderStyle.FixedSingle;
    mweb = new WebBrowser ();
    mweb.AllowWebBrowserDrop = false;
    mbrd.Controls.Add (mweb);
    lp.WriteLine ("{0} {1} HTMLView   OK ...", mdat.get_date (0), mdat.get_time (2));
    lp.Flush ();

    mspc.Panel1.Controls.Add (mtvw);
    mspc.Panel2.Controls.Add (mbrd);
    mspc.Panel2.Controls.Add (mgrp);
    Controls.Add (mtbr);
    Controls.Add (menu);
    Controls.Add (mspc);
    Controls.Add (msbr);
    lp.WriteLine ("{0} {1} Init ()    OK ...", mdat.get_date (0), mdat.get_time (2));
    lp.Flush ();
    // Set initial form size, as stored in registry ...
    int xpos = mreg.get_dval (skey, "xo");
    // Stored position and size; a negative position means none is stored, and the form is then
    // centred.
    int ypos = mreg.get_dval (skey, "yo");
    int xsiz = mreg.get_dval (skey, "xs");
    int ysiz = mreg.get_dval (skey, "ys");
    if ((xpos < 0) || (ypos < 0))
      StartPosition = FormStartPosition.CenterScreen;
    else {
      StartPosition = FormStartPosition.Manual;
      Location = new Point (xpos, ypos);
    }
    // Stored sizes below 800x600 are raised to that minimum and saved back.
    if (xsiz < 800) {
      xsiz = 800;
      mreg.set_dval (skey, "xs", (uint)xsiz);
    }
    if (ysiz < 600) {
      ysiz = 600;
      mreg.set_dval (skey, "ys", (uint)ysiz);
    }
    // Adds the border allowance: a stored 800x600 becomes 814x607.
    xsiz += BRDS * 2;
    ysiz += BRDS * 1;
    Size = new Size (xsiz, ysiz);
  }
  catch (Exception e) {
    MessageBox.Show(e.Message);
  }
  // Read ErrorCodes File into Array ...
  try {
    // A relative file name, so it is looked up in the current working directory.
    file = "SCCM_ERROR_CODES.txt";
    if (File.Exists (file)) {
      using (fp = new StreamReader (file)) {
        while ((str = fp.ReadLine ()) != null) {
          // A line is accepted only when its first tab is at index 1 to 12 and both the code and
          // the text are non-empty; fields after the second tab are ignored. "1\tText" gives code
          // 1 with text "Text".
          val = str.IndexOf ('\t');
          if ((str.Length > 0) && (val > 0) && (val < 13)) {
            cde = str.Split ('\t');
            if ((cde[0].Length > 0) && (cde[1].Length > 0)) {
              // A code that Convert.ToInt32 cannot parse throws and ends reading; the message then
              // names the line counter and that code text.
              SCCM_ERROR_CODE.Add (Convert.ToInt32 (cde[0]));
              SCCM_ERROR_TEXT.Add (cde[1]);
            }
          }
          // Counts every line read, skipped lines included, so the message points to the physical
          // line.
          idx += 1;
        }
      }
    } else
      MessageBox.Show ("File does not exist!\n" + file +
	  "\nErrorDescription will not be available for SCCM ErrorCodes!",
	  "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
  }
  catch (Exception e) {
    MessageBox.Show (e.Message + "\nLINE: " + idx.ToString () + "\n" + cde[0]);
  }
}
 
// Split path part from full string ...
private string get_path (string full) {
  string rstr = RDIR;
  // Returns everything before the last backslash, so "SCCM Reporter\All Systems\X" gives "SCCM
  // Reporter\All Systems". A string without a backslash, or with one only at index 0, yields RDIR.
  int strv = full.LastIndexOf ('\\');
  if (strv > 0)
    rstr = full.Substring (0, strv);
  return rstr;
}

// Splitt on move event ...
private void mspc_Splitter (Object s, SplitterEventArgs a) {
  try {
    // All pane sizes are derived from SplitterDistance. The browser is 2 px narrower than its
    // border label so that the border stays visible.
    mtvw.Size   = new Size (mspc.SplitterDistance, ClientRectangle.Height - 72);
    mbrd.Size   = new Size (ClientRectangle.Width - mspc.SplitterDistance - mspc.SplitterWidth - 6, ClientRectangle.Height - 72);
    mweb.Size   = new Size (ClientRectangle.Width - mspc.SplitterDistance - mspc.SplitterWidth - 8, ClientRectangle.Height - 72);
    mgrp.Size   = new Size (ClientRectangle.Width - mspc.SplitterDistance - mspc.SplitterWidth - 6, ClientRectangle.Height - 72);
    rc[0].Location = new Point (mspc.SplitterDistance + 12, 0);
    rc[1].Location = new Point (mspc.SplitterDistance + 212, 0);
    pnl1.Width = mspc.SplitterDistance;
  }
  catch (Exception e) {
    MessageBox.Show(e.Message);
  }
}

// Main Form Resize
private void mfrm_Resize (Object s, EventArgs a) {
  try {
    mspc.Size = new Size (ClientRectangle.Width - 6, ClientRectangle.Height - 72);   // 52+20
    // Minimum pane sizes are set only above 800 px; at a width of 1200 the right pane must keep at
    // least 900 px.
    if (ClientRectangle.Width > 800) {
      mspc.Panel1MinSize = 200;
      mspc.Panel2MinSize = 3 * ClientRectangle.Width / 4;
    }
    mtvw.Size   = new Size (mspc.SplitterDistance, ClientRectangle.Height - 72);
    mbrd.Size   = new Size (ClientRectangle.Width - mspc.SplitterDistance - mspc.SplitterWidth - 6, ClientRectangle.Height - 72);
    mweb.Size   = new Size (ClientRectangle.Width - mspc.SplitterDistance - mspc.SplitterWidth - 8, ClientRectangle.Height - 72);
    mgrp.Size   = new Size (ClientRectangle.Width - mspc.SplitterDistance - mspc.SplitterWidth - 8, ClientRectangle.Height - 72);
    pnl1.Width = mspc.SplitterDistance;
    int var;
    // Bottom reference for the dialog: the radio buttons sit 75, 50 and 25 px above it, and OK and
    // Cancel 60 and 30 px above it.
    int pdst = ClientRectangle.Height - 82;
    for (var = 0; var < ed.Length; var ++)
      ed[var].Size = new Size (ClientRectangle.Width - (mspc.SplitterDistance + 160), 20);
    // In settings mode only the first three fields stay visible, relabelled for database name,
    // connect string and root directory.
    if (bset) {
      mgrp.Text = "Enter Database Parameters for SQL Database:";
      lb[0].Text = "Database Name:";
      lb[1].Text = "Connect String:";
      lb[2].Text = "RootDirectory:";
      for (var = 0; var < rb.Length; var ++) rb[var].Hide ();
      for (var = 3; var < ed.Length; var ++) ed[var].Hide ();
      for (var = 3; var < lb.Length; var ++) lb[var].Hide ();
    } else {
      mgrp.Text = "Set Values for new Query:";
      lb[0].Text = "Parent:";
      lb[1].Text = "Name:";
      lb[2].Text = "Path:";
      for (var = 2; var < ed.Length; var ++) ed[var].Show ();
      for (var = 2; var < lb.Length; var ++) lb[var].Show ();
      for (var = 0; var < rb.Length; var ++) rb[var].Show ();
      // Editing a collection query: ed[1] becomes writable, ed[4] is hidden, and ed[3] shrinks to
      // a 40 px include list with the checkbox list below it.
      if (mlvw.Visible) {
        ed[1].ReadOnly = false;
        ed[ed.Length - 1].Hide ();
        ed[3].Size = new Size (ClientRectangle.Width - (mspc.SplitterDistance + 160), 40);
        lb[3].Text = "Include Collections:";
        // Check events are wired only once the collection cache has entries; List_Check rewrites
        // ed[3] from the checked rows.
        if (SCCM_COLS.Count > 0)
          mlvw.ItemChecked += new ItemCheckedEventHandler (List_Check);
      } else {
        // Without the list, the SQL box fills the space between the upper fields and the radio
        // buttons.
        ed[3].Size = new Size (ClientRectangle.Width - (mspc.SplitterDistance + 160), pdst - 240);
        lb[3].Text = "SQL Query:";
      }
    }
    rb[0].Location = new Point (10, pdst - 75);
    rb[1].Location = new Point (10, pdst - 50);
    rb[2].Location = new Point (10, pdst - 25);
    rc[0].Location = new Point (mspc.SplitterDistance + 12, 0);
    rc[1].Location = new Point (mspc.SplitterDistance + 212, 0);
    bnOK.Location = new Point (ClientRectangle.Width - mspc.SplitterDistance - 200, pdst - 60);
    bnOK.Size = new Size (160, 20);
    bnQT.Location = new Point (ClientRectangle.Width - mspc.SplitterDistance - 200, pdst - 30);
    bnQT.Size = new Size (160, 20);
    mlvw.Location = new Point (120, 150);
    mlvw.Size = new Size (ClientRectangle.Width - mspc.SplitterDistance - 160, pdst - 250);
    // Splits the free width 3:1 between the name column and the device-count column.
    mlvw.Columns[0].Width = 3 * (ClientRectangle.Width - mspc.SplitterDistance - 180) / 4;
    mlvw.Columns[1].Width = (ClientRectangle.Width - mspc.SplitterDistance - 180) / 4;
    if (lvrb > 0)
      lp.WriteLine ("{0} {1} mfrm_Resize () OK ...", mdat.get_date (0), mdat.get_time (2));
  }
  catch (Exception e) {
    MessageBox.Show(e.Message);
  }
}

// TreeView ...
private void mtvw_MouseClick (Object s, TreeNodeMouseClickEventArgs a) {
  // Records the clicked node in the registry as iidx, _name and _full; the context menu, dialog,
  // toolbar and run_query read these values back.
  string[] cde = new string[4];
  string  full, name, tkey;
  int     skpt, iidx;
  int       var = 0;
  bool      xsq = true;
  try {
    mgrp.Hide ();
    bset = false;
    // Selects the node under the pointer, so a right-click also makes it the selected node.
    mtvw.SelectedNode = mtvw.GetNodeAt (a.X, a.Y);
    iidx = mtvw.SelectedNode.ImageIndex;
    full = mtvw.SelectedNode.FullPath;
    name = mtvw.SelectedNode.Text;

    this.Text = full;
    mreg.set_dval (skey, "iidx", (uint)iidx);
    mreg.set_sval (skey, "_name", name);
    mreg.set_sval (skey, "_full", full);
    if (lvrb > 0) {
      lp.WriteLine ("_full: {0}, _name: {1}, get_path (full): {2}", full, name, get_path (full));
      lp.Flush ();
    }
    // Path parts: cde[0] is the root, cde[1] the category, cde[2] a query and cde[3] a '#'
    // sub-query. var keeps 0 at the root or when no category matches.
    cde = full.Split (new Char[] { '\\' });
    if (cde.Length > 1) {
      for (skpt = 0; skpt < MTXT.Length; skpt ++) {
        if (String.Compare (cde[1], MTXT[skpt]) == 0) {
          var = skpt;
          mreg.set_dval (skey, "ipar", (uint)var);
          // Only nodes below the collections category show the two view buttons, and the node's
          // rtyp is set from its kind.
          if (var == 1) {
            if (cde.Length > 2) {
              rc[0].Show ();
              rc[1].Show ();
              tkey = SKEY + @"\" + full;
              // A '#' sub-query always reports devices as a table. A plain collection query
              // switches to included-collections mode and runs at once; xsq then stops the later
              // show_html call, because run_query already shows the page.
              if (name[0] == '#') {
                mreg.set_dval (tkey, "rtyp", 1);
                mreg.set_dval (tkey, "vtyp", 2);
                rc[1].Checked = true;
              } else {
                mreg.set_dval (tkey, "rtyp", 3);
                rc[0].Checked = true;
                run_query ();
                xsq = false;
              }
            }
          } else {
            rc[0].Hide ();
            rc[1].Hide ();
          }
        }
      }
    }
    // A left click shows the last written report without running the query again.
    if (a.Button == MouseButtons.Left) {
      pnl2.Text = "";
      if (xsq) show_html (full, name);
    } 
    // Right-click menus: the root opens settings; a category (image 6) gets add and edit; a query
    // (image 7) gets edit and delete.
    if (a.Button == MouseButtons.Right) {
      mtvw.ContextMenu = null;
      if (cde.Length == 1)      ShowSets ();
      else {
        if (iidx == 6)          CtxtMenu (1);
            // From Category to Query
        if (iidx == 7)          CtxtMenu (3);
        // For a collection query the second CtxtMenu call replaces the first menu. Plain
        // collection queries also get the item that creates the '#' sub-queries.
        if (iidx == 7 && var == 1) {          // Sub Query
          if (name[0] == '#')
            CtxtMenu (3);
          else
            CtxtMenu (4);
        }
      }
    }
    lp.WriteLine ("{0} {1} mtvw_MouseClick () OK ... {2}", mdat.get_date (0), mdat.get_time (2), name);
  } catch (Exception x) {
    lp.WriteLine ("{0} {1} mtvw_MouseClick () failed: {2}", mdat.get_date (0), mdat.get_time (2), x.Message);
  }
  lp.Flush ();
}

// TreeView Doubleclick ...
private void mtvw_MouseDblck (Object s, TreeNodeMouseClickEventArgs a) {
  // The preceding click has already recorded this node, so run_query runs its query.
  if (a.Button == MouseButtons.Left) {
    mgrp.Hide ();
    run_query ();
  }
  lp.WriteLine ("{0} {1} mtvw_MouseDblck () OK ...", mdat.get_date (0), mdat.get_time (2));
  lp.Flush ();
}

// TreeView right-click on Root: show settings ...
private void ShowSets () {
  // iact 0 tells bnOK_Click to save settings; the fields are filled from the registry and from
  // RDIR.
  bset = true;
  mbrd.Hide ();
  mgrp.Show ();
  mlvw.Hide ();
  mreg.set_dval (skey, "iact", 0);
  ed[0].ReadOnly = false;
  ed[1].ReadOnly = false;
  ed[2].ReadOnly = false;
  ed[0].Text = mreg.get_sval (skey, "DB");
  ed[1].Text = mreg.get_sval (skey, "ConnectString");
  ed[2].Text = RDIR;
  // Called without sender so that labels and visibility follow bset straight away.
  mfrm_Resize (null, null);
  lp.WriteLine ("{0} {1} ShowSets () OK ...", mdat.get_date (0), mdat.get_time (2));
  lp.Flush ();
}

// This is to create and show the ContextMenu ...
private void CtxtMenu (int ctyp) {
  // Builds a fresh menu each time. The items' handlers all work on the node recorded in the
  // registry, not on a menu argument.
  ContextMenu cmnu = new ContextMenu ();
  MenuItem itme0 = new MenuItem ("Add query");
  MenuItem itme2 = new MenuItem ("Add special queries");
  MenuItem itme1 = new MenuItem ("Edit query");
  MenuItem itme3 = new MenuItem ("Delete query");
  try {
    itme0.Click += new EventHandler (cmnu_Add);
    itme2.Click += new EventHandler (cmnu_Ads);
    itme1.Click += new EventHandler (cmnu_Edt);
    itme3.Click += new EventHandler (cmnu_Del);
    // Clears every dialog field and resets the view to table, so the add dialog opens empty.
    for (int var = 0; var < ed.Length; var ++)
      ed[var].Text = "";
    rb[2].Checked = true;
  // 1: category; 2: edit only; 3: query or sub-query; 4: collection query, adding the special
  // sub-queries.
  switch (ctyp) {
    case 1: cmnu.MenuItems.Add (itme0);
            cmnu.MenuItems.Add (itme1);
            break;
    case 2: cmnu.MenuItems.Add (itme1);
            break;
    case 3: cmnu.MenuItems.Add (itme1);
            cmnu.MenuItems.Add (itme3);
            break;
    case 4: cmnu.MenuItems.Add (itme2);
            cmnu.MenuItems.Add (itme1);
            cmnu.MenuItems.Add (itme3);
            break;
  }
    mtvw.ContextMenu = cmnu;
    lp.WriteLine ("{0} {1} CtxtMenu ({2}) OK ...", mdat.get_date (0), mdat.get_time (2), ctyp);
  }
  catch (Exception x) {
    lp.WriteLine ("{0} {1} CtxtMenu ({2}) failed: {3}", mdat.get_date (0), mdat.get_time (2), ctyp, x.Message);
  }
  lp.Flush ();
}

// context add ...
private void cmnu_Add (Object s, EventArgs a) {
  // _name holds the clicked category's name, which becomes the read-only parent of the new query.
  string full = mreg.get_sval (skey, "_name");
  try {
    mbrd.Hide ();
    mgrp.Show ();
    // iact 1 makes bnOK_Click create a new subkey and node.
    mreg.set_dval (skey, "iact", 1);
    ed[0].Text = full;
    ed[0].ReadOnly = true;
    ed[1].ReadOnly = false;
    ed[2].ReadOnly = true;
    // Only the collections category shows the checkbox list, loaded on first use and cleared of
    // old checks; the include list is then built from new checks.
    if (String.Compare (full, MTXT[1]) == 0) {
      if (SCCM_COLS.Count == 0) {
        get_all_col ();
      }
      foreach (ListViewItem itme in mlvw.Items)
        itme.Checked = false;
      mlvw.Show ();
    } else
      mlvw.Hide ();
    mfrm_Resize (null, null);
    lp.WriteLine ("{0} {1} cmnu_Add () OK ...", mdat.get_date (0), mdat.get_time (2));
  }
  catch (Exception x) {
    lp.WriteLine ("{0} {1} cmnu_Add () failed: {2}", mdat.get_date (0), mdat.get_time (2), x.Message);
  }
  lp.Flush ();
}

// context add additional (to Collections) ...
private void cmnu_Ads (Object s, EventArgs a) {
  // Adds the STXT detail sub-queries below the clicked collection query.
  try {
    TreeNode node;
    string full = mreg.get_sval (skey, "_full");
    string name = mreg.get_sval (skey, "_name");
    string tkey = SKEY + @"\" + full;

    // Only a matching node with no children yet is extended, so repeating the command adds no
    // duplicates.
    for (int var = 0; var < tcnd.Count; var ++) {
      if  ((String.Compare (name, tcnd[var].Text)) == 0 &&
           (tcnd[var].Nodes.Count == 0)) {
        lp.WriteLine (name);
        lp.WriteLine (tcnd[var].Text);
        lp.Flush ();
        // Each sub-query key gets ipar 1, isql as its STXT index, rtyp 1, vtyp 2 and the SSQL
        // text. Init uses isql to rebuild these nodes on the next start.
        for (int skpt = 0; skpt < SSQL.Length; skpt ++) {
          tkey = skey + @"\" + MTXT[1] + @"\" + name + @"\" + STXT[skpt];
          mreg.new_skey (tkey);
          mreg.set_dval (tkey, "ipar", 1);
          mreg.set_dval (tkey, "isql", (uint)skpt);
          mreg.set_dval (tkey, "rtyp", 1);
          mreg.set_dval (tkey, "vtyp", 2);
          mreg.set_sval (tkey, "qstr", SSQL[skpt]);
          node = new TreeNode (STXT[skpt]);
          node.ImageIndex = 7;
          node.SelectedImageIndex = 7;
          tsub.Add (node);
          tcnd[var].Nodes.Add (node);
        }
        tcnd[var].Expand ();
      }
    }
    lp.WriteLine ("{0} {1} cmnu_Ads () OK ...", mdat.get_date (0), mdat.get_time (2));
  }
  catch (Exception x) {
    lp.WriteLine ("{0} {1} cmnu_Ads () failed: {2}", mdat.get_date (0), mdat.get_time (2), x.Message);
  }
  lp.Flush ();
}

// context Edit ...
private void cmnu_Edt (Object s, EventArgs a) {
  string[] cde = new string[100];
  try {
    // iact 2 makes bnOK_Click overwrite the existing key and rerun the query.
    mreg.set_dval (skey, "iact", 2);
    ed[0].ReadOnly = true;
    ed[1].ReadOnly = true;
    ed[2].ReadOnly = true;
    string full = mreg.get_sval (skey, "_full");
    string name = mreg.get_sval (skey, "_name");
    string tkey = SKEY + @"\" + full;
    string sqlr;
    int cval;
    bool bchk;
    // A missing vtyp is shown as table (2), the same default run_query uses.
    int var = mreg.get_dval (tkey, "ipar");
    int isql = mreg.get_dval (tkey, "isql");
    int vtyp = mreg.get_dval (tkey, "vtyp");
    if (vtyp == -1) vtyp = 2;

    // The parent field shows the path part just above the node: the root for a category, the
    // category for a query, the collection query for a '#' sub-query.
    cde = full.Split (new[] { '\\' });
    if (cde.Length == 2) ed[0].Text = (cde[0]);
    if (cde.Length == 3) ed[0].Text = (cde[1]);
    if (cde.Length == 4) ed[0].Text = (cde[2]);
    ed[1].Text = name;
    ed[2].Text = get_path (full);
    // A collection query without isql (not a '#' sub-query) is edited through its checkbox list,
    // with checks restored from the stored incl names by exact match.
    if ((var == 1) && (isql < 0)) {
      if (SCCM_COLS.Count == 0) {
        get_all_col ();
      }
      ed[3].Text = mreg.get_sval (tkey, "incl");
      string[] names = ed[3].Text.Split (new Char[] { ',' });
      foreach (ListViewItem itme in mlvw.Items) {
        bchk = false;
        for (cval = 0; cval < names.Length; cval ++)
          if (String.Compare (names[cval], itme.Text) == 0)
            bchk = true;
        if (bchk)     itme.Checked = true;
        else          itme.Checked = false;
      }
      mlvw.Show ();
    } else {
      // Other queries show their stored SQL as reformatted by msql.frmt_str; bnOK_Click later
      // turns line breaks back into spaces.
      sqlr = mreg.get_sval (tkey, "qstr");
      ed[3].Text = msql.frmt_str (sqlr);
      ed[3].Show ();
      lb[3].Show ();
      mlvw.Hide ();
    }
    mbrd.Hide ();
    // Selects the radio button for the stored view type; values of 3 or above leave the current
    // choice.
    if (vtyp < rb.Length)
      rb[vtyp].Checked = true;
    mgrp.Show ();
    mfrm_Resize (null, null);
    lp.WriteLine ("{0} {1} cmnu_Edt () OK ...)", mdat.get_date (0), mdat.get_time (2));
  }
  catch (Exception x) {
    lp.WriteLine ("{0} {1} cmnu_Edt () failed: {2}", mdat.get_date (0), mdat.get_time (2), x.Message);
  }
  lp.Flush ();
}

// context Delete ...
// Remove node and its report file
private void cmnu_Del (Object s, EventArgs a) {
  // Asks before deleting, then removes the registry subkey (with del_skey), the report file and
  // the tree nodes.
  string qstr = "Do you want to delete this Query: ";
  try {
    mreg.set_dval (skey, "iact", 3);
    string file;
    string full = mreg.get_sval (skey, "_full");
    string name = mreg.get_sval (skey, "_name");
    qstr = qstr + name + "?";
    string tkey = SKEY + @"\" + full;
    if (MessageBox.Show (qstr, "Info", MessageBoxButtons.OKCancel, MessageBoxIcon.Hand) == DialogResult.OK) {
      mreg.del_skey (tkey);
      // The same path rule as get_sql_res: RDIR, then the node's parent path, then name.htm.
      file = RDIR + @"\" + get_path (full) + @"\" + name + ".htm";
      File.Delete (file);
      // Matches by text, so every query node with this name in any category is removed. Clearing
      // the text keeps bnOK_Click's duplicate check from matching it later.
      for (int var = 0; var < tcnd.Count; var ++) {
        if (String.Compare(tcnd[var].Text, name) == 0) {
          tcnd[var].Remove ();
          tcnd[var].Text = "";
        }
      }
      // A '#' node's name repeats under each collection; its path tells which one is deleted.
      for (int var = 0; var < tsub.Count; var ++) {
        if (tsub[var].TreeView != null && String.Compare (tsub[var].FullPath, full) == 0)
          tsub[var].Remove ();
      }
    }
  }
  catch (Exception x) {
    lp.WriteLine ("{0} {1} cmnu_Del () failed: {2}", mdat.get_date (0), mdat.get_time (2), x.Message);
  }
  lp.Flush ();
}

// Run SQL Query ...
public void run_query () {
  // Runs the query of the node recorded in the registry, writes its HTML file and shows it.
  string full, name;
  int ipar = 0;
  int rtyp = 0;
  int vtyp = 0;
  try {
    // Shows a licence message and calls Application.Exit once the year from mdat passes a fixed
    // limit.
    if (mdat.get_year () > 2025) {
      MessageBox.Show ("SCCM Reporter is out of License!\nGet a new Version from\nhttp://www.reporter-vendor.example/", "End of License", MessageBoxButtons.OK, MessageBoxIcon.Hand);
      Application.Exit ();
    }
    full = mreg.get_sval (skey, "_full");
    name = mreg.get_sval (skey, "_name");
    string tkey = SKEY + @"\" + full;
    // The root node has no query.
    if (String.Compare (name, ROOT) == 0)
      return;
    pnl2.Text = "SQL query running ...";
    msbr.Update ();
    Thread.Sleep (100);     // let the status bar update ...
    // Reads the routing values from the node's own key; a '#' sub-query has its own ipar, rtyp and
    // vtyp from cmnu_Ads.
    ipar = mreg.get_dval (tkey, "ipar");
    rtyp = mreg.get_dval (tkey, "rtyp");
    vtyp = mreg.get_dval (tkey, "vtyp");
    // A missing rtyp defaults to 3 (included collections); vtyp is limited to 0..2, and a missing
    // value becomes 2.
    if (rtyp < 0) rtyp = 3;
    if (vtyp < 0) vtyp = 2;
    if (vtyp > 2) vtyp = 2;
    // ipar 1 marks the collections category, whose queries are built from include rules instead of
    // stored SQL.
    if (ipar == 1)      get_qry_col (full, name, vtyp, rtyp);
    else                get_sql_res (full, name, vtyp);
    lp.WriteLine ("{0} {1} run_query       () OK ... ipar: {2} vtyp: {3} rtyp: {4}", mdat.get_date (0), mdat.get_time (2), ipar, vtyp, rtyp);
    lp.Flush ();
    show_html (full, name);
    // msql.err holds the last error; get_qry_col also copies failed detail queries into it.
    if (msql.err.Length > 0)
      pnl2.Text = msql.err;
    else
      pnl2.Text = "SQL query finished ...";
  }
  catch (Exception x) {
    lp.WriteLine ("{0} {1} run_query () failed: {2}", mdat.get_date (0), mdat.get_time (2), x.Message);
  }
  lp.Flush ();
}

// Run a production query (vtyp = 0 or 1 = radioButtons[] ...)
// vtyp = 0 = Ordered List
// vtyp = 1 = Unordered List
// vtyp = 2 = HTML Report Table
public void get_sql_res (string full, string name, int vtyp) {
  // Runs the node's stored qstr unchanged and overwrites its report file on each run.
  StreamWriter   fp = null;
  string path, file;
  string tkey = SKEY + @"\" + full;
  try {
    string qstr = mreg.get_sval (tkey, "qstr");
    // "SCCM Reporter\All Systems\X" is written to RDIR\SCCM Reporter\All Systems\X.htm, and the
    // folder is created first when missing.
    path = RDIR + @"\" + get_path (full);
    file = path + @"\" + name + ".htm";
    if (lvrb > 0) {
      lp.WriteLine ("{0} {1} path: {2} file: {3} qstr: {4} tkey: {5}", mdat.get_date (0), mdat.get_time (2), path, file, qstr, tkey);
      lp.Flush ();
    }
    if (!Directory.Exists (path))
      Directory.CreateDirectory (path);
    // Runs before the file is opened, so a failed query still produces a page, built from whatever
    // msql holds.
    msql.sql_tab (cstr, qstr);
    using (fp = new StreamWriter (file)) {
      CHTM htmf = new CHTM ();
      htmf.fp = fp;
      htmf.htm_top ();
      htmf.htm_sty ();
      htmf.htm_tit (name);
      htmf.htm_tag (name, 2);
      // List views open the list, add one item per result row and close it with the matching tag
      // code: 3 for ordered, 4 for unordered.
      if (vtyp == 0)  htmf.htm_lst ("", 0);
      if (vtyp == 1)  htmf.htm_lst ("", 1);
      if (vtyp == 0 || vtyp == 1) {
        for (int var = 0; var < msql.res.Count; var ++)  htmf.htm_lst (msql.res[var], 2);
      }
      if (vtyp == 0)  htmf.htm_lst ("", 3);
      if (vtyp == 1)  htmf.htm_lst ("", 4);
      // Table view: msql.fld gives the header row, and each result row is passed to tab_row as one
      // string.
      if (vtyp == 2) {
        htmf.htm_tab ();
        htmf.tab_col (msql.fld);
        for (int var = 0; var < msql.res.Count; var ++) {
          htmf.tab_row (msql.res[var],  1);
        }
        htmf.tab_end ();
      }
      htmf.htm_end ();
    }
    lp.WriteLine ("{0} {1} get_sql_res     () OK ...", mdat.get_date (0), mdat.get_time (2));
  } catch (Exception x) {
    lp.WriteLine ("{0} {1} get_sql_res () failed: {2}", mdat.get_date (0), mdat.get_time (2), x.Message);
  }
  lp.Flush ();
}

// Run a collection query ...
// vtyp = 0 = Ordered List
// vtyp = 1 = Unordered List
// vtyp = 2 = HTML Report Table ...
public void get_qry_col (string full, string name, int vtyp, int rtyp) {
  // Writes a collection report. Mode 3 only lists the included collections. Otherwise each
  // collection in the include list gets a heading and its direct members, optionally with one
  // detail query per member.
  StreamWriter   fp = null;
  // Collection names in report order, with the queried name first; ncol holds their counts.
  List<string> ccol = new List<string> ();
  string[] cde = new string[100];
  string[] row = new string[100];
  string star0 = "";
  string star1 = "";
  string path  = "";
  string file  = "";
  string sqlr  = "";
  string sqln  = "";
  string sfld  = "";
  string zdat  = "";
  string tkey  = SKEY + @"\" + full;   // '#' need to be cleaned
  string incl  = "";
  int       cval = 0;
  int      nprn0 = 0;
  int         var, clen, clie, nprn1, cidx;
  bool      first = false;
  // A '#' sub-query reads its include settings from its parent collection key: the path before '#'
  // loses its trailing backslash.
  if (name[0] == '#') {
    cde = full.Split (new Char[] { '#' });
    tkey = SKEY + @"\" + cde[0].Substring (0, cde[0].Length - 1);
  }
  incl = mreg.get_sval (tkey, "incl");
  inco = mreg.get_sval (tkey, "inco");
  if (lvrb > 0) {
    lp.WriteLine ("{0} {1} get_qry_col () GO ...", mdat.get_date (0), mdat.get_time (2));
    lp.WriteLine ("tkey: " + tkey);
    lp.WriteLine ("full: " + full);
    lp.WriteLine ("name: " + name);
    lp.WriteLine ("incl: " + incl);
    lp.WriteLine ("inco: " + inco);
    lp.WriteLine ("rtyp: " + rtyp);
    lp.WriteLine ("vtyp: " + vtyp);
    lp.Flush ();
  }
  // The collection cache provides the device counts below, so it is loaded on first use.
  if (SCCM_COLS.Count == 0) {
    get_all_col ();
  }
  // An include list not yet expanded is expanded now, and its stored result is read back.
  if (inco.Length == 0) {
    set_icl_col (full, name);
    inco = mreg.get_sval (tkey, "inco");
  }
  inlo = mreg.get_sval (tkey, "inlo");
  // From here incl is the expanded list, so the members of nested collections are reported too.
  incl = inco;
  try {
    path = RDIR + @"\" + get_path (full);
    file = path + @"\" + name + ".htm";
    if (lvrb > 0) {
      lp.WriteLine ("path: " + path);
      lp.WriteLine ("file: " + file);
      lp.WriteLine ("incl: " + incl);
      lp.WriteLine ("inlo: " + inlo);
      lp.Flush ();
    }
    ncol.Clear ();
    // The queried collection always comes first, with its count for the current rtyp.
    ccol.Add (name);
    ncol.Add (get_col_num (name, rtyp));
    if (incl.Length > 0) {
      cde = incl.Split (new Char[] { ',' });
      // Adds every cached collection named in the expanded list except the queried one, in cache
      // order rather than list order.
      foreach (CCol col in SCCM_COLS) {
        bool xsq = false;
        for (var = 0; var < cde.Length; var ++) {
          if (String.Compare (name, cde[var]) != 0)
            if (String.Compare (col.name, cde[var]) == 0)
              xsq = true;
        }
        if (xsq) {
          ccol.Add (col.name);
          ncol.Add (col.ndev);
        }
      }
    }
    if (ccol.Count == 0) {
     if (MessageBox.Show ("No filter found!\nThis might be a time intensive query.\nWould you like to continue?",
         "Info", MessageBoxButtons.OKCancel, MessageBoxIcon.Hand) == DialogResult.OK)
      foreach (CCol col in SCCM_COLS) {
        ccol.Add (col.name);
        ncol.Add (col.ndev);
      }
      else
        return;
    }
    if (!Directory.Exists (path))
      Directory.CreateDirectory (path);
    file = path + @"\" + name + ".htm";
    using (fp = new StreamWriter (file)) {
      CHTM htmf = new CHTM ();
      CSQL sfre;
      // A second CSQL runs the detail queries, so the member list in msql is not overwritten.
      if (lvrb == 0)   sfre = new CSQL (null);
      else             sfre = new CSQL (lp);
      htmf.fp = fp;
      htmf.htm_top ();
      htmf.htm_sty ();
      htmf.htm_tit (name);
      htmf.htm_tag (name, 2);
      // Mode 3 prints each included name in gray, indented by its inlo level: level 1 plain, 2
      // with an em dash, 3 and 4 with extra spaces; other levels are not printed. "A,B,C" with
      // "1,2,2" gives A, — B, — C.
      if (rtyp == 3) {
        string[] levs = inlo.Split (new Char[] { ',' });  // Level for Indent
        // An empty level list means no nesting was found, so the names are printed as stored.
        if (levs.Length == 1 && levs[0].Length == 0) {
          row = incl.Split (new Char[] { ',' });   // as is ...
          for (var = 0; var < row.Length; var ++)
          htmf.htm_tag ("<font color = 'gray'>" + WebUtility.HtmlEncode (row[var]) + "</font>", 0);
        } else {
          // cde here still holds the names split from incl above, so cde[var] pairs with
          // levs[var].
          for (var = 0; var < levs.Length; var ++) {
            if (String.Compare (levs[var], "1") == 0)
              htmf.htm_tag ("<font color = 'gray'>" + WebUtility.HtmlEncode (cde[var]) +
                  "</font>", 0);
            if (String.Compare (levs[var], "2") == 0)
              htmf.htm_tag ("<font color = 'gray'> &mdash; " + WebUtility.HtmlEncode (cde[var]) +
                  "</font>", 0);
            if (String.Compare (levs[var], "3") == 0)
              htmf.htm_tag ("<font color = 'gray'> &ensp; &ndash; " + WebUtility.HtmlEncode (cde[var]) +
                  "</font>", 0);
            if (String.Compare (levs[var], "4") == 0)
              htmf.htm_tag ("<font color = 'gray'> &ensp; &ensp; &ndash; " + WebUtility.HtmlEncode (cde[var]) +
                  "</font>", 0);
          }
        }
      }
      // For '#' table reports the sub-query's SELECT list is split into header names, and the
      // query text is kept for one run per device.
      if (vtyp == 2 && name[0] == '#') {    // Construct sqlr from full
        tkey = SKEY + @"\" + full;
        sqlr = mreg.get_sval (tkey, "qstr");
        if (lvrb > 1) {
          lp.WriteLine (sqlr);
          lp.Flush ();
        }
        if (sqlr.Length > 0) {
          // Takes the text between the six characters of SELECT and the first FROM: "SELECT A, B
          // FROM T WHERE x=" gives the columns " A" and " B".
          nprn1 = sqlr.IndexOf ("FROM");
          sfld  = sqlr.Substring (6, nprn1 - 6);
          zdat  = sqlr.Substring (nprn1, sqlr.Length - nprn1);
          if (lvrb > 1) {
            lp.WriteLine (sfld);
            lp.WriteLine (zdat);
            lp.Flush ();
          }
          cde = sfld.Split (new Char[] { ',' });
        }
      }
      // The loop is skipped entirely in mode 3. Collections with a zero count are skipped.
      for (cidx = 0; cidx < ccol.Count && !(rtyp == 3); cidx ++) {   // rtyp = Collection_Rules.RuleType
        if (cidx < ncol.Count && ncol[cidx] != 0) {
          // In device mode get_col_obj fills the shared msql with the member rule names of this
          // collection, and these become the rows.
          if (rtyp == 1) get_col_obj (ccol[cidx], rtyp);
          // The queried collection gets no heading of its own; each included one is headed with
          // its name and count, such as "Room 1 (4)".
          if (String.Compare (name, ccol[cidx]) != 0) {
            star0 = WebUtility.HtmlEncode (ccol[cidx]) + " (" + ncol[cidx] + ")";
            htmf.htm_tag (star0, 3);
          }
          if (vtyp == 0)  htmf.htm_lst ("", 0);     // Ordered List
          if (vtyp == 1)  htmf.htm_lst ("", 1);     // Unordered List
          if (vtyp == 0 || vtyp == 1) {
            for (int skpt = 0; skpt < msql.res.Count; skpt ++)  htmf.htm_lst (msql.res[skpt], 2);
          }
          if (vtyp == 0)  htmf.htm_lst ("", 3);
          if (vtyp == 1)  htmf.htm_lst ("", 4);
          if (vtyp == 2) {
            htmf.htm_tab ();
            if (msql.fld.Count > 0) {
              if (sqlr.Length > 0) {
                for (var = 0; var < cde.Length; var ++) {
                  if (lvrb > 1) {
                    lp.WriteLine (cde[var]);
                    lp.Flush ();
                  }
                  // An alias written as AS 'x' adds x as a header; any other column adds its text
                  // as written, spaces included.
                  if (cde[var].Contains (" AS '")) {
                    foreach (Match match in Regex.Matches (cde[var], "\\'(.*?)\\'")) {
                      if (match.Success && match.Groups.Count > 0) msql.fld.Add (match.Groups[1].Value);
                    }
                  } else
                    msql.fld.Add (cde[var]);
                }
                first = false;
                // Only the error query gets the extra ErrorDescription column, and first switches
                // on the code lookup.
                if (sqlr.Contains ("VE.ErrorCode")) {
                  msql.fld.Add ("ErrorDescription");
                  first = true;
                }
              }
              htmf.tab_col (msql.fld);
              // Each member name becomes a row key; the sub-query is run with that name quoted.
              for (clie = 0; clie < msql.res.Count; clie ++) {
                name = msql.res[clie];
                if (sqlr.Length > 0) {
                  // Quotes inside the name are doubled, so the device O'Brien becomes
                  // ...Name0='O''Brien'.
                  sqln = sqlr + "'" + name.Replace ("'", "''") + "'";
                  if (lvrb > 1) {
                    lp.WriteLine (sqln);
                    lp.Flush ();
                  }
                  sfre.sql_tab (cstr, sqln);
                  // A failed detail query leaves its error for the status bar.
                  if (sfre.err.Length > 0) msql.err = sfre.err;
                }
                // Each detail row is prefixed with the member name and a tab, so one member can
                // fill several table rows.
                if (sfre.res.Count > 0) {
                  for (var = 0; var < sfre.res.Count; var ++) {
                    if (first) {
                      star1 = sfre.res[var];
                      // The error code is the text after the last tab. The search leaves nprn0 at
                      // the matching index, or equal to the list count when nothing matched.
                      clen = star1.LastIndexOf ('\t') + 1;
                      if (clen > 1) {
                        sfld = star1.Substring (clen, star1.Length - clen);
                        for (nprn0 = 0; nprn0 < SCCM_ERROR_CODE.Count; nprn0 ++) {
                          cval = Convert.ToInt32 (sfld);
                          if (lvrb > 1) {
                            lp.WriteLine (sfld);
                            lp.WriteLine (cval);
                            lp.Flush ();
                          }
                          if (SCCM_ERROR_CODE[nprn0] == cval) {
                            break;
                          }
                        }
                      }
                      // An index inside the text list picks the description; otherwise the row is
                      // marked UNKNOWN ERROR.
                      if (nprn0 < SCCM_ERROR_TEXT.Count) {
                        htmf.tab_row (msql.res[clie] + "\t" + sfre.res[var] + "\t" + SCCM_ERROR_TEXT[nprn0],  1);
                      }
                      else
                        htmf.tab_row (msql.res[clie] + "\t" + sfre.res[var] + "\tUNKNOWN ERROR",  1);
                    } else
                      htmf.tab_row (msql.res[clie] + "\t" + sfre.res[var],  1);
                  }
                } else if (!first) {
                  // A member with no detail rows still gets a row, padded with one tab per
                  // sub-query column; in error mode such members are left out.
                  if (sqlr.Length > 0) {
                    star0 = "";
                    for (var = 0; var < cde.Length; var ++) star0 += "\t";
                    htmf.tab_row (msql.res[clie] + star0, 1);
                  } else
                    htmf.tab_row (msql.res[clie],  1);
                }
              }
            }
            htmf.tab_end ();
          }
        }
      }
      htmf.htm_end ();
    }
    lp.WriteLine ("{0} {1} get_qry_col () {2} OK ...", mdat.get_date (0), mdat.get_time (2), path);
  } catch(Exception x) {
    lp.WriteLine ();
    lp.WriteLine ("{0} {1} get_qry_col () {2} failed: {3}", mdat.get_date (0), mdat.get_time (2), path, x.Message);
    // Shows the last detail query, field text and parsed code alongside the exception.
    MessageBox.Show (x.Message + "\nName: " + name +
        "\nsqlr: " + sqln + "\nsfld: " + sfld + "\nerrc: " + cval, "Error",
	    MessageBoxButtons.OK, MessageBoxIcon.Hand);
  }
  lp.Flush ();
}

// Show generated report in WebBrowser ...
public void show_html (string full, string name) {
  // Follows the same path rule as the report writers; a missing file shows an empty page.
  try {
    string path  = RDIR + @"\" + get_path (full);
    string file  = path + @"\" + name + ".htm";
    if (lvrb > 0) {
      lp.WriteLine ("{0} {1} show_html       ("+file+")", mdat.get_date (0), mdat.get_time (2));
      lp.Flush ();
    }
    if (File.Exists (file)) {
      mbrd.Show ();
      // new Uri needs an absolute path here, which the default RDIR under USERPROFILE provides.
      mweb.Navigate (new Uri (file));
      Thread.Sleep (100);     // let the browser update ...
    } else
      mweb.Navigate ("about:blank");
  }  catch (Exception x) {
      lp.WriteLine ("{0} {1} show_html () failed: {2}", mdat.get_date (0), mdat.get_time (2), x.Message);
  }
  lp.Flush ();
}

// --------------------------------------------------------
// Static section ...
// fill Collections to listbox all Collections ...
private static void get_all_col () {
  // Fills SCCM_COLS and the checkbox list once; callers check that the cache is empty before
  // calling.
  string[] row = { "", "" };
  ListViewItem itme;
  // Tracing is switched off while one count query runs per collection and restored at the end.
  int lsav = lvrb;
  try {
    lvrb = 0;
    pnl2.Text = "Enumerating all Collections ...";
    CCol col;
    // Demo mode uses the fixed names in DEMO without touching the database.
    if (skey.Contains (".demo")) {
      for (int var = 0; var < DEMO.Length; var ++) {
        col = new CCol ();
        col.name = DEMO[var];
        col.ndev = 4;
        SCCM_COLS.Add (col);
      }
    } else {
      msql.sql_tab (cstr, MSQL[1]);
      if (msql.err.Length > 0)
        pnl2.Text = msql.err;
      // Stores the last SQL error (or an empty one) in the registry on every load.
      mreg.set_sval (skey, "LastSQLError", msql.err);
      for (int var = 0; var < msql.res.Count; var ++) {
        string name = msql.res[var];
        // Names containing an apostrophe are left out of the cache.
        if (name.IndexOf ("'") == -1) {
          col = new CCol();
          col.name = name;
          // Each collection's count is its number of direct-member rules (rule type 1).
          col.ndev = get_col_num (col.name, 1);
          SCCM_COLS.Add (col);
        }
      }
    }
    // The sorter is cleared so that rows appear in cache order and are not re-sorted on every
    // insert.
    mlvw.ListViewItemSorter = null;
    mlvw.BeginUpdate ();
    foreach (CCol scol in SCCM_COLS) {
      row[0] = scol.name;
      row[1] = scol.ndev.ToString ();
      itme = new ListViewItem (row);
      itme.ImageIndex = 8;
      mlvw.Items.Add (itme);
    }
    mlvw.EndUpdate ();
    pnl2.Text = " Collections found: " + SCCM_COLS.Count.ToString ();
    lvrb = lsav;
    lp.WriteLine ("{0} {1} get_all_col () OK ...", mdat.get_date (0), mdat.get_time (2));
  }
  catch (Exception x) {
    lp.WriteLine ("{0} {1} get_all_col () failed: {2}", mdat.get_date (0), mdat.get_time (2), x.Message);
  }
  lp.Flush ();
  Thread.Sleep (1000);  // Just to let the others catch ...
}

// Get Objects from particular 'Compares to' within "All Collections"
public static int get_col_obj (string name, int rtyp) {
  // Runs the rule query for one collection and rule type into the shared msql, whose res the
  // callers then read; the return value is always 0.
  string  sqlr = CSQL + name.Replace ("'", "''") + "' AND CR.Ruletype = " + rtyp + " AND CR.CollectionID = CL.CollectionID ORDER BY Name";
  try {
    msql.sql_tab (cstr, sqlr);
    if (lvrb > 1) {
      lp.WriteLine ("{0} {1} get_col_obj () {2} {3} OK ...", mdat.get_date (0), mdat.get_time (2), name, sqlr);
    }
  }
  catch (Exception x) {
    lp.WriteLine ("{0} {1} get_col_obj () {2} {3} failed: {4}", mdat.get_date (0), mdat.get_time (2), name, sqlr, x.Message);
  }
  lp.Flush ();
  return 0;
}

// Get number of 'Compares to' within 'all Collections' ...
public static uint get_col_num (string name, int rtyp) {
  CSQL   sfre;
  string sqlr;
  // The same filter as get_col_obj, run on its own CSQL so that the shared msql results stay
  // untouched.
  sqlr = CSQL + name.Replace ("'", "''") + "' AND CR.Ruletype = " + rtyp + " AND CR.CollectionID = CL.CollectionID ORDER BY CR.QueryName";
  uint count = 0;
  try {
    if (lvrb == 0)
      sfre = new CSQL (null);
    else
      sfre = new CSQL (lp);
    // The return value of sql_tab is used as the row count; it stays 0 when the query throws.
    count = (uint)sfre.sql_tab (cstr, sqlr);
    if (lvrb > 1) {
      lp.WriteLine ("{0} {1} get_col_num () {2} {3} OK ... {4}", mdat.get_date (0), mdat.get_time (2), name, count, sqlr);
    }
  }
  catch (Exception x) {
    lp.WriteLine ("{0} {1} get_col_num () {2} failed: {3}", mdat.get_date (0), mdat.get_time (2), name, x.Message);
  }
  lp.Flush ();
  return count;
}

// This is recursive and levels down through included Collections ...
public static int get_icl_col (string name) {
  // Depth-first walk that appends every collection reached through include rules to inco, and its
  // depth to inlo.
  int    var;
  CSQL  sfre;
  // CSQL with RuleType 3 (include rules), so each result row is a directly included collection.
  string sqlr = CSQL
      + name.Replace ("'", "''") + "' AND CR.Ruletype = 3 AND CR.CollectionID = CL.CollectionID ORDER BY Name";
  try {
    if (lvrb == 0)
      sfre = new CSQL (null);
    else
      sfre = new CSQL (lp);
    // Also runs the include query into the shared msql, replacing its previous results.
    get_col_obj (name, 3);
    if (lvrb > 0) {
      lp.WriteLine ("qstr: " + sqlr);
      lp.Flush ();
    }
    sfre.sql_tab (cstr, sqlr);
    // The depth rises only for a collection that has includes, and drops again after its children.
    // For A including B and C, and B including D, a walk from A yields inco "B,D,C" and inlo
    // "1,2,1".
    if (sfre.res.Count > 0) levl ++;
    for (var = 0; var < sfre.res.Count; var ++) {
      if (lvrb > 1) {
        lp.WriteLine (sfre.res[var] + " levl: " + levl);
        lp.Flush ();
      }
      if (inco.Length == 0)   inco = sfre.res[var];
      else                    inco = inco + "," + sfre.res[var];
      if (inlo.Length == 0)   inlo = levl.ToString ();
      else                    inlo = inlo + "," + levl;
      // Descends before the next sibling, so every name is followed by its whole included subtree.
      get_icl_col (sfre.res[var]);
    }
    if (sfre.res.Count > 0) levl --;
    if (lvrb > 1) {
      lp.WriteLine (inco);
      lp.Flush ();
    }
    if (lvrb > 0) {
      lp.WriteLine ("{0} {1} get_icl_col {2} {3}() OK ...", mdat.get_date (0), mdat.get_time (2), name, sqlr);
      lp.Flush ();
    }
  }
  catch (Exception x) {
    lp.WriteLine ("{0} {1} get_icl_col () {2} {3} failed: {4}", mdat.get_date (0), mdat.get_time (2), name, sqlr, x.Message);
  }
  lp.Flush ();
  return 0;
}

// Level of inclusion ...
public static int set_icl_col (string full, string name) {
  // Expands a query's stored include list into the inco and inlo values and saves them under the
  // query key.
  string incl;
  string[] cde = new string[100];
  string tkey = SKEY + @"\" + full;
  try {
    // A '#' sub-query keeps no include list of its own: its parent collection's key holds it.
    if (name[0] == '#') {
      cde = full.Split (new Char[] { '#' });
      tkey = SKEY + @"\" + cde[0].Substring (0, cde[0].Length - 1);
    }
    incl = mreg.get_sval (tkey, "incl");
    cde = incl.Split (new Char[] { ',' });
    // The static results are reset, so each call builds a fresh expansion.
    inco = "";
    inlo = "";
    // An empty include list stores nothing, and inco stays empty.
    if (incl.Length > 0) {
      // Each stored name is a top-level root at depth 0; only the collections it includes are
      // added to inco.
      levl = 0;
      for (int var = 0; var < cde.Length; var ++) {
        get_icl_col (cde[var]);
      }
      if (inco.Length > 0) {
        mreg.set_sval (tkey, "inco", inco);
        mreg.set_sval (tkey, "inlo", inlo);
      } else {
        // When no root includes anything, the roots themselves become inco with empty levels,
        // which get_qry_col then prints unindented.
        mreg.set_sval (tkey, "inco", incl);
        mreg.set_sval (tkey, "inlo", "");
      }
    }
    if (lvrb > 0)
      lp.WriteLine ("{0} {1} set_icl_col () {2} OK ...", mdat.get_date (0), mdat.get_time (2), full);
  } catch (Exception x) {
    lp.WriteLine ("{0} {1} set_icl_col () {2} failed: {3}", mdat.get_date (0), mdat.get_time (2), full, x.Message);
  }
  lp.Flush ();
  return 0;
}

// --------------------------------------------------------
// Implementations ...
// Export configuration ...
private void ECfg_Click (Object s, EventArgs a) {
  try {
    string file;
    // The file goes to the home directory; the check avoids a double backslash when the home path
    // ends in one, as "C:\" does.
    string path = Environment.GetEnvironmentVariable ("HOMEDRIVE") + Environment.GetEnvironmentVariable ("HOMEPATH");
    if (path[path.Length - 1] == '\\') file = path + @"SCCM-Reporter.reg";
    else file = path + @"\SCCM-Reporter.reg";
    using (Process prc = new Process ()) {
      prc.StartInfo.FileName  = "REG.EXE";
      // Exports a fixed registry key under HKCU, with /y overwriting an existing file without
      // asking.
      prc.StartInfo.Arguments = "EXPORT \"HKCU\\SOFTWARE\\Dortavan\\SCCM Reporter\" \"" + file + "\" /y";
      lp.WriteLine (prc.StartInfo.Arguments);
      lp.Flush ();
      // The REG.EXE call blocks until the process ends.
      prc.StartInfo.UseShellExecute        = false;
      prc.StartInfo.RedirectStandardOutput = true;
      prc.Start ();
      prc.WaitForExit ();
    }
  } catch (Exception e) {
      MessageBox.Show (e.Message, "Error: ECfg_Click", MessageBoxButtons.OK, MessageBoxIcon.Hand);
  }
}

// Import configuration ...
private void ICfg_Click (Object s, EventArgs a) {
  try {
    string file;
    string path = Environment.GetEnvironmentVariable ("HOMEDRIVE") + Environment.GetEnvironmentVariable ("HOMEPATH");
    if (path[path.Length - 1] == '\\') file = path + @"SCCM-Reporter.reg";
    else file = path + @"\SCCM-Reporter.reg";
    using (Process prc = new Process ()) {
      prc.StartInfo.FileName  = "REG.EXE";
      // Imports the file written by ECfg_Click.
      prc.StartInfo.Arguments = "IMPORT \"" + file + "\"";
      lp.WriteLine (prc.StartInfo.Arguments);
      lp.Flush ();
      prc.StartInfo.UseShellExecute         = false;
      prc.StartInfo.RedirectStandardOutput  = true;
      prc.Start ();
      prc.WaitForExit ();
      // Most settings and all tree nodes are read only in Init, hence the restart notice.
      MessageBox.Show ("SCCM Reporter must be restarted for the settings to take effect!",
          "Info:", MessageBoxButtons.OK, MessageBoxIcon.Hand);
    }
  } catch (Exception e) {
      MessageBox.Show (e.Message, "Error: ICfg_Click", MessageBoxButtons.OK, MessageBoxIcon.Hand);
  }
}

// Exit the application ...
private void Extp_Click (Object s, EventArgs a) {
  try {
    Application.Exit ();
  } catch (Exception e) {
      MessageBox.Show (e.Message, "Error: Extp_Click", MessageBoxButtons.OK, MessageBoxIcon.Hand);
  }
}

// Open the Help File ...
private void Help_Click (Object s, EventArgs a) {
  try {
    // A relative name, opened through the shell from the current working directory.
    Process.Start ("sccmrepo.chm");
  } catch (Exception e) {
      MessageBox.Show (e.Message + " - sccmrepo.chm", "Error: Help_Click", MessageBoxButtons.OK, MessageBoxIcon.Hand);
  }
}

// Open the Info Page, custom Domain ...
private void Info_Click (Object s, EventArgs a) {
  // The page opened depends on whether USERDOMAIN equals one particular domain name.
  string domain = Environment.GetEnvironmentVariable ("USERDOMAIN");
  string addres = "https://www.reporter-vendor.example/";
  if (String.Compare (domain, "GARRIDOR") == 0)
    addres = "https://intranet.customer.example/ws/";
  try {
    Process.Start (addres);
  } catch (Exception e) {
      MessageBox.Show (e.Message, "Error: Info_Click", MessageBoxButtons.OK, MessageBoxIcon.Hand);
  }
}

// ToolBar ...
private void TBar_Click (Object s, ToolBarButtonClickEventArgs a) {
  try {
    // The index in Buttons picks the action: 0 opens the ODBC administrator, 1 rebuilds the
    // include expansion of the recorded node and runs it, 2 only runs it.
    switch (mtbr.Buttons.IndexOf (a.Button)) {
      case 0:   Process.Start ("odbcad32.exe");
                break;
      case 1:   set_icl_col (mreg.get_sval (skey, "_full"), mreg.get_sval (skey, "_name"));
                run_query ();
                break;
      case 2:   run_query ();
                break;
    }
  } catch(Exception e) {
      MessageBox.Show (e.Message, "Error: Tool_Click", MessageBoxButtons.OK, MessageBoxIcon.Hand);
  }
}

// Switch between included Collections and included Devices ...
private void rc01_Click (Object s, EventArgs a) {
  // Runs only for collection queries and not for the root; it stores the chosen rtyp and reruns
  // the query.
  string full = mreg.get_sval (skey, "_full");
  string tkey = SKEY + @"\" + full;
  try {
    if (mtvw.SelectedNode != ttop) {
      int var = mreg.get_dval (tkey, "ipar");
      if (var == 1) {
        if (rc[0].Checked)
          mreg.set_dval (tkey, "rtyp", 3);
        if (rc[1].Checked)
          mreg.set_dval (tkey, "rtyp", 1);
        run_query ();
      }
    }
  } catch (Exception e) {
    MessageBox.Show (e.Message, "Error: rc01_Click", MessageBoxButtons.OK, MessageBoxIcon.Hand);
  }
}

// OK clicked ...
private void bnOK_Click (Object s, EventArgs e) {
  TreeNode node;
  string incl, inco, stmt, path;
  // The iact left by the last dialog opener selects the action: 0 settings, 1 new query, 2 edit.
  int iact = mreg.get_dval (skey, "iact");
  int ipar = mreg.get_dval (skey, "ipar");
  int var;
  uint val;
  string name = mreg.get_sval (skey, "_name");
  string full = mreg.get_sval (skey, "_full");
  string tkey = SKEY + @"\" + full;
  
  try {
    switch (iact) {
      case 0:     // Set persistent Values ...
                  // A connect string longer than 4 characters is saved together with the database
                  // name, defaulting to "SCCM", and the program exits, because cstr is read only
                  // in Init. Settings are opened only from the root, so tkey equals skey here.
                  if (ed[1].Text.Length > 4) {
                    if (ed[0].Text.Length == 0) ed[0].Text = "SCCM";
                    mreg.set_sval (tkey, "DB", ed[0].Text);
                    mreg.set_sval (tkey, "ConnectString", ed[1].Text);
                    Application.Exit ();
                  }
                  // The root directory takes effect immediately for later reports.
                  mreg.set_sval (skey, "RootDirectory", ed[2].Text);
                  RDIR = ed[2].Text;
                  mgrp.Hide ();
                  bset = false;
                  break;
      case 1:     // Write new Query to Registry (New Query)...
                  // Names are checked against every query node in every category.
                  for (var = 0; var < tcnd.Count; var ++) {
                    if (String.Compare (ed[1].Text, tcnd[var].Text) == 0) {
                      MessageBox.Show ("Node already exists!");
                      return;
                    }
                  }
                  // The new key goes below the recorded category, and the new node below
                  // tnod[ipar], where ipar is the category index stored by the click.
                  if (ed[1].Text.Length > 0) {
                    tkey += @"\" + ed[1].Text;
                    node = new TreeNode (ed[1].Text);
                    node.ImageIndex = 7;
                    node.SelectedImageIndex = 7;
                    tcnd.Add (node);
                    tnod[ipar].Nodes.Add (node);
                    mtvw.Sort ();
                    mreg.new_skey (tkey);
                    // Collection queries store the checked names and ipar 1; other queries store
                    // no ipar, so run_query sends them to get_sql_res.
                    if (mlvw.Visible) {
                      incl = ed[3].Text;
                      mreg.set_sval (tkey, "incl", incl);
                      mreg.set_dval (tkey, "ipar", 1);    // Collection query
                    } else {
                      stmt = ed[3].Text;
                      // Line breaks become spaces and each pair of spaces becomes one; three
                      // spaces end up as two.
                      stmt = stmt.Replace ("\r\n", " "); // Remove single
                      stmt = stmt.Replace ("  ", " "); // Remove double
                      mreg.set_sval (tkey, "qstr", stmt);
                    }
                    // Stores the index of the checked view button as vtyp.
                    for (val = 0; val < rb.Length; val ++)
                      if (rb[val].Checked) mreg.set_dval (tkey, "vtyp", val);
                    path = get_path (full);
                    if (!Directory.Exists (RDIR + @"\" + path))
                      Directory.CreateDirectory (RDIR + @"\" + path);
                    tnod[ipar].ExpandAll ();
    } else MessageBox.Show ("Name required!");
                  pnl2.Text = "";
                  break;
      case 2:     // Write new Query to Registry (Modify Query)...
                // The include list is saved and expanded again, and the expanded names are joined
                // into a member query.
                if (mlvw.Visible) {
                  incl = ed[3].Text;
                  // The include list is built again from the new checks.
                  mreg.set_sval (tkey, "incl", incl);
                  set_icl_col (full, name);
                  inco = mreg.get_sval (tkey, "inco");
                  inco = inco.Replace ("'", "''");
                  // Joins the names with OR, so inco "A,B" gives "...CollectionName='A' OR
                  // CL.CollectionName='B' AND CR.Ruletype = 1 ...".
                  inco = inco.Replace (",", "' OR CL.CollectionName='");
                  stmt = CSQL + inco + "' AND CR.Ruletype = 1 AND CR.CollectionID = CL.CollectionID ORDER BY Name";
                  mreg.set_sval (tkey, "qstr", stmt);
                } else {
                  stmt = ed[3].Text;
                  stmt = stmt.Replace ("\r\n", " "); // Remove single
                  stmt = stmt.Replace ("  ", " "); // Remove double
                  mreg.set_sval (tkey, "qstr", stmt);
                }
                for (val = 0; val < rb.Length; val ++)
                  if (rb[val].Checked) mreg.set_dval (tkey, "vtyp", val);
                // The edited query runs at once and its report is rewritten.
                run_query ();
                break;
    }
    mgrp.Hide ();
  } catch (Exception x) {
      MessageBox.Show (x.Message, "Error: bnOK_Click", MessageBoxButtons.OK, MessageBoxIcon.Hand);
  }
}

// Cancle clicked ...
private void bnQT_Click (Object s, EventArgs e) {
  // Only hides the dialog; nothing in the registry changes.
  mgrp.Hide ();
}

/* Click on the column title to sort ... */
private void List_Click (Object s, ColumnClickEventArgs a) {
  // Each click flips the direction; setting a new comparer sorts the list again.
  bsrt = !bsrt;
  mlvw.ListViewItemSorter = new ListViewItemComparer (a.Column);
}

/* ListView CheckedIndexCollection ... */
public void List_Check (object s, EventArgs e) {
  // Rebuilds the include list from the checked rows in list order, as comma-separated names.
  ListView.CheckedIndexCollection checkedItems = mlvw.CheckedIndices;
  ed[3].Text = "";
  foreach (int itme in checkedItems) {
    string name = mlvw.Items[itme].SubItems[0].Text;
    if (ed[3].Text.Length == 0) ed[3].Text = name;
    else                        ed[3].Text = ed[3].Text + "," + name;
  }
  // An empty name field takes the include list as the default query name.
  if (ed[1].Text.Length == 0) ed[1].Text = ed[3].Text;
}

/// <summary>
/// Sorts list rows by one column. Column 1 (device count) compares as integers, so 9 sorts before
/// 10; other columns compare as text. The static bsrt chooses ascending when true and descending
/// when false.
/// </summary>
private class ListViewItemComparer : IComparer {
  private int icol = 0;

  public ListViewItemComparer (int column) {
    icol = column;
  }
  public int Compare (object x, object y) {
    string itmx = ((ListViewItem)x).SubItems[icol].Text;
    string itmy = ((ListViewItem)y).SubItems[icol].Text;
    int ix, iy;
    if (bsrt) {
      if (icol == 1) {
        ix = Convert.ToInt32 (itmx);
        iy = Convert.ToInt32 (itmy);
        return ix - iy;
      } else
        return String.Compare (itmx, itmy);
    } else {
      if (icol == 1) {
        ix = Convert.ToInt32 (itmx);
        iy = Convert.ToInt32 (itmy);
        return iy - ix;
      } else
        return String.Compare (itmy, itmx);
    }
  }
}

}
