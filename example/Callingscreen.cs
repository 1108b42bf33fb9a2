using System;
using System.Data;
using System.IO;
using Oracle.ManagedDataAccess.Client;

/// <summary>
/// The calling screen's part, shared by the example and the tests: a filled session with a new open
/// connection for each call, the input XML as the screen writes it, and the sample rows.
/// DIRECTPAYOUT_DB overrides the connection string of the database that start-db.sh starts.
/// </summary>
public static class Callingscreen
{
    public static readonly string gcConnectionstring = Environment.GetEnvironmentVariable("DIRECTPAYOUT_DB") ?? "User Id=directpayout;Password=directpayout;Data Source=localhost:5432/directpayout";
    public static readonly string gcFolder = Path.Combine(AppContext.BaseDirectory, "out") + Path.DirectorySeparatorChar;

    public static Ldcommon.ldclasslibrary Session(string tcBranchid)
    {
        Ldcommon.ldclasslibrary loLdcommon = new Ldcommon.ldclasslibrary
        {
            gcFirmnumber = "1", gcFinancialyear = "2026-2027", gcUserid = "ADMIN", gcLoginipaddress = "localhost",
            gcBranchid = tcBranchid, gcBranchcode = "B01", gaSubbranchho = new string[0], gaSubbranchcode = new string[0],
            gcConn = new OracleConnection(gcConnectionstring)
        };
        loLdcommon.gcConn.Open();
        return loLdcommon;
    }

    // DataTable.WriteXml with its schema, into gcFolder; the columns are typed by the first row.
    public static string WriteXml(string tcName, string[] taColumns, params object[][] taRows)
    {
        DataTable loTable = new DataTable(tcName);
        for (int lnColumn = 0; lnColumn < taColumns.Length; lnColumn++)
            loTable.Columns.Add(taColumns[lnColumn], taRows[0][lnColumn].GetType());
        foreach (object[] laRow in taRows)
            loTable.Rows.Add(laRow);
        Directory.CreateDirectory(gcFolder);
        string lcFile = gcFolder + tcName + ".xml";
        loTable.WriteXml(lcFile, XmlWriteMode.WriteSchema);
        return lcFile;
    }

    // Empties the job tables and loads sample-data.sql, then any further SQL.
    public static void Loadsampledata(string tcSql = "")
    {
        Query(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "sample-data.sql")) + tcSql);
    }

    public static DataTable Query(string tcSql)
    {
        using OracleConnection loConnection = new OracleConnection(gcConnectionstring);
        loConnection.Open();
        DataTable loTable = new DataTable();
        new OracleDataAdapter(tcSql, loConnection).Fill(loTable);
        return loTable;
    }
}
