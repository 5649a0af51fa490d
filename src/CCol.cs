/*
 * Gathers column names into one static list shared by all instances, and each new instance empties
 * that list.
 */
using System.Collections.Generic;

public class CCol
{
    public string name;
    public uint ndev;
    public static List<string> mcol = new List<string>();

    public CCol()
    {
        mcol.Clear();
    }

    public void add_ncol(string ncol)
    {
        mcol.Add(ncol);
    }
}
