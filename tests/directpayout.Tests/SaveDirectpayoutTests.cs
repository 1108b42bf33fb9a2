/*
 * Tests of directpayout.SaveDirectpayout, which reads a payout XML and writes payouts, right
 * statuses and transfer rows to the database in one transaction. The assembly-wide attribute below
 * runs all test classes one at a time, because they share the sample database and gcFolder. The
 * checks cover the rows written on success, refusals of bad input, and a failing statement that
 * leaves every table unchanged.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;
using static Callingscreen;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace directpayout.Tests
{
    public class SaveDirectpayoutTests
    {
        private static readonly DateTime mdTransactiondate = new DateTime(2026, 12, 11);

        [Fact]
        public void SavesPayoutsRightsAndTransfersInOneGo()
        {
            Loadsampledata();
            Ldcommon.ldclasslibrary loSession = Session("H000");
            // On success the method returns "Success" and sets the session's connection to null.
            Assert.Equal("Success", new directpayout().SaveDirectpayout(loSession, Payoutxml("B01"), mdTransactiondate, mdTransactiondate, 1, 0));
            Assert.Null(loSession.gcConn);

            // Of the rights without a request id, the first three in sequence become R, and the
            // fourth stays A.
            Assert.Equal("R,R,R,A", string.Join(",", Query("select rpa_estatus from rpa_benright_dtls where rpa_requestid is null order by requestseqno").Rows.Cast<DataRow>().Select(loRow => loRow[0])));
            Assert.Equal("R1 100,R2 50,R3 40,R3B 60", string.Join(",", Query("select rpa_requestid || ' ' || creditquantity from rpa_benright_dtls where rpa_requestid is not null order by rpa_requestid").Rows.Cast<DataRow>().Select(loRow => loRow[0])));
            // Host sequence 3 is split across two ISINs: 40 shares pass and 60 do not.
            Assert.Equal("1 Pass 100 INE000A01011,2 Hold 50 INE000A01011,3 NoPass 60 INE000B01020,3 Pass 40 INE000B01012",
                string.Join(",", Query("select hostseqno || ' ' || passflag || ' ' || quantity || ' ' || isinno from tbl_directpayout_dtls order by hostseqno, passflag").Rows.Cast<DataRow>().Select(loRow => loRow[0])));
            Assert.Equal("E,E,E,N", string.Join(",", Query("select tradeflag from tbl_usedirectbenificiaryright_dtls order by seqnumber").Rows.Cast<DataRow>().Select(loRow => loRow[0])));

            // A debit from the client's account and a credit, sharing one transfer order number.
            DataTable loMass = Query("select transfer_order_no, exchangecode, debitqty, creditqty, lodgeno, lodgebook from tbl_rights_payoutpb_mass where recid = 3 order by sequence_no");
            Assert.Equal(4, loMass.Rows.Count);
            Assert.Equal(loMass.Rows[0]["transfer_order_no"], loMass.Rows[1]["transfer_order_no"]);
            Assert.NotEqual(loMass.Rows[1]["transfer_order_no"], loMass.Rows[2]["transfer_order_no"]);
            // Rows 0 and 1 are the debit and credit of one transfer, and row 2 begins the next
            // pair. Each debit has exchange NS and lodge number NoPass, and its credit has
            // exchange NSE with the credited quantity.
            Assert.Equal("NS 40 0 NoPass,NSE 0 40 R3,NS 60 0 NoPass,NSE 0 60 10000003",
                string.Join(",", loMass.Rows.Cast<DataRow>().Select(loRow => loRow["exchangecode"] + " " + loRow["debitqty"] + " " + loRow["creditqty"] + " " + loRow["lodgeno"])));
        }

        [Fact]
        public void RefusesAMissingFileNameOrFileOrConnection()
        {
            Ldcommon.ldclasslibrary loSession = Session("H000");
            // An empty file name is refused before the file or the connection is touched.
            Assert.Null(new directpayout().SaveDirectpayout(loSession, "", mdTransactiondate, mdTransactiondate, 1, 0));
            Assert.Equal("XML File Name Not Provided!", loSession.gcErrormessage);

            loSession = Session("H000");
            Assert.Null(new directpayout().SaveDirectpayout(loSession, gcFolder + "missing.xml", mdTransactiondate, mdTransactiondate, 1, 0));
            Assert.Equal("XML File " + gcFolder + "missing.xml NOT FOUND!", loSession.gcErrormessage);

            loSession = Session("H000");
            // With the connection closed, a valid XML is still refused with "Connection Failed".
            loSession.gcConn.Close();
            Assert.Null(new directpayout().SaveDirectpayout(loSession, Payoutxml("B01"), mdTransactiondate, mdTransactiondate, 1, 0));
            Assert.Equal("Connection Failed", loSession.gcErrormessage);
        }

        [Fact]
        public void AStatementThatFailsWritesNothing()
        {
            Loadsampledata();
            Ldcommon.ldclasslibrary loSession = Session("H000");
            // A branch code longer than the column fails the transfer insert after the status update ran.
            Assert.Null(new directpayout().SaveDirectpayout(loSession, Payoutxml("BRANCH-CODE-TOO-LONG"), mdTransactiondate, mdTransactiondate, 1, 0));
            Assert.StartsWith("Error: ", loSession.gcErrormessage);
            // Both transfer tables are empty, so the inserts that ran before the failure were
            // undone.
            Assert.Equal(0, Query("select * from tbl_rights_payoutpb_mass").Rows.Count + Query("select * from tbl_directpayout_dtls").Rows.Count);
            // All four rights still have status A, so the status update was rolled back with the
            // rest.
            Assert.Equal(4, Query("select * from rpa_benright_dtls where rpa_estatus = 'A'").Rows.Count);
        }
    }
}
