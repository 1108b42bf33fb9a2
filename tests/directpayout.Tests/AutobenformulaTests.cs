/*
 * Tests of directpayout.Autobenformula against sample data loaded through Callingscreen. Each test
 * reloads the data, opens a session for a branch and calls the method through mpRun. It then
 * checks the message left in the session's gcErrormessage and the two returned tables: table 1
 * holds each scrip's pending stock per division, and table 0 holds the XML rows with the quantity
 * assigned to each. Refused inputs make the method return null and leave the reason in the session
 * message.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;
using static Callingscreen;

namespace directpayout.Tests
{
    public class AutobenformulaTests
    {
        /// <summary>
        /// One date fills every date argument except the effective date. Passing an effective date
        /// one day later is therefore enough to break the rule that it must not pass the finupto
        /// date.
        /// </summary>
        private static readonly DateTime mdTransactiondate = new DateTime(2026, 12, 11);

        /// <summary>
        /// Only the arguments the tests vary are exposed: session, effective date, ignore amount,
        /// branch filter, XML path and an optional demat settlement filter. Every other argument is
        /// fixed at zero, an empty string or mdTransactiondate, with a new LdAddon library each
        /// call.
        /// </summary>
        private static DataSet mpRun(Ldcommon.ldclasslibrary loSession, DateTime tdEffectivedate, int tnIgnoreamount, string tcBranchFilter, string tcXmlfile, string tcDematsettlementfilter = "") =>
            new directpayout().Autobenformula(1, 1, mdTransactiondate, tdEffectivedate, mdTransactiondate, tnIgnoreamount, tcDematsettlementfilter, "", 0, 0, 0, "", 0, tcBranchFilter, loSession, "", 0, "",
                new LdAddon.ldclasslibrary(), 0, 0, tcXmlfile, 0, 0, mdTransactiondate, 0, mdTransactiondate, 0, 0, 0, 0, mdTransactiondate, 0, 0, 0, 0, 0, 0, 0, 0);

        // The assigned quantity of each XML row, by scrip and stock variation.
        private static string mpAssigned(DataSet toResult) => string.Join(",", toResult.Tables[0].Rows.Cast<DataRow>()
            .OrderBy(loRow => (string)loRow["scripname"]).ThenByDescending(loRow => (double)loRow["stockvariation"]).Select(loRow => loRow["scripname"] + " " + loRow["cleartransactedqty"]));

        /// <summary>
        /// Two logins, H001 with no branch filter and H000 restricted by "firmnumber = 1", are
        /// expected to give the same success message, the same need and the same assignment.
        /// </summary>
        [Theory]
        [InlineData("H001", "")]
        [InlineData("H000", "firmnumber = 1")]
        public void AssignsWholeRowsThenTheLotRoundedRemainderWithinEachScripsNeed(string tcBranchid, string tcBranchFilter)
        {
            Loadsampledata();
            Ldcommon.ldclasslibrary loSession = Session(tcBranchid);
            // The ignore amount is 0 and the demat settlement filter is empty here, so no payout
            // is skipped for its size.
            DataSet loResult = mpRun(loSession, mdTransactiondate, 0, tcBranchFilter, Clearedstockxml());
            Assert.Equal("00||Success.||3", loSession.gcErrormessage);
            // AAA's two divisions, one cleared in the afternoon of the finupto date, and BBB.
            Assert.Equal("AAA D1 10,AAA D2 15,BBB D1 18", string.Join(",", loResult.Tables[1].Rows.Cast<DataRow>().OrderBy(loRow => loRow["scripname"] + " " + loRow["division"])
                .Select(loRow => loRow["scripname"] + " " + loRow["division"] + " " + loRow["pendingstockvariation"])));
            // AAA needs 25 shares: 10 and 10 fit whole, the third gets the 5 left, a whole lot of 5, the fourth gets none; BBB needs 18.
            Assert.Equal("AAA 10,AAA 10,AAA 5,AAA 0,BBB 10,BBB 8", mpAssigned(loResult));
        }

        // With a settlement filter, a demat settlement flagged N adds nothing to the need.
        [Fact]
        public void LeavesOutTheDematSettlementsFlaggedNo()
        {
            // The extra row adds settlement 2026002, and the filter below names both settlements.
            // The expected variations match the first test's 10, 15 and 18, so the added row
            // contributes nothing.
            Loadsampledata("INSERT INTO dmatsett VALUES (7, '2026002', '0008', '0000', 'N', 'B01');");
            DataSet loResult = mpRun(Session("H001"), mdTransactiondate, 0, "", Clearedstockxml(), "m.settno in ('2026001', '2026002')");
            Assert.Equal("10,15,18", string.Join(",", loResult.Tables[1].Rows.Cast<DataRow>().OrderBy(loRow => loRow["scripname"] + " " + loRow["division"]).Select(loRow => loRow["pendingstockvariation"])));
        }

        // A sub-HO login sees the settlements of its sub-branches, and with a family filter the clients of its families, only.
        [Theory]
        [InlineData("B01,B02", "", "00||Success.||3")]
        [InlineData("B05", "", Ldcommon.ldmessage.NoStockbutClearingBalancesareavallableforExecution)]
        [InlineData("B01", "F02,F01", "00||Success.||3")]
        [InlineData("B01", "F09", Ldcommon.ldmessage.NoStockbutClearingBalancesareavallableforExecution)]
        public void FiltersASubHoLoginBySubBranchAndFamily(string tcSubbranches, string tcFamilies, string tcMessage)
        {
            Loadsampledata();
            Ldcommon.ldclasslibrary loSession = Session("H001");
            // gnSubho 1 switches the run to sub-HO filtering, which uses the sub-branch list set
            // next.
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = tcSubbranches.Split(',');
            // The family filter is switched on only when family codes are given. With none, Split
            // still yields one empty code, and the zero flag keeps it from being used.
            loSession.gnFamilyfilter = tcFamilies == "" ? 0 : 1;
            loSession.gaSubbranchcode = tcFamilies.Split(',');
            mpRun(loSession, mdTransactiondate, 0, "", Clearedstockxml());
            // Unknown sub-branch B05 or family F09 leaves nothing to clear, so the run reports
            // that no stock is available instead of the success message.
            Assert.Equal(tcMessage, loSession.gcErrormessage);
        }

        [Fact]
        public void RefusesBadInputsALockAndAMissingFile()
        {
            // The lock row names the same process and date that appear in the lock message
            // expected further down.
            Loadsampledata("INSERT INTO processlock VALUES ('1', '', 'Clear Transfer Stock', '11-Dec-2026');");
            Ldcommon.ldclasslibrary loSession = Session("H001");
            // The date and negative-amount messages are reported even though the lock row is
            // present, so these input checks run before the lock is consulted.
            Assert.Null(mpRun(loSession, mdTransactiondate.AddDays(1), 0, "", Clearedstockxml()));
            Assert.Equal(Ldcommon.ldmessage.EffectivedateshouldbelessthanorequaltoFinupto, loSession.gcErrormessage);

            loSession = Session("H001");
            Assert.Null(mpRun(loSession, mdTransactiondate, -1, "", Clearedstockxml()));
            Assert.Equal(Ldcommon.ldmessage.IgnoreAmountCannotbeNegative, loSession.gcErrormessage);

            loSession = Session("H001");
            Assert.Null(mpRun(loSession, mdTransactiondate, 0, "", Clearedstockxml()));
            Assert.Equal("Process Clear Transfer Stock is locked for 11-Dec-2026", loSession.gcErrormessage);

            // Reloading without the lock row lets the run get past the lock and reach the file
            // check.
            Loadsampledata();
            loSession = Session("H001");
            Assert.Null(mpRun(loSession, mdTransactiondate, 0, "", gcFolder + "missing.xml"));
            Assert.StartsWith("Xml file specified in the Xml File Name of XML file Tab is not found", loSession.gcErrormessage);
        }
    }
}
