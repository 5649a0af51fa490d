/*
 * Runs a query through ODBC, OLE DB or SQL Server, picking the provider from the connection
 * string, and keeps the result in memory: column names in fld and tab-joined row strings in res.
 * csv_tab writes that result to a file and sql_clr empties it; a new sql_tab call also replaces
 * it. Errors are not thrown: the method sets err, logs to the optional writer lp and returns 0.
 * frmt_str separately breaks a SQL string into lines for display.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.SqlClient;

public class CSQL
{
    /// <summary>
    /// Optional log writer owned by the caller; when it is null, nothing is logged.
    /// </summary>
    private StreamWriter lp;
    private OdbcDataReader obdr;
    private OleDbDataReader oldr;
    private SqlDataReader sqdr;

    /// <summary>
    /// Column names of the last result, filled only when the result had rows.
    /// </summary>
    public List<string> fld = new List<string>();
    /// <summary>
    /// One string per row, with the columns joined by tabs in field order.
    /// </summary>
    public List<string> res = new List<string>();
    /// <summary>
    /// Last error message prefixed with CSQL::; it is cleared at the start of each sql_tab.
    /// </summary>
    public string err = "";
    /// <summary>
    /// Scratch buffer for the row being assembled, reset to empty after each row.
    /// </summary>
    public string row = "";
    /// <summary>
    /// When set, successful queries are logged as well, which needs a non-null log writer; errors
    /// are logged whenever a log writer was given.
    /// </summary>
    public bool bvrb = false;

    public CSQL(StreamWriter fp)
    {
        lp = fp;
        if (lp != null)
        {
            lp.WriteLine("CSQL ()");
            lp.Flush();
        }
    }

    // cstr Variable will store your connection string
    // qstr Variable will store your Select query(SQL command)

    public int sql_tab(string cstr, string qstr)
    {
        // Returns the number of rows read, or 0 on error. An empty result also gives 0, so check
        // err to tell the two apart.
        string mtyp = "UNKNOWN";
        string src;
        int ii;
        OdbcConnection  dbcO;
        OdbcCommand     cmdO;
        OleDbConnection dbcL;
        OleDbCommand    cmdL;
        SqlConnection   dbcN;
        SqlCommand      cmdN;
        byte[] rb;

        try
        {
            // Earlier results are discarded first, so a failed query leaves fld and res empty or
            // only partly filled.
            err = "";
            fld.Clear();
            res.Clear();

            // for ODBC : DSN=xxx_LIVE
            // for OLE  : Provider=xxx;Data Source=x.x.x.x;Database=xxx;Integrated Security=False;UID=xxx;Password=xxx;Database=xxx_LIVE"
            // for SQL  : Data Source=x.x.x.x; Database=xxx_LIVE; Integrated Security=False;UID=xxx;Password=xxx; Connect Timeout=15;

            if (cstr.Contains("DSN="))
            {
                // The tests are case-sensitive substring matches checked in this order: DSN=
                // selects ODBC, otherwise Provider= selects OLE DB, and anything else goes to
                // SqlClient.
                mtyp = "ODBC";

                using (dbcO = new OdbcConnection(cstr))
                {
                    using (cmdO = new OdbcCommand(qstr, dbcO))
                    {
                        dbcO.Open();
                        obdr = cmdO.ExecuteReader();

                        // Read Records from the database    
                        if (obdr.HasRows)
                        {
                            // Names are read only inside the HasRows check, so a query that
                            // returns no rows leaves fld empty, and csv_tab then writes an empty
                            // header line.
                            for (ii = 0; ii < obdr.FieldCount; ii++) fld.Add(obdr.GetName(ii));
                            while (obdr.Read())
                            {
                                for (ii = 0; ii < obdr.FieldCount; ii++)
                                {
                                    // Binary columns become lowercase hex, two digits per byte, so
                                    // bytes 0x0A, 0xFF give 0aff. Other values use ToString, so a
                                    // database NULL becomes an empty string.
                                    if (obdr[ii].GetType().Name == "Byte[]")
                                    {
                                        src = "";
                                        rb = (byte[])obdr[ii];
                                        for (int i = 0; i < rb.Length; i++)
                                        {
                                            src += rb[i].ToString("x2");
                                        }
                                    }
                                    else src = obdr[ii].ToString();
                                    // The first column starts the row and later ones follow a tab,
                                    // so a value that itself contains a tab shifts the columns
                                    // after it.
                                    if (ii == 0) row = src;
                                    else row = row + "\t" + src;
                                }
                                res.Add(row);
                                row = "";
                            }
                        }

                        obdr.Close();
                    }
                }
            }
            else if (cstr.Contains("Provider="))
            {
                mtyp = "OleDb";

                dbcL = new OleDbConnection(cstr);
                using (dbcL)
                {
                    cmdL = new OleDbCommand(qstr, dbcL);
                    using (cmdL)
                    {
                        dbcL.Open();
                        oldr = cmdL.ExecuteReader();

                        // Read Records from the database    
                        if (oldr.HasRows)
                        {
                            for (ii = 0; ii < oldr.FieldCount; ii++) fld.Add(oldr.GetName(ii));
                            while (oldr.Read())
                            {
                                for (ii = 0; ii < oldr.FieldCount; ii++)
                                {
                                    if (oldr[ii].GetType().Name == "Byte[]")
                                    {
                                        src = "";
                                        rb = (byte[])oldr[ii];
                                        for (int i = 0; i < rb.Length; i++)
                                        {
                                            src += rb[i].ToString("x2");
                                        }
                                    }
                                    else src = oldr[ii].ToString();
                                    if (ii == 0) row = src;
                                    else row = row + "\t" + src;
                                }
                                res.Add(row);
                                row = "";
                            }
                        }
                    }
                }
            }
            else
            {
                mtyp = "ADO.NET";

                dbcN = new SqlConnection(cstr);
                using (dbcN)
                {
                    cmdN = new SqlCommand(qstr, dbcN);
                    using (cmdN)
                    {
                        dbcN.Open();
                        sqdr = cmdN.ExecuteReader();

                        // Read Records from the database    
                        if (sqdr.HasRows)
                        {
                            for (ii = 0; ii < sqdr.FieldCount; ii++) fld.Add(sqdr.GetName(ii));
                            while (sqdr.Read())
                            {
                                for (ii = 0; ii < sqdr.FieldCount; ii++)
                                {
                                    if (sqdr[ii].GetType().Name == "Byte[]")
                                    {
                                        src = "";
                                        rb = (byte[])sqdr[ii];
                                        for (int i=0; i < rb.Length; i++)
                                        {
                                            src += rb[i].ToString("x2");
                                        }
                                    }
                                    else src = sqdr[ii].ToString();
                                    if (ii == 0) row = src;
                                    else row = row + "\t" + src;
                                }
                                res.Add(row);
                                row = "";
                            }
                        }

                        sqdr.Close();
                    }
                }
            }

            if (bvrb)
            {
                lp.WriteLine("CSQL::sql_tab ({0}) {1} OK ...", qstr, mtyp);
                lp.Flush();
            }
        }
        catch (Exception e)
        {
            err = "CSQL::" + e.Message;
            if (lp != null)
            {
                lp.WriteLine("CSQL::sql_tab ({0}) {1}, {2}", qstr, mtyp, e.Message);
                lp.Flush();
            }
            // res and fld keep whatever was read before the failure.
            return (0);
        }

        return (res.Count);
    }

    /// <summary>
    /// Writes fld as a comma-separated header, then each res row with its tabs turned into commas,
    /// creating or overwriting file. Values are not quoted, so a comma inside a value adds a
    /// column. It returns 0 whether or not it succeeds; on failure err is set.
    /// </summary>
    public int csv_tab(string file)
    {
        StreamWriter fw;
        string src = "";
        int ii;
        int ij;

        try
        {
            using (fw = new StreamWriter(file))
            {
                for (ii = 0; ii < fld.Count; ii++)
                {
                    if (ii == 0) src = fld[ii];
                    else src = src + "," + fld[ii];
                }

                fw.WriteLine(src);
                fw.Flush();

                for (ij = 0; ij < res.Count; ij++)
                {
                    src = res[ij];
                    src = src.Replace("\t", ",");
                    fw.WriteLine(src);
                }

                fw.Flush();
            }
        }
        catch (Exception e)
        {
            err = "CSQL::" + e.Message;
            if (lp != null)
            {
                lp.WriteLine("CSQL::csv_tab ({0}) {1}", file, e.Message);
                lp.Flush();
            }
            return (0);
        }

        return (0);
    }

	// -- clean SQL stmt

    public string frmt_str(string qstr)
    {
        // Inserts CR LF line breaks around SQL keywords and after each comma for display. Matching
        // is case-sensitive and not limited to whole words, so AND inside BRAND is split too,
        // while lowercase keywords are left unchanged.
        string src = qstr;

        try
        {
            // Order matters here. A ' SELECT' with a space before it first gets a break in front,
            // and then every SELECT, that one included, gets a break after it. LEFT JOIN becomes a
            // break, LEFT, a space, a break, JOIN and a break.
            src = src.Replace(" SELECT", "\r\nSELECT");
            src = src.Replace("SELECT", "SELECT\r\n");
            src = src.Replace("FROM", "\r\nFROM\r\n");
            src = src.Replace("LEFT", "\r\nLEFT");
            src = src.Replace("RIGHT", "\r\nRIGHT");
            src = src.Replace("JOIN", "\r\nJOIN\r\n");
            src = src.Replace("WHERE", "\r\nWHERE\r\n");
            src = src.Replace("AND", "\r\nAND\r\n");
            src = src.Replace(" OR ", " OR\r\n ");
            src = src.Replace("ORDER BY", "\r\nORDER BY\r\n");
            // Commas are split last and wherever they occur, including inside strings or function
            // calls, so a,b becomes a, then a line break and b.
            src = src.Replace(",", ",\r\n");
        }
        catch (Exception e)
        {
            if (lp != null)
            {
                lp.WriteLine("CSQL::frmt_str ({0}) {1}", qstr, e.Message);
                lp.Flush();
            }
        }

        return (src);
    }
	
    /// <summary>
    /// Empties the stored result but leaves err unchanged; the return value is always 0.
    /// </summary>
    public int sql_clr()
    {
        fld.Clear();
        res.Clear();
        return (0);
    }

    ~CSQL()
    {
        // The log writer may be closed before this object is collected; an exception thrown here
        // would end the process.
        try
        {
            if (lp != null)
            {
                lp.WriteLine("~CSQL ()");
                lp.Flush();
            }
        }
        catch (Exception)
        {
        }
    }
}
