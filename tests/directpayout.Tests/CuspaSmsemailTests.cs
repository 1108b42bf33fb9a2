/*
 * Tests of directpayout.CuspaSmsemail, which builds payout SMS text per beneficiary from SMS
 * templates and depository transactions. mpMessages reloads the data, optionally applies extra
 * SQL, runs the method under branch code G01 with a filter clause, and reduces the result to one
 * message per beneficiary. The tests cover template text and the built-in fallback, DP ID and
 * reason filling, and branch versus head-office scope. They also check refusals and a run under a
 * French culture.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using Xunit;
using static Callingscreen;

namespace directpayout.Tests
{
    public class CuspaSmsemailTests
    {
        private static readonly DateTime mdTransactiondate = new DateTime(2026, 12, 11);

        // The message of each beneficiary, from its first row.
        private static string[] mpMessages(string tcSql, string tcFilter, out string tcErrormessage, string tcBranchid = "H000")
        {
            // The optional SQL runs with the sample load, so each call starts from fresh data
            // altered only by that statement.
            Loadsampledata(tcSql);
            Ldcommon.ldclasslibrary loSession = Session(tcBranchid);
            // Every call runs with the session's branch code set to G01, whichever login branch id
            // is used.
            loSession.gcBranchcode = "G01";
            // Each filter begins with " and ", so it reads as a clause appended to the method's
            // own query. An empty filter is refused.
            DataTable loSms = new directpayout().CuspaSmsemail(1, tcFilter, loSession, mdTransactiondate);
            tcErrormessage = loSession.gcErrormessage;
            // A null table gives a null array. Rows are grouped by beneficiary in order of first
            // appearance, and the first row's text stands for the group.
            return loSms?.Rows.Cast<DataRow>().GroupBy(loRow => loRow["Beneficiary"]).Select(loRows => Convert.ToString(loRows.First()["TransactionSMSText"])).ToArray();
        }

        [Fact]
        public void BuildsOneMessagePerBeneficiaryFromTheTemplate()
        {
            string[] laMessages = mpMessages("", " and Giving_branch = 'G01'", out string lcErrormessage);
            // On success the session message holds a number, not an error text.
            Assert.Equal("5", lcErrormessage);
            // The first two beneficiaries get the filled template. The third row has just the
            // template's plain alert text.
            Assert.Equal(new[] {
                "Dear 00001001, payout to HDFC Bank on 11-Dec-2026, DP IN300001 reason 12 (12). Help: 02222223333\n\nNotes CU05,S-CCC to HDFC Bank.\nNotes CU01,S-AAA to HDFC Bank.\nSettlement NSE01",
                "Dear 00001002, payout to SBI on 11-Dec-2026, DP IN300001 reason 12 (12). Help: 02222223333\n\nNotes CU03,S-AAA to SBI.\nDP ID : IN300001 11 11\nNotes CU02,S-BBB to SBI.\nSettlement NSE01",
                "Payout alert" }, laMessages);
        }

        [Fact]
        public void UsesTheBuiltInTextWhereTheTemplateHasNoTransactionText()
        {
            // Clearing TransactionSMSText makes the method fall back to its own line-by-line
            // layout.
            string[] laMessages = mpMessages("UPDATE mfaapp.Smstemplates SET TransactionSMSText = NULL;", " and Giving_branch = 'G01'", out string lcErrormessage);
            Assert.Equal("Dear 00001001\nYour payout details\nDP ID : IN300001 12 12\n Notes : CU05,S-CCC Bank : HDFC Bank Depository : NSDLRI\n"
                + " Notes : CU01,S-AAA Bank : HDFC Bank Depository : NSDLRI\nSettlement NSE01", laMessages[0]);
        }

        [Fact]
        public void FillsTheDpIdAndReasonsOfEachBeneficiaryOnTheSameDpAndReason()
        {
            // Setting every delivery reason to 12 makes all the rows share one DP and reason. Both
            // the template and the built-in text must then show the same values for the first two
            // beneficiaries.
            const string lcSql = "UPDATE mfaapp.Dptransactions SET deliveryreason = '12';";
            Assert.All(mpMessages(lcSql, " and Giving_branch = 'G01'", out _).Take(2), lcMessage => Assert.Contains(", DP IN300001 reason 12 (12). Help", lcMessage));
            Assert.All(mpMessages(lcSql + "UPDATE mfaapp.Smstemplates SET TransactionSMSText = NULL;", " and Giving_branch = 'G01'", out _).Take(2),
                lcMessage => Assert.Contains("\nDP ID : IN300001 12 12\n", lcMessage));
        }

        [Fact]
        public void ABranchLoginGetsItsOwnBranchsMessagesAndTheHeadOfficeEveryBranchs()
        {
            // Beneficiary 1002 moves to branch G02, which gets its own group mobile, so the branch
            // and head-office logins can be told apart.
            const string lcSql = "UPDATE mfaapp.Dptransactions SET Giving_branch = 'G02' WHERE Beneficiary = '1002'; INSERT INTO Groupmembers (Group_code, Group_mobile) VALUES ('G02', '9800000002');";
            // Branch login "101" sees only G01's rows, so 1001 appears and 1002 does not.
            string[] laMessages = mpMessages(lcSql, " and Dpid = 'IN300001'", out string lcErrormessage, "101");
            Assert.Equal("3", lcErrormessage);
            Assert.StartsWith("Dear 00001001,", laMessages[0]);
            Assert.DoesNotContain(laMessages, lcMessage => lcMessage.StartsWith("Dear 00001002,"));
            // The head-office login H000 sees every branch, and the count rises from 3 to 5.
            laMessages = mpMessages(lcSql, " and Dpid = 'IN300001'", out lcErrormessage);
            Assert.Equal("5", lcErrormessage);
            Assert.Contains(laMessages, lcMessage => lcMessage.StartsWith("Dear 00001002,"));
        }

        [Fact]
        public void RefusesNoTemplateNoFilterAndAFirmWithoutSetup()
        {
            Assert.Null(mpMessages("DELETE FROM mfaapp.Smstemplates;", " and Giving_branch = 'G01'", out string lcErrormessage));
            Assert.Equal("SMS template not defined", lcErrormessage);
            // An empty filter is refused before any message is built.
            Assert.Null(mpMessages("", "", out lcErrormessage));
            Assert.Equal("Please Select a Filter..", lcErrormessage);
            // With no firm rows, the run stops at the setup check.
            Assert.Null(mpMessages("DELETE FROM mfaapp.Firms;", " and Giving_branch = 'G01'", out lcErrormessage));
            Assert.Equal("Please define the setup first", lcErrormessage);
            // A later call on the same session, with a new connection.
            Ldcommon.ldclasslibrary loSession = Session("H000");
            // The first call fails for lack of a filter. Its session then gets a new session's
            // connection, and a second call must still reach the same filter check.
            Assert.Null(new directpayout().CuspaSmsemail(1, "", loSession, mdTransactiondate));
            loSession.gcConn = Session("H000").gcConn;
            Assert.Null(new directpayout().CuspaSmsemail(1, "", loSession, mdTransactiondate));
            Assert.Equal("Please Select a Filter..", loSession.gcErrormessage);
        }

        [Fact]
        public void BuildsTheMessagesUnderANonEnglishCulture()
        {
            CultureInfo loCulture = CultureInfo.CurrentCulture;
            // Date text in the message must come out the same under fr-FR as in English, so the
            // prefix up to the date is checked.
            CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
            try
            {
                Assert.StartsWith("Dear 00001001, payout to HDFC Bank on ", mpMessages("", " and Giving_branch = 'G01'", out string lcErrormessage)[0]);
                Assert.Equal("5", lcErrormessage);
            }
            finally
            {
                // Restoring the culture in finally keeps fr-FR from leaking into later tests,
                // which share the process and run one at a time.
                CultureInfo.CurrentCulture = loCulture;
            }
        }
    }
}
