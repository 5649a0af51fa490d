/*
 * Writes an HTML page piece by piece through one shared StreamWriter, fp, which the caller must
 * open and assign before use and close afterwards, since no method here disposes it. A page is
 * built by calling the pieces in document order: htm_top, a style block, then headings, lists,
 * tables and forms, and finally htm_end, which flushes. Nearly every method catches any exception
 * and only prints it to the console, so a null writer or a failed write does not stop the caller;
 * tab_end lets errors through. Text arguments are inserted as given, so any markup in them is
 * kept.
 */
using System;
using System.Collections.Generic;
using System.IO;

public class CHTM
{
    /// <summary>
    /// Output target shared by every method except htm_css; it stays null until the caller sets it.
    /// </summary>
    public StreamWriter fp = null;

    public CHTM()
    {
        Console.WriteLine("CHTM ()");
    }

    /// <summary>
    /// Creates or overwrites base.css in the current working directory and does not use fp. Its
    /// rules match the inline block from htm_stz: 80% body text and grey headings.
    /// </summary>
    public void htm_css() {
        StreamWriter ofc = new StreamWriter("base.css");

        try {
            ofc.WriteLine("/* base.css */");
            ofc.WriteLine();
            ofc.WriteLine("body {color:#000000; font-family:Verdana, Arial, Helvetica; font-size: 80%;}");
            ofc.WriteLine(" .h2 {color:#999999; font-family:Verdana, Arial, Helvetica; font-size:200%; padding-top:20px; padding-bottom:20px;}"); 
            ofc.WriteLine(" .h3 {color:#999999; font-family:Verdana, Arial, Helvetica; font-size:150%; padding-top:10px; padding-bottom:10px;}"); 
            ofc.WriteLine(" .h4 {color:#999999; font-family:Verdana, Arial, Helvetica; font-size:120%; padding-top:10px; padding-bottom:10px;}"); 
            ofc.WriteLine("  th {color:#000000; font-family:Verdana, Arial, Helvetica; font-size: 60%;}");
            ofc.WriteLine("  td {color:#000000; font-family:Verdana, Arial, Helvetica; font-size: 60%;}");
            ofc.Close();
        } catch (Exception e) {
            Console.WriteLine("CHTM::htm_css () " + e.Message);
        }
    }

    /// <summary>
    /// Inline style block with smaller body text (60%) and blue h3 and h4 headings; htm_stz writes
    /// the same block with 80% body text and grey headings.
    /// </summary>
    public void htm_sty() {
        try {
            fp.WriteLine("<style>");
            fp.WriteLine("<!--");
            fp.WriteLine("  body {color:#000000; font-family:Verdana, Arial, Helvetica; font-size: 60%;}");
            fp.WriteLine("   .h2 {color:#999999; font-family:Verdana, Arial, Helvetica; font-size:200%; padding-top:20px; padding-bottom:20px;}");
            fp.WriteLine("   .h3 {color:#3333cc; font-family:Verdana, Arial, Helvetica; font-size:150%; padding-top:10px; padding-bottom:10px;}");
            fp.WriteLine("   .h4 {color:#3333cc; font-family:Verdana, Arial, Helvetica; font-size:120%; padding-top:10px; padding-bottom:10px;}");
            fp.WriteLine("    th {color:#000000; font-family:Verdana, Arial, Helvetica; font-size: 60%;}");
            fp.WriteLine("    td {color:#000000; font-family:Verdana, Arial, Helvetica; font-size: 60%;}");
            fp.WriteLine("-->");
            fp.WriteLine("</style>");
            fp.WriteLine("");
        } catch (Exception e) {
            Console.WriteLine("CHTM::htm_sty () " + e.Message);
        }
    }

    public void htm_stz() {
        try {
            fp.WriteLine("<style>");
            fp.WriteLine("<!--");
            fp.WriteLine("  body {color:#000000; font-family:Verdana, Arial, Helvetica; font-size: 80%;}");
            fp.WriteLine("   .h2 {color:#999999; font-family:Verdana, Arial, Helvetica; font-size:200%; padding-top:20px; padding-bottom:20px;}");
            fp.WriteLine("   .h3 {color:#999999; font-family:Verdana, Arial, Helvetica; font-size:150%; padding-top:10px; padding-bottom:10px;}");
            fp.WriteLine("   .h4 {color:#999999; font-family:Verdana, Arial, Helvetica; font-size:120%; padding-top:10px; padding-bottom:10px;}");
            fp.WriteLine("    th {color:#000000; font-family:Verdana, Arial, Helvetica; font-size: 60%;}");
            fp.WriteLine("    td {color:#000000; font-family:Verdana, Arial, Helvetica; font-size: 60%;}");
            fp.WriteLine("-->");
            fp.WriteLine("</style>");
            fp.WriteLine("");
        } catch (Exception e) {
            Console.WriteLine("CHTM::htm_stz () " + e.Message);
        }
    }

