// The one short example of the direct payout library. It does the calling screen's part and no more:
// it fills the session, opens a connection for each call, writes the input XML, loads its rows from
// sample-data.sql, calls each job and prints what came back. The database is the one that
// stubs/Oracle.ManagedDataAccess/start-db.sh starts; DIRECTPAYOUT_DB overrides its connection string.
using System;
using System.Data;
using System.IO;
using System.Linq;
using static Callingscreen;

// One date serves every date parameter, so Autobenformula's check that tdEffectivedate is not
// after tdFinupto holds.
DateTime ldTransactiondate = new DateTime(2026, 12, 11);
directpayout.directpayout loDirectpayout = new directpayout.directpayout();
Ldcommon.ldclasslibrary loSession;
// Resets the job tables first, so each run starts from the same rows.
Loadsampledata();

// SaveDirectpayout: a pass, a hold, and a payout whose balance goes to a destination account.
string lcXmlfile = Payoutxml("B01");
// Autobenformula disposes the session's connection and nulls gcConn, so each call gets a fresh
// session.
loSession = Session("H000");
Console.WriteLine("SaveDirectpayout: " + loDirectpayout.SaveDirectpayout(loSession, lcXmlfile, ldTransactiondate, ldTransactiondate, 1, 0) + " " + loSession.gcErrormessage);
// Query opens its own connection, so these reads do not depend on the state a job leaves the
// session's connection in.
Print(Query("select rpa_exdpid, rpa_excltcode, requestseqno, rpa_estatus, rpa_requestid, rpa_apporderno, rpa_tostock_exchange, creditquantity from rpa_benright_dtls order by requestseqno, rpa_requestid"));
Print(Query("select dpid, clientid, hostseqno, requestid, quantity, isinno, stockexchangecode, passflag from tbl_directpayout_dtls order by hostseqno, passflag"));
Print(Query("select dpid, acctid, seqnumber, tradeflag from tbl_usedirectbenificiaryright_dtls order by seqnumber"));
Print(Query("select transfer_order_no, sequence_no, sdpid, sacctid, recid, exchangecode, debitqty, creditqty, lodgeno, lodgebook, source, consecutive from tbl_rights_payoutpb_mass order by sequence_no"));

// ExportDirectpayout: the bank payout files into the example's folder.
loSession = Session("H000");
DataTable loFiles = loDirectpayout.ExportDirectpayout(loSession, "", gcFolder, out DataTable loPayouts);
Console.WriteLine("ExportDirectpayout: " + (loPayouts == null ? "no payouts " : loPayouts.Rows.Count + " payouts ") + loSession.gcErrormessage);
PrintFiles(loFiles, "FILENAME");

// ExportDirectNewpayout: the day's position files, and the exports it logged.
loSession = Session("H000");
loFiles = loDirectpayout.ExportDirectNewpayout(loSession, "", gcFolder, out DataTable loPositions, ldTransactiondate, 0, 0, 0);
Console.WriteLine("ExportDirectNewpayout: " + (loPositions == null ? "no positions " : loPositions.Rows.Count + " positions ") + loSession.gcErrormessage);
PrintFiles(loFiles, "FILEPATH");
Print(Query("select exportseq, transactiondate, userfilename from bl_exportfilelog order by exportseq"));

// Autobenformula: the cleared stock the screen offers, more than the AAA and BBB needs, as branch B01.
lcXmlfile = Clearedstockxml();
// H001 starts with "H" but is not "H000", and gnSubho is 0, so Autobenformula restricts
// settlements to gcBranchcode, B01.
loSession = Session("H001");
DataSet loAssigned = loDirectpayout.Autobenformula(1, 1, ldTransactiondate, ldTransactiondate, ldTransactiondate, 0, "", "", 0, 0, 0, "", 0, "", loSession, "", 0, "",
    new LdAddon.ldclasslibrary(), 0, 0, lcXmlfile, 0, 0, ldTransactiondate, 0, ldTransactiondate, 0, 0, 0, 0, ldTransactiondate, 0, 0, 0, 0, 0, 0, 0, 0);
Console.WriteLine("Autobenformula: " + loSession.gcErrormessage);
// A failed call returns null, which Print skips.
Print(loAssigned?.Tables[0]);
Print(loAssigned?.Tables[1]);

// Autobenmarginformula: the margin-benefit stock the screen offers, assigned against the membership margin shortfall
// (tnIgnoremaxlogic 1, tnMembernetMargin 1), then against the value of stock required (0).
lcXmlfile = Marginbenefitxml();
foreach (int tnIgnoremaxlogic in new[] { 1, 0 })
{
    loSession = Session("H000");
    DataSet loMargin = loDirectpayout.Autobenmarginformula("", 1, "", 25, ldTransactiondate, 0, 0, 0, 1, ldTransactiondate, ldTransactiondate, "", "", false, 0, 0, 0, 0, "", "", "", "1", 0, 0,
        loSession, 0, "", 0, 0, 0, 0, 0, 0, ldTransactiondate, ldTransactiondate, 0, 0, "", 0, 0, ldTransactiondate, "", 0, 0, 0, ldTransactiondate, ldTransactiondate, 0, 0, 0,
        ldTransactiondate, 0, 0, 0, "", tnIgnoremaxlogic, 0, lcXmlfile, "", false, 0, 0, 0, ldTransactiondate, 0, 0, 0, 0, 0, 0, ldTransactiondate, 0, 0, 0, 0, tnIgnoremaxlogic,
        new LdAddon.ldclasslibrary(), 0, 0, 0, 0, 0, 0, 0, 0);
    Console.WriteLine("Autobenmarginformula, tnIgnoremaxlogic " + tnIgnoremaxlogic + ": " + loSession.gcErrormessage);
    Print(loMargin?.Tables[0]);
    Print(loMargin?.Tables[1]);
}

// CuspaSmsemail: the payout SMS of each beneficiary of branch G01, as a head-office login.
loSession = Session("H000");
DataTable loSms = loDirectpayout.CuspaSmsemail(1, " and Giving_branch = 'G01'", loSession, ldTransactiondate);
Console.WriteLine("CuspaSmsemail: " + loSession.gcErrormessage);
// A null table prints no lines.
foreach (DataRow loRow in loSms?.Rows.Cast<DataRow>() ?? new DataRow[0])
    Console.WriteLine("  " + loRow["Beneficiary"] + " (PIN " + loRow["Pinverified"] + "): " + Convert.ToString(loRow["TransactionSMSText"]).Replace("\n", " / "));

void Print(DataTable toTable)
{
    if (toTable == null)
        return;
    // A header line of column names, then one line per row.
    Console.WriteLine("  " + string.Join(" | ", toTable.Columns.Cast<DataColumn>().Select(loColumn => loColumn.ColumnName)));
    foreach (DataRow loRow in toTable.Rows)
        Console.WriteLine("  " + string.Join(" | ", loRow.ItemArray.Select(loValue => Convert.ToString(loValue))));
}

void PrintFiles(DataTable toFiles, string tcColumn)
{
    // Rows holding DBNull in the column are skipped. The others must name existing files, or
    // ReadAllLines throws.
    foreach (DataRow loRow in toFiles?.Rows.Cast<DataRow>().Where(loRow => loRow[tcColumn] != DBNull.Value) ?? new DataRow[0])
    {
        Console.WriteLine("  " + loRow[tcColumn]);
        foreach (string lcLine in File.ReadAllLines(Convert.ToString(loRow[tcColumn])))
            Console.WriteLine("    " + lcLine);
    }
}
