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

        private static string mpXml() => WriteXml("clearedstock", new[] { "scripname", "companycode", "firmnumber", "stockvariation", "cleartransactedqty", "isinno", "cufromqty", "divopt", "iscorrection", "scripqty", "marketlotqty" },
            new object[] { "AAA", 7, 0, 30d, 0d, "INE0AAA01011", 0d, "", "Y", 10d, 5 }, new object[] { "AAA", 7, 0, 20d, 0d, "INE0AAA01011", 0d, "", "Y", 10d, 5 },
            new object[] { "AAA", 7, 0, 10d, 0d, "INE0AAA01011", 0d, "", "Y", 20d, 5 }, new object[] { "AAA", 7, 0, 5d, 0d, "INE0AAA01011", 0d, "", "Y", 10d, 5 },
            new object[] { "BBB", 7, 0, 20d, 0d, "INE0BBB01011", 0d, "", "Y", 10d, 1 }, new object[] { "BBB", 7, 0, 10d, 0d, "INE0BBB01011", 0d, "", "Y", 15d, 1 });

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
            DataSet loResult = mpRun(loSession, mdTransactiondate, 0, tcBranchFilter, mpXml());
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
            Assert.Null(mpRun(loSession, mdTransactiondate.AddDays(1), 0, "", mpXml()));
            Assert.Equal(Ldcommon.ldmessage.EffectivedateshouldbelessthanorequaltoFinupto, loSession.gcErrormessage);

            loSession = Session("H001");
            Assert.Null(mpRun(loSession, mdTransactiondate, -1, "", mpXml()));
            Assert.Equal(Ldcommon.ldmessage.IgnoreAmountCannotbeNegative, loSession.gcErrormessage);

            loSession = Session("H001");
            Assert.Null(mpRun(loSession, mdTransactiondate, 0, "", mpXml()));
            Assert.Equal("Process Clear Transfer Stock is locked for 11-Dec-2026", loSession.gcErrormessage);

            Loadsampledata();
            loSession = Session("H001");
            Assert.Null(mpRun(loSession, mdTransactiondate, 0, "", gcFolder + "missing.xml"));
            Assert.StartsWith("Xml file specified in the Xml File Name of XML file Tab is not found", loSession.gcErrormessage);
        }
    }
}
