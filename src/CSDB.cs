/// <summary>
/// Plain record of one data source's settings; dtyp and tc start at zero.
/// </summary>
public class CSDB
{
    public string name;
    public string vers;
    public string rdir;
    public string ctyp;
    public string cstr;
    public int dtyp;
    public int tc;

    public CSDB()
    {
        dtyp = 0;
        tc = 0;
    }
}
