/*
 * Tests of directpayout.ExportDirectNewpayout, which writes position files into gcFolder and
 * returns the file paths with the exported positions. mpFiles reloads the data, exports for H000
 * on the fixed date with or without the MTF-only option, and returns each FILEPATH. The checks
 * cover file names, file lines and the export log sequence.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;
using static Callingscreen;

namespace directpayout.Tests
{
    public class ExportDirectNewpayoutTests
    {
        private static readonly DateTime mdTransactiondate = new DateTime(2026, 12, 11);

        /// <summary>
        /// The positions table comes back through the out parameter. The returned array keeps the
        /// order of the file rows.
        /// </summary>
        private static string[] mpFiles(int tnOnlyMtfposition, out DataTable toPositions)
        {
            Loadsampledata();
            Ldcommon.ldclasslibrary loSession = Session("H000");
            DataTable loFiles = new directpayout().ExportDirectNewpayout(loSession, "", gcFolder, out toPositions, mdTransactiondate, 0, tnOnlyMtfposition, 0);
            return loFiles.Rows.Cast<DataRow>().Select(loRow => (string)loRow["FILEPATH"]).ToArray();
        }

        [Fact]
        public void WritesAFilePerScripNumberingXxAndCeFromTheExportLog()
        {
            string[] laFiles = mpFiles(0, out DataTable loPositions);
            Assert.Equal(6, loPositions.Rows.Count);
            // The first file name carries today's date from DateTime.Now, so it changes with the
            // day the test runs, not with the transaction date.
            Assert.Equal(new[] { gcFolder + "\\INE009A010211INFYADMIN_" + DateTime.Now.ToString("ddMMyyyy") + "_INTRADAYNEXTITM", gcFolder + "\\TCS_2_01", gcFolder + "\\0300_3_002" }, laFiles);
            // The first line of that file is skipped, and the four lines after it must be
            // identical.
            Assert.Equal(Enumerable.Repeat("1~NSE~INE009A01021~500209~31-DEC-2026", 4), File.ReadAllLines(laFiles[0]).Skip(1));
            Assert.Equal(new[] { "NSE~T~INE467B01029~TCS~31-DEC-2026~BND~" }, File.ReadAllLines(laFiles[1]));
            Assert.Equal(new[] { "1~3^0300~0300~FO~B~WIPRO~WIPRO~" }, File.ReadAllLines(laFiles[2]));
            // After the export, the log holds sequences 1 and 2 for the transaction date.
            Assert.Equal("1,2", string.Join(",", Query("select exportseq from bl_exportfilelog where transactiondate = to_date('11-12-2026','dd-mm-yyyy') order by 1").Rows.Cast<DataRow>().Select(loRow => loRow[0])));
        }

        [Fact]
        public void OnlyMtfPositionsWithThatOption()
        {
            Assert.Equal(new[] { gcFolder + "\\TCS_2_01" }, mpFiles(1, out DataTable loPositions));
            Assert.Equal("TCS", Assert.Single(loPositions.Rows.Cast<DataRow>())["SECURITYSYMBOL"]);
        }

        [Fact]
        public void SaysSoWhereNoPositionForTheDay()
        {
            Loadsampledata();
            Ldcommon.ldclasslibrary loSession = Session("H000");
            // The day after the sample date has no positions, so both the file table and the
            // positions come back null.
            Assert.Null(new directpayout().ExportDirectNewpayout(loSession, "", gcFolder, out DataTable loPositions, mdTransactiondate.AddDays(1), 0, 0, 0));
            Assert.Null(loPositions);
            Assert.Equal("No Records found", loSession.gcErrormessage);
        }
    }
}
