using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class StartTests {
  [Fact]
  public void Start_builds_tree_seeds_queries_and_loads_resources () {
    sccmrepo form = Program.Form;
    TreeView tree = Program.Get<TreeView> ("mtvw");
    string[] cats = Program.Get<string[]> ("MTXT");
    string[] msql = Program.Get<string[]> ("MSQL");
    TreeNode root = tree.Nodes[0];
    Assert.Equal ("SCCM Reporter", root.Text);
    Assert.Equal (12, root.Nodes.Count);
    for (int i = 0; i < cats.Length; i ++) {
      Assert.Equal (cats[i], root.Nodes[i].Text);
      Assert.Equal (msql[i], Program.Reg.get_sval (Program.KEY + @"\" + cats[i], "qstr"));
    }
    Assert.Equal (4, root.Nodes[0].Nodes.Count);
    Assert.Equal (7, root.Nodes[8].Nodes.Count);
    // The stored sub-queries come back from the registry under their category (Mono lower-cases key names).
    string disk = Program.Get<string[]> ("ETXT")[0];
    Assert.Contains (root.Nodes[8].Nodes.Cast<TreeNode> (), n => string.Equals (n.Text, disk, StringComparison.OrdinalIgnoreCase));
    Assert.Equal (Program.Get<string[]> ("ESQL")[0], Program.Reg.get_sval (Program.KEY + @"\All Systems\" + disk, "qstr"));
    // The placeholders are white; a bitmap that did not come from the resources stays transparent.
    Assert.Equal (16, form.Icon.Width);
    Bitmap[] bm = Program.Get<Bitmap[]> ("bm");
    for (int i = 0; i < 9; i ++)
      Assert.Equal (Color.White.ToArgb (), bm[i].GetPixel (0, 0).ToArgb ());
    Assert.Equal (3, Program.Get<ToolBar> ("mtbr").Buttons.Count);
    Assert.Equal (11, Program.Get<ImageList> ("miml").Images.Count);
  }
}
