/// <summary>
/// Plain data holder with public fields: the integers start at zero and the strings stay null until
/// assigned.
/// </summary>
public class CDBT
{
    public int dtyp, tc;
    public string cstr, ctyp, name, rdir, vers;
    public CDBT()
    {
        dtyp = 0;
        tc = 0;
    }
}
