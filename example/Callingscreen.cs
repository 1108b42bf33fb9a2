using System;
using System.Data;
using System.IO;
using Oracle.ManagedDataAccess.Client;

/// <summary>
/// The calling screen's part, shared by the example and the tests: a filled session with a new open
/// connection for each call, the sample input XML as the screen writes it, and the sample rows.
/// DIRECTPAYOUT_DB overrides the connection string of the database that start-db.sh starts.
/// </summary>
public static class Callingscreen
{
    /// <summary>
    /// Read once when the class is first used, so changing DIRECTPAYOUT_DB later in the process has
    /// no effect.
    /// </summary>
    public static readonly string gcConnectionstring = Environment.GetEnvironmentVariable("DIRECTPAYOUT_DB") ?? "User Id=directpayout;Password=directpayout;Data Source=localhost:5432/directpayout";
    /// <summary>
    /// Ends with the separator so a file name can be appended by plain concatenation, as WriteXml
    /// does.
    /// </summary>
    public static readonly string gcFolder = Path.Combine(AppContext.BaseDirectory, "out") + Path.DirectorySeparatorChar;

    /// <summary>
    /// Each call opens a new connection. Autobenformula leaves the session's gcConn disposed and
    /// null, so one session serves one job call.
    /// </summary>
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
        // A column takes the type of its value in the first row. So taRows needs at least one row
        // with no null in it, and later rows must convert to those types.
        for (int lnColumn = 0; lnColumn < taColumns.Length; lnColumn++)
            loTable.Columns.Add(taColumns[lnColumn], taRows[0][lnColumn].GetType());
        foreach (object[] laRow in taRows)
            loTable.Rows.Add(laRow);
        Directory.CreateDirectory(gcFolder);
        string lcFile = gcFolder + tcName + ".xml";
        // The schema is needed: DataTable.ReadXml in Autobenformula cannot infer one, and the
        // schema restores the numeric types its sorts rely on.
        loTable.WriteXml(lcFile, XmlWriteMode.WriteSchema);
        return lcFile;
    }

    // SaveDirectpayout's approved payouts: a pass, a hold, and a payout whose balance goes to a destination account.
    public static string Payoutxml(string tcBranchcode) => WriteXml("payout", new[] { "stockexchangecode", "dpid", "benficiaryid", "erplotid", "netquantity", "approvedquantity", "branchcode", "requestid", "erpapporderno",
        "exchangecode", "dpseqno", "isinno", "passtype", "destbenficiaryid", "destdpid", "balrequestid", "balerpapporderno", "newisinno", "remarks", "consecutiveno" },
        new object[] { "NSE", "IN300001", "10000001", 1, 100d, 100d, "B01", "R1", "O1", "NSE", "D1", "INE000A01011", "D", "", "", "", "", "", "first lot", 1 },
        new object[] { "NSE", "IN300001", "10000001", 2, 50d, 50d, "B01", "R2", "O2", "NSE", "D2", "INE000A01011", "H", "", "", "", "", "", "held", 2 },
        new object[] { "NSE", "IN300002", "10000002", 3, 40d, 100d, tcBranchcode, "R3", "O3", "NSE", "D3", "INE000B01012", "D", "10000003", "IN300003", "R3B", "O3B", "INE000B01020", "with balance", 3 });

    // Autobenformula's cleared stock: more than the AAA and BBB needs.
    public static string Clearedstockxml() => WriteXml("clearedstock", new[] { "scripname", "companycode", "firmnumber", "stockvariation", "cleartransactedqty", "isinno", "cufromqty", "divopt", "iscorrection", "scripqty", "marketlotqty" },
        new object[] { "AAA", 7, 0, 30d, 0d, "INE0AAA01011", 0d, "", "Y", 10d, 5 }, new object[] { "AAA", 7, 0, 20d, 0d, "INE0AAA01011", 0d, "", "Y", 10d, 5 },
        new object[] { "AAA", 7, 0, 10d, 0d, "INE0AAA01011", 0d, "", "Y", 20d, 5 }, new object[] { "AAA", 7, 0, 5d, 0d, "INE0AAA01011", 0d, "", "Y", 10d, 5 },
        new object[] { "BBB", 7, 0, 20d, 0d, "INE0BBB01011", 0d, "", "Y", 10d, 1 }, new object[] { "BBB", 7, 0, 10d, 0d, "INE0BBB01011", 0d, "", "Y", 15d, 1 });

    // Autobenmarginformula's margin-benefit stock at its rate: C001's rows with one of C002's between them by date, a ROM row, C002's settled ("P") row.
    public static string Marginbenefitxml() => WriteXml("marginbenefit", new[] { "client_code", "pool_account", "balfromPOA", "settlement_status", "approval_flag", "Date", "Availableqty", "rate", "assigned_qty",
        "share_sought_to_purchase", "amount", "source", "amount_foreign", "margin_lot_size", "currency" },
        new object[] { "C001", "POOL1", "N", "S", 1d, new DateTime(2026, 12, 1), 10d, 15d, 0d, 0d, 1000d, "CLIENT", 0d, 5, "INR" },
        new object[] { "C002", "POOL1", "N", "S", 1d, new DateTime(2026, 12, 2), 12d, 10d, 0d, 0d, 1000d, "CLIENT", 0d, 1, "INR" },
        new object[] { "C001", "POOL1", "N", "S", 1d, new DateTime(2026, 12, 3), 15d, 20d, 0d, 0d, 1000d, "CLIENT", 0d, 5, "INR" },
        new object[] { "C001", "POOL1", "N", "S", 1d, new DateTime(2026, 12, 4), 20d, 10d, 0d, 0d, 1000d, "CLIENT", 0d, 5, "INR" },
        new object[] { "C001", "POOL2", "N", "S", 1d, new DateTime(2026, 12, 5), 8d, 10d, 0d, 0d, 1000d, "ROM", 0d, 1, "INR" },
        new object[] { "C001", "POOL1", "N", "S", 1d, new DateTime(2026, 12, 6), 10d, 10d, 0d, 0d, 1000d, "CLIENT", 0d, 5, "INR" },
        new object[] { "C002", "POOL1", "N", "P", 1d, new DateTime(2026, 12, 7), 6d, 10d, 0d, 0d, 1000d, "CLIENT", 0d, 1, "INR" });

    // Empties the job tables and loads sample-data.sql, then any further SQL.
    public static void Loadsampledata(string tcSql = "")
    {
        // tcSql follows the file text with no separator, and both go to the database as one
        // command.
        Query(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "sample-data.sql")) + tcSql);
    }

    /// <summary>
    /// Opens its own connection and closes it on return, so it still reads after a job has closed
    /// the session's connection.
    /// </summary>
    public static DataTable Query(string tcSql)
    {
        using OracleConnection loConnection = new OracleConnection(gcConnectionstring);
        loConnection.Open();
        DataTable loTable = new DataTable();
        new OracleDataAdapter(tcSql, loConnection).Fill(loTable);
        return loTable;
    }
}
