using System;
using System.Data;
using System.Linq;
using Xunit;
using static Callingscreen;

namespace directpayout.Tests
{
    public class AutobenformulaTests
    {
        private static readonly DateTime mdTransactiondate = new DateTime(2026, 12, 11);

        private static DataSet mpRun(Ldcommon.ldclasslibrary loSession, DateTime tdEffectivedate, int tnIgnoreamount, string tcBranchFilter, string tcXmlfile) =>
            new directpayout().Autobenformula(1, 1, mdTransactiondate, tdEffectivedate, mdTransactiondate, tnIgnoreamount, "", "", 0, 0, 0, "", 0, tcBranchFilter, loSession, "", 0, "",
                new LdAddon.ldclasslibrary(), 0, 0, tcXmlfile, 0, 0, mdTransactiondate, 0, mdTransactiondate, 0, 0, 0, 0, mdTransactiondate, 0, 0, 0, 0, 0, 0, 0, 0);

        // The assigned quantity of each XML row, by scrip and stock variation.
        private static string mpAssigned(DataSet toResult) => string.Join(",", toResult.Tables[0].Rows.Cast<DataRow>()
            .OrderBy(loRow => (string)loRow["scripname"]).ThenByDescending(loRow => (double)loRow["stockvariation"]).Select(loRow => loRow["scripname"] + " " + loRow["cleartransactedqty"]));

        [Theory]
        [InlineData("H001", "")]
        [InlineData("H000", "firmnumber = 1")]
        public void AssignsWholeRowsThenTheLotRoundedRemainderWithinEachScripsNeed(string tcBranchid, string tcBranchFilter)
        {
            Loadsampledata();
            Ldcommon.ldclasslibrary loSession = Session(tcBranchid);
            DataSet loResult = mpRun(loSession, mdTransactiondate, 0, tcBranchFilter, Clearedstockxml());
            Assert.Equal("00||Success.||2", loSession.gcErrormessage);
            Assert.Equal("250,500", string.Join(",", loResult.Tables[1].Rows.Cast<DataRow>().OrderBy(loRow => loRow["scripname"]).Select(loRow => loRow["pendingstockvariation"])));
            // AAA needs 250: 10 and 10 fit whole, the remainder of the third rounds up to its lot of 5, the fourth gets none.
            Assert.Equal("AAA 10,AAA 10,AAA 5,AAA 0,BBB 10,BBB 15", mpAssigned(loResult));
        }

        [Fact]
        public void RefusesBadInputsALockAndAMissingFile()
        {
            Loadsampledata("INSERT INTO processlock VALUES ('1', '', 'Clear Transfer Stock', '11-Dec-2026');");
            Ldcommon.ldclasslibrary loSession = Session("H001");
            Assert.Null(mpRun(loSession, mdTransactiondate.AddDays(1), 0, "", Clearedstockxml()));
            Assert.Equal(Ldcommon.ldmessage.EffectivedateshouldbelessthanorequaltoFinupto, loSession.gcErrormessage);

            loSession = Session("H001");
            Assert.Null(mpRun(loSession, mdTransactiondate, -1, "", Clearedstockxml()));
            Assert.Equal(Ldcommon.ldmessage.IgnoreAmountCannotbeNegative, loSession.gcErrormessage);

            loSession = Session("H001");
            Assert.Null(mpRun(loSession, mdTransactiondate, 0, "", Clearedstockxml()));
            Assert.Equal("Process Clear Transfer Stock is locked for 11-Dec-2026", loSession.gcErrormessage);

            Loadsampledata();
            loSession = Session("H001");
            Assert.Null(mpRun(loSession, mdTransactiondate, 0, "", gcFolder + "missing.xml"));
            Assert.StartsWith("Xml file specified in the Xml File Name of XML file Tab is not found", loSession.gcErrormessage);
        }
    }
}