    /// <summary>
    /// Writes the charset meta line first, then opens html and body; htm_end writes the matching
    /// closing tags.
    /// </summary>
    public void htm_top() {
        try {
            fp.WriteLine("<meta http-equiv='Content-Type' content='text/html; charset=UTF-8'>");
            fp.WriteLine("");
            fp.WriteLine("<html>");
            fp.WriteLine("<body>");
            fp.WriteLine("");
        } catch (Exception e) {
            Console.WriteLine("CHTM::htm_top () " + e.Message);
        }
    }

    /// <summary>
    /// Writes a head element with the given title at the current position, so where it lands in the
    /// page depends on when it is called relative to htm_top.
    /// </summary>
    public void htm_tit(string s) {
        try {
            fp.WriteLine("<head><title>" + s + "</title></head>");
            fp.WriteLine("");
        } catch (Exception e) {
            Console.WriteLine("CHTM::htm_tit () " + e.Message);
        }
    }

    /// <summary>
    /// u becomes the href and s the visible text, followed by a blank line.
    /// </summary>
    public void htm_lnk(string u, string s) {
        try {
            fp.WriteLine("<a href= '{0}'>{1}</a>", u, s);                 
            fp.WriteLine();
        } catch (Exception e) {
            Console.WriteLine("CHTM::htm_lnk () " + e.Message);
        }
    }

    public void htm_img(string s, string a) {
        try {
            fp.WriteLine("<img src='{0}' alt='{1}'/>", s, a);
            fp.WriteLine("");
        } catch (Exception e) {
            Console.WriteLine("CHTM::htm_img () " + e.Message);
        }
    }

    /// <summary>
    /// i picks the wrapper: 0 appends a line break, 1 starts a paragraph, 2 to 4 use the heading
    /// div classes from the style block, and 5 uses a code element. Any other value writes only the
    /// trailing blank line.
    /// </summary>
    public void htm_tag(string s, int i) {
        try {
            switch (i) {
            case 0:
                fp.WriteLine("{0}<br>", s);
                break;
            case 1:
                fp.WriteLine("<p>{0}", s);
                break;
            case 2:
                fp.WriteLine("<div class='h2'>{0}</div>", s);
                break;
            case 3:
                fp.WriteLine("<div class='h3'>{0}</div>", s);
                break;
            case 4:
                fp.WriteLine("<div class='h4'>{0}</div>", s);
                break;
            case 5:
                fp.WriteLine("<code>{0}</code>", s);
                break;
            }

            fp.WriteLine("");
        } catch (Exception e) {
            Console.WriteLine("CHTM::htm_tag () " + e.Message);
        }
    }

    /// <summary>
    /// Works like the heading cases of htm_tag but puts an anchor named '#' plus l in front, so l =
    /// intro gives the anchor name #intro. An i outside 2 to 4 writes only the blank line.
    /// </summary>
    public void htm_stg(string l, string s, int i) {
        try {
            switch (i) {
            case 2:
                fp.WriteLine("<a name='#{0}'></a><div class='h2'>{1}</div>", l, s);
                break;
            case 3:
                fp.WriteLine("<a name='#{0}'></a><div class='h3'>{1}</div>", l, s);
                break;
            case 4:
                fp.WriteLine("<a name='#{0}'></a><div class='h4'>{1}</div>", l, s);
                break;
            }

            fp.WriteLine("");
        } catch (Exception e) {
            Console.WriteLine("CHTM::htm_stg () " + e.Message);
        }
    }

    /// <summary>
    /// i is an operation code: 0 and 1 open an ordered or unordered list, 2 adds a plain item, and
    /// 3 and 4 close the lists. 5 and 6 add a link item whose target is s plus .htm or .php, so s =
    /// index gives href index.htm with the text index. The caller must pair each open with the
    /// matching close.
    /// </summary>
    public void htm_lst(string s, int i) {
        try {
            switch (i) {
            case 0:
                fp.WriteLine("<ol>");
                break;
            case 1:
                fp.WriteLine("<ul>");
                break;
            case 2:
                fp.WriteLine("  <li>{0}</li>", s);
                break;
            case 3:
                fp.WriteLine("</ol>");
                fp.WriteLine("");
                break;
            case 4:
                fp.WriteLine("</ul>");
                fp.WriteLine("");
                break;
            case 5:
                fp.WriteLine("  <li><a href= '{0}'>{1}</a></li>", s + ".htm", s);
                break;
            case 6:
                fp.WriteLine("  <li><a href= '{0}'>{1}</a></li>", s + ".php", s);
                break;
            }

        } catch (Exception e) {
            Console.WriteLine("CHTM::htm_lst () " + e.Message);
        }
    }

    /// <summary>
    /// Opens a bordered table; follow it with one tab_col, any number of tab_row calls, and then
    /// tab_end.
    /// </summary>
    public void htm_tab() {
        try {
            fp.WriteLine("<table border=1 cellspacing=0 cellpadding=3 style='border-collapse: collapse' bordercolor='#808080'>");
        }
        catch (Exception e) {
            Console.WriteLine("CHTM::htm_tab () " + e.Message);
        }
    }

