/*
 * Tests of directpayout.Autobenmarginformula over the sample margin-benefit XML. mpXml trims that
 * XML to a chosen number of rows, and mpRun supplies a long fixed argument list around the
 * session, the max-logic switch and the file path. The checks cover the session message, the
 * per-row assignment in table 0, each client's risk figures in table 1, and an empty temp table
 * after the run.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;
using static Callingscreen;

namespace directpayout.Tests
{
    public class AutobenmarginformulaTests
    {
        private static readonly DateTime mdStartdate = new DateTime(2026, 12, 11);

        /// <summary>
        /// Rewrites the sample file in place, keeping only its first tnRows rows and the schema.
        /// Passing 0 leaves a file with no client rows at all.
        /// </summary>
        private static string mpXml(int tnRows)
        {
            string lcFile = Marginbenefitxml();
            DataTable loTable = new DataTable();
            loTable.ReadXml(lcFile);
            // Removing at index tnRows repeatedly drops every trailing row. For example, 9 rows
            // trimmed to 7 removes the rows at index 7 twice.
            while (loTable.Rows.Count > tnRows)
                loTable.Rows.RemoveAt(tnRows);
            loTable.WriteXml(lcFile, XmlWriteMode.WriteSchema);
            return lcFile;
        }

        /// <summary>
        /// tnIgnoremaxlogic is passed in two positions of the call. Every other argument is fixed.
        /// </summary>
        private static DataSet mpRun(Ldcommon.ldclasslibrary loSession, int tnIgnoremaxlogic, string tcXmlfile) =>
            new directpayout().Autobenmarginformula("", 1, "", 25, mdStartdate, 0, 0, 0, 1, mdStartdate, mdStartdate, "", "", false, 0, 0, 0, 0, "", "", "", "1", 0, 0,
                loSession, 0, "", 0, 0, 0, 0, 0, 0, mdStartdate, mdStartdate, 0, 0, "", 0, 0, mdStartdate, "", 0, 0, 0, mdStartdate, mdStartdate, 0, 0, 0,
                mdStartdate, 0, 0, 0, "", tnIgnoremaxlogic, 0, tcXmlfile, "", false, 0, 0, 0, mdStartdate, 0, 0, 0, 0, 0, 0, mdStartdate, 0, 0, 0, 0, tnIgnoremaxlogic,
                new LdAddon.ldclasslibrary(), 0, 0, 0, 0, 0, 0, 0, 0);

        // tnIgnoremaxlogic 1: C001's need is its margin shortfall, 350; 0: the value that covers its debit of 150 after a 25 % haircut, 200.
        // C001's rows in date order, though C002's row falls between them: rows fit whole at their rate (10 x 15) while they can, the rest
        // of the need in shares (200 / 20 = 10, 50 / 20 = 3) rounds up to the lot of 5 only where it is short of one; ROM and settled ("P") rows take all.
        [Theory]
        [InlineData(1, "C001 10,C001 10,C001 0,C001 0,C001 8,C002 0,C002 6")]
        [InlineData(0, "C001 10,C001 5,C001 0,C001 0,C001 8,C002 0,C002 6")]
        public void AssignsEachClientsNeedEachWay(int tnIgnoremaxlogic, string tcAssigned)
        {
            Loadsampledata();
            Ldcommon.ldclasslibrary loSession = Session("H000");
            // All seven sample rows are kept, covering clients C001 and C002, which matches the
            // "Count: 2" message.
            DataSet loResult = mpRun(loSession, tnIgnoremaxlogic, mpXml(7));
            Assert.Equal("Count: 2", loSession.gcErrormessage);
            Assert.Equal(tcAssigned, string.Join(",", loResult.Tables[0].Rows.Cast<DataRow>().Select(loRow => loRow["client_code"] + " " + loRow["assigned_qty"])));
            // Rows.Find needs a primary key on table 1, so this lookup relies on the risk table
            // being keyed by client code.
            DataRow loRisk = loResult.Tables[1].Rows.Find("C001");
            Assert.Equal("150 -350 200.00", loRisk["clientdebitbalance"] + " " + loRisk["membershipmarginbalance"] + " " + loRisk["sharerequired"]);
            // The temp client table is expected to be empty again once the run has finished.
            Assert.Empty(Query("select * from axcibsclient_temp").Rows);
        }

        [Fact]
        public void RefusesAnXmlWithoutClientsALockAndAMissingFile()
        {
            // The lock is on the Direct Pay Out process for the same start date the run uses.
            Loadsampledata("INSERT INTO processlock VALUES ('1', '032', 'Direct Pay Out', '11-Dec-2026');");
            Ldcommon.ldclasslibrary loSession = Session("H000");
            Assert.Null(mpRun(loSession, 1, mpXml(7)));
            Assert.Equal("Process Direct Pay Out is locked for 11-Dec-2026", loSession.gcErrormessage);

            Loadsampledata();
            loSession = Session("H000");
            // Trimmed to zero rows, the XML has no client code, and the run is refused with that
            // message.
            Assert.Null(mpRun(loSession, 1, mpXml(0)));
            Assert.Equal(directpayoutservice.Messages.ClientcodenotfoundintheXMLFile, loSession.gcErrormessage);

            loSession = Session("H000");
            Assert.Null(mpRun(loSession, 1, gcFolder + "missing.xml"));
            Assert.StartsWith(directpayoutservice.Messages.XMLFileNotFound, loSession.gcErrormessage);
        }
    }
}
