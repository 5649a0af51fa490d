/*
 * Calls the helper classes directly and checks what they write or return, without going through
 * the form. The page test gives a CHTM a StreamWriter on a file under Program.Reports, writes
 * every kind of markup through it, and reads the file back after the writer is closed. The
 * registry test uses the shared Program.Reg, and the date test builds its own CDaT and checks its
 * results against the system clock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

// The helper classes' public calls that the program itself does not make.
public class HelperTests {
  [Fact]
  public void Page_writers_write_their_markup () {
    string file = Path.Combine (Program.Reports, "page.htm");
    CHTM htm = new CHTM ();
    // Assigning fp inside the using makes every htm_ and tab_ call below write to page.htm, and
    // the file is closed before it is read back.
    using (htm.fp = new StreamWriter (file)) {
      htm.htm_stz ();
      htm.htm_lnk ("a.htm", "A");
      htm.htm_img ("i.png", "I");
      htm.htm_stg ("top", "Top", 3);
      // The '|' splits "ab|name12" into two fields, and the longer name, six characters, sets the
      // label width. That is why "ab" is followed by four spaces in the assertion below.
      htm.htm_frm ("ab|name12", new[] { '|' });
      htm.htm_fld ("Find", "q");
      htm.htm_tab ();
      htm.tab_col ("N|M", 0);
      htm.tab_row (new List<string> { "1", "2" });
      htm.tab_end ();
    }
    string page = File.ReadAllText (file);
    Assert.Contains ("body {color:#000000; font-family:Verdana, Arial, Helvetica; font-size: 80%;}", page);
    Assert.Contains ("<a href= 'a.htm'>A</a>", page);
    Assert.Contains ("<img src='i.png' alt='I'/>", page);
    Assert.Contains ("<a name='#top'></a><div class='h3'>Top</div>", page);
    // Labels are padded to the longest field name, and the button lines up under the inputs.
    Assert.Contains ("  ab    : <input type='text' name='ab' size='10'>\n  name12: <input", page);
    // Ten spaces come before the submit button: two of margin, six for the label width and two for
    // the ": " after it, so the button sits in the inputs' column.
    Assert.Contains ("\n          <input type='submit' value='Find'>\n</form>", page);
    Assert.Contains ("  Find:\n  <input type='text' name='q' size='100'>", page);
    Assert.Contains ("<th bgcolor='#e0e0e0'>N</th>\n  <th bgcolor='#e0e0e0'>M</th>", page);
    Assert.Contains ("<tr>\n  <td>1</td>\n  <td>2</td>\n</tr>\n</table>", page);
    // htm_css writes base.css in the current directory, which Program.Start sets to the test
    // assembly's folder, so the file is read back by its bare name.
    htm.htm_css ();
    string css = File.ReadAllText ("base.css");
    Assert.StartsWith ("/* base.css */", css);
    Assert.Contains (" .h3 {color:#999999; font-family:Verdana, Arial, Helvetica; font-size:150%;", css);
  }

  [Fact]
  public void Registry_helper_keeps_a_dword_above_the_signed_range () {
    // 0x80000000 is one past int.MaxValue, and the same 32 bits are expected back as a signed int,
    // int.MinValue (-2147483648).
    Program.Reg.set_dval (Program.KEY + @"\Helper", "big", 0x80000000);
    Assert.Equal (int.MinValue, Program.Reg.get_dval (Program.KEY + @"\Helper", "big"));
  }

  [Fact]
  public void Date_helpers_follow_their_rules () {
    CDaT dat = new CDaT ();
    // Monday 1 to Sunday 7.
    DayOfWeek day = DateTime.Now.DayOfWeek;
    // DayOfWeek numbers Sunday as 0, so only Sunday is remapped to 7, and Monday 1 to Saturday 6
    // compare unchanged.
    Assert.Equal (day == DayOfWeek.Sunday ? 7 : (int)day, dat.get_dow ());
    Assert.Equal ("Mo", dat.get_wday (0));
    Assert.Equal ("So", dat.get_wday (6));
    // Index 7 lies past the seven names yet gives an empty string, while -1 throws, so the test
    // holds both edges as they are.
    Assert.Equal ("", dat.get_wday (7));
    Assert.Throws<IndexOutOfRangeException> (() => dat.get_wday (-1));
    Assert.InRange (dat.get_timn (0), 0, 999);
    Assert.InRange (dat.get_timn (2), 0, 59);
    Assert.InRange (dat.get_timn (3), 0, 23);
    Assert.Equal (0, dat.get_timn (4));
    Assert.Matches ("^\\d{4}-\\d\\d-\\d\\d$", dat.get_date (0));
    Assert.Matches ("^\\d\\d-\\d\\d$", dat.get_time (0));
  }
}