    /// <summary>
    /// Splits col on '|' for typ 0 or on a tab for typ 1 and writes one header cell per piece, so
    /// a|b|c gives three cells. Any other typ keeps the two-element default and writes two empty
    /// header cells.
    /// </summary>
    public void tab_col(string col, int typ) {
        string[] arr = { "", "" };
        string htm;

        try {
            fp.WriteLine("<tr>");

            if (typ == 0) arr = col.Split('|');
            if (typ == 1) arr = col.Split('\t');

            foreach (var scol in arr)
            {
                htm = "  <th bgcolor='#e0e0e0'>" + scol + "</th>";
                fp.WriteLine(htm);
            }

            fp.WriteLine("</tr>");
            // The header is flushed at once, while rows are flushed only by tab_end.
            fp.Flush();
        } catch (Exception e) {
            Console.WriteLine("CHTM::tab_col () " + e.Message);
        }
    }

    public void tab_col(List<string> col) {
        try {
            fp.WriteLine("<tr>");

            foreach (var scol in col)
            {
                fp.WriteLine("  <th bgcolor='#e0e0e0'>" + scol + "</th>");
            }

            fp.WriteLine("</tr>");
            fp.Flush();
        }
        catch (Exception e) {
            Console.WriteLine("CHTM::tab_col () " + e.Message);
        }
    }

    /// <summary>
    /// Data-row counterpart of tab_col with the same typ rules. Cells are not padded, so a row
    /// string with fewer separators than the header gives a shorter row.
    /// </summary>
    public void tab_row(string row, int typ) {
        string[] arr = { "", "" };

        try {
            if (typ == 0) arr = row.Split('|');
            if (typ == 1) arr = row.Split('\t');

            fp.WriteLine("<tr>");

            foreach (var srow in arr)
            {
                fp.WriteLine("  <td>" + srow + "</td>");
            }

            fp.WriteLine("</tr>");
        } catch (Exception e) {
            Console.WriteLine("CHTM::tab_row () " + e.Message);
        }
    }

    public void tab_row(List<string> row) {
        try {
            fp.WriteLine("<tr>");

            foreach (var srow in row)
            {
                fp.WriteLine("  <td>" + srow + "</td>");
            }

            fp.WriteLine("</tr>");
        }
        catch (Exception e) {
            Console.WriteLine("CHTM::tab_row () " + e.Message);
        }
    }

    /// <summary>
    /// Closes the table and flushes. It has no try, so a null fp or a failed write throws to the
    /// caller.
    /// </summary>
    public void tab_end() {
        fp.WriteLine("</table>");
        fp.WriteLine("");
        fp.Flush();
    }

    /// <summary>
    /// Builds a search form with one text input per field name, splitting text on any of the
    /// characters in c. Labels are right-padded with spaces to the longest name, and to at least 4
    /// characters. With text = id,customer and c = {','}, ml becomes 8, so id is written followed
    /// by six spaces. Each input is named with the unpadded field name.
    /// </summary>
    public void htm_frm(string text, char[] c) {
        string[] arr;
        string s;
        string z;
        int ml = 4;

        try {
            fp.WriteLine("<form method='post'>");

            arr = text.Split(c);

            foreach (var fld in arr)
            {
                if (fld.Length > ml) ml = fld.Length;
            }

            foreach (var fld in arr)
            {
                z = fld;
                while (z.Length < ml) z += " ";

                s = "  " + z + ": <input type='text' name='" + fld + "' size='10'>";
                fp.WriteLine(s);
            }

            // The submit line is indented by the label width plus the two leading spaces.
            z = "";
            while (z.Length < ml) z += " ";

            fp.WriteLine("  " + z + "  <input type='submit' value='Find'>");

            fp.WriteLine("</form>");
            fp.WriteLine();

        } catch (Exception e) {
            Console.WriteLine("CHTM::htm_frm () " + e.Message);
        }
    }

    /// <summary>
    /// Single-field form: text is the label and name is the posted field name.
    /// </summary>
    public void htm_fld(string text, string name) {
        try {
            fp.WriteLine("<form method='post'>");
            fp.WriteLine("  " + text + ":");
            fp.WriteLine("  <input type='text' name='" + name + "' size='100'>");
            fp.WriteLine("  <input type='submit' value='Find'>");
            fp.WriteLine("</form>");
        } catch (Exception e) {
            Console.WriteLine("CHTM::htm_fld () " + e.Message);
        }
    }

    /// <summary>
    /// Closes body and html and flushes, but leaves fp open for the caller to close.
    /// </summary>
    public void htm_end() {
        try {
            fp.WriteLine("</body>");
            fp.WriteLine("</html>");
            fp.Flush();
        } catch (Exception e) {
            Console.WriteLine("CHTM::htm_end () " + e.Message);
        }
    }

    ~CHTM()
    {
        Console.WriteLine("~CHTM ()");
    }

}
