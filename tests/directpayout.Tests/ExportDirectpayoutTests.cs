/*
 * Tests of directpayout.ExportDirectpayout, which writes bank payout files for the selected
 * accounts into a folder. It returns a row per file together with the payout rows. The checks
 * cover the file names, the lines written in each layout, the export log, and refusals for no
 * matching payout or a closed connection.
 */
using System.Data;
using System.IO;
using System.Linq;
using Xunit;
using static Callingscreen;

namespace directpayout.Tests
{
    public class ExportDirectpayoutTests
    {
        [Fact]
        public void WritesAFilePerBankAndSettlement()
        {
            Loadsampledata();
            // The payout folder is deleted first, so only files from this run are read. The method
            // is therefore handed a folder that does not exist yet.
            string lcFolder = gcFolder + "payout" + Path.DirectorySeparatorChar;
            if (Directory.Exists(lcFolder))
                Directory.Delete(lcFolder, true);
            Ldcommon.ldclasslibrary loSession = Session("H000");
            DataTable loFiles = new directpayout().ExportDirectpayout(loSession, "", lcFolder, out DataTable loPayouts);

            Assert.Equal(6, loPayouts.Rows.Count);
            // Rows whose FILENAME is not a string are skipped. Of the rows returned, five name a
            // file.
            string[] laFiles = loFiles.Rows.Cast<DataRow>().Where(loRow => loRow["FILENAME"] is string).Select(loRow => Path.GetFileName((string)loRow["FILENAME"])).ToArray();
            Assert.Equal(5, laFiles.Length);
            // A file per layout, sales branch and settlement: the NEFT payouts, the BNC client banks, the HCL branch's pair.
            Assert.StartsWith("NEFN2026101HDFCADMIN_", laFiles[0]);
            Assert.Equal(new[] { "IMPSSETN2026102.txt", "IMPSSETN2026103.txt", "CONIMPSSETICIC103NEF.txt", "CONIMPSSETICIC103.txt" }, laFiles.Skip(1));

            Assert.Equal(new[] { "T|C001|Ravi Kumar|MUMBAI|50100012345|1500.50", "T|C005|Kiran Das|THANE|50100012346|700.00" }, File.ReadAllLines(lcFolder + laFiles[0]).Skip(1));
            Assert.Equal("T|C002|Asha Rao|PUNE|30200045678|820.00", File.ReadAllLines(lcFolder + laFiles[1])[1]);
            Assert.StartsWith("D|NEFT|SBIN|N|2026102|", File.ReadAllLines(lcFolder + laFiles[1])[0]);
            Assert.Equal("T|C006|Lata Nair|VAPI|30200045679|450.00", File.ReadAllLines(lcFolder + laFiles[2])[1]);
            // The HCL branch: a client whose bank type is BNC goes to the NEF file of the pair, the others to the control file.
            Assert.Equal(new[] { "26272103ICIC0001003002000.0000410100789SURATBNC" }, File.ReadAllLines(lcFolder + laFiles[3]));
            Assert.Equal(new[] { "26272103ICIC0001004000350.25CHENNAI00410100790NEF" }, File.ReadAllLines(lcFolder + laFiles[4]));
            // Each of the five files is logged once as an export.
            Assert.Equal(5, Query("select distinct filename from userimportfilesstat where importtype = 'Export'").Rows.Count);
        }

        [Fact]
        public void SaysSoWhereNoPayoutOrNoConnection()
        {
            Ldcommon.ldclasslibrary loSession = Session("H000");
            // No account has code NONE, so nothing is selected and the payout table stays null.
            Assert.Null(new directpayout().ExportDirectpayout(loSession, " AND A.Actcode = 'NONE'", gcFolder, out DataTable loPayouts));
            Assert.Null(loPayouts);
            Assert.Equal("No Records found for selected criteria...!", loSession.gcErrormessage);

            loSession = Session("H000");
            // A closed connection is reported with the connection failure message, not with a
            // query error.
            loSession.gcConn.Close();
            Assert.Null(new directpayout().ExportDirectpayout(loSession, "", gcFolder, out loPayouts));
            Assert.Equal("Connecting to sql server failed while writing direct payout...", loSession.gcErrormessage);
        }
    }
}
