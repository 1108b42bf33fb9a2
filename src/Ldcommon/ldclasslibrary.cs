/*
 * Holds one caller's session: the open connection, the login's firm, year, user and branch, filter
 * flags, and helpers that run queries on that connection. Nearly every query goes through
 * mpFilltable, which checks that gcConn is open, binds parameters by name, fills a new DataTable
 * and, on failure, sets gcErrormessage, logs the error and returns null. The lookup helpers treat
 * a null table as failure and pass it on, so gcErrormessage already explains it. gcConn must be
 * opened before any helper is called, and no helper closes it. gcErrormessage is shared state:
 * each helper overwrites it or leaves the previous value in place.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using Oracle.ManagedDataAccess.Client;

namespace Ldcommon
{
    /// <summary>
    /// The caller's session: its open connection, the login's fields and the helpers that the jobs call.
    /// The helpers run in the middle of a job and leave gcConn open.
    /// </summary>
    public class ldclasslibrary
    {
        /// <summary>
        /// Must be open before any helper runs; the helpers test its State and otherwise fail with
        /// ldmessage.OpenConnectionfailed.
        /// </summary>
        public OracleConnection gcConn;
        /// <summary>
        /// mpFilltable disposes this and replaces it on every query, so afterwards it holds the
        /// adapter of the most recent query only.
        /// </summary>
        public OracleDataAdapter moDataadapter = new OracleDataAdapter();
        /// <summary>
        /// The helpers' shared result: they write ldmessage.SuccessCode or a message here, and
        /// callers read it after each call.
        /// </summary>
        public string gcErrormessage = string.Empty;
        public string gcFirmnumber;
        public string gcFinancialyear;
        public string gcUserid;
        public string gcLoginipaddress;
        public string gcBranchid;
        public string gcBranchcode;
        public int gnSubho;
        public string[] gaSubbranchho;
        public string[] gaSubbranchcode;
        public int gnFamilyfilter;
        public int gnSubFamilyfilter;
        public int gnDealerfilter;
        public int gnTeamleaderfilter;
        public int gnIntroducerfilter;
        public int gnRelationshipfilter;
        public int gnCurDealerfilter;
        public int gnCrossdealerfilter;
        public int gnIndividuallogin;

        /// <summary>
        /// Returns null when the query fails (mpFilltable has set gcErrormessage), an empty string
        /// when no exchange matches, and otherwise the first row's trimmed shortcode. On success it
        /// leaves gcErrormessage unchanged.
        /// </summary>
        public string getStockexchangecode(string tcStockexchangecode)
        {
            DataTable loTable = mpFilltable("select shortcode from stockexchangemaster where stockexchangecode = :stockexchangecode", new OracleParameter("stockexchangecode", tcStockexchangecode));
            if (loTable == null)
                return null;
            return loTable.Rows.Count == 0 ? string.Empty : Convert.ToString(loTable.Rows[0]["shortcode"]).Trim();
        }

        public DataTable getsetupparameters(int tnDatasessionid, int tnOption)
        {
            // The row is picked by the session's gcFirmnumber and gcFinancialyear, not by the
            // method's arguments.
            DataTable loTable = mpFilltable("select startdt, enddt, settfinupto, settcompstartdt from setupparameters where firmnumber = :firmnumber and financialyear = :financialyear",
                new OracleParameter("firmnumber", gcFirmnumber), new OracleParameter("financialyear", gcFinancialyear));
            if (loTable == null)
                return null;
            // An empty result is treated as an error. With gcFinancialyear "2026-2027" the message
            // ends "financial year 2026-2027", and the method returns null just as it does on a
            // query failure.
            if (loTable.Rows.Count == 0)
            {
                gcErrormessage = "Setup parameters are not defined for the financial year " + gcFinancialyear;
                return null;
            }
            gcErrormessage = ldmessage.SuccessCode;
            return loTable;
        }

        // 0, with gcErrormessage set, where the process is locked for that date (or the check failed); else 1.
        public int checklockstatus(string tcProcesscode, string tcSetttype, string tcSettno, int tnCompanyid, string tcProcessname, DateTime tdLockdate, bool tlShowmessage)
        {
            // The lock date goes into the SQL as a dd-MM-yyyy literal, so only its date part is
            // compared; 11 Dec 2026 becomes '11-12-2026'. :processcode is used twice, which works
            // because parameters are bound by name.
            DataTable loTable = mpFilltable("select processname from processlock where firmnumber = :firmnumber and lockdate = to_date('" + tdLockdate.ToString("dd-MM-yyyy") + "','dd-mm-yyyy')"
                + " and (processcode = :processcode or processname = :processcode or processname = :processname)",
                new OracleParameter("firmnumber", gcFirmnumber), new OracleParameter("processcode", tcProcesscode), new OracleParameter("processname", tcProcessname));
            if (loTable == null)
                return 0;
            if (loTable.Rows.Count > 0)
            {
                // Only the first matching row is named. The date is shown in the current culture's
                // dd-MMM-yyyy form.
                gcErrormessage = "Process " + Convert.ToString(loTable.Rows[0]["processname"]).Trim() + " is locked for " + tdLockdate.ToString("dd-MMM-yyyy");
                return 0;
            }
            // A free process returns 1 without touching gcErrormessage, so a message left by an
            // earlier call is still there.
            return 1;
        }

        /// <summary>
        /// Unlike the other helpers, this one reports through its return value (SuccessCode,
        /// OpenConnectionfailed or the exception message) and does not set gcErrormessage.
        /// </summary>
        public string setUserImportFilesstat(DateTime tdImportdatetime, string tcImporttype, string tcFilename, string tcSubtype1, string tcSubtype2, int tnSubtype3, int tnTotalrecords, int tnImportedrecords, long tnFilesize, DateTime tdFiledatetime, int tnRejectedrecords, double tnAmount)
        {
            if (gcConn == null || gcConn.State != ConnectionState.Open)
                return ldmessage.OpenConnectionfailed;
            // Both dates are written into the SQL as 24-hour literals to the second; every other
            // value is bound by name below.
            string lcSql = "insert into userimportfilesstat(firmnumber, userid, importdatetime, importtype, filename, subtype1, subtype2, subtype3, totalrecords, importedrecords, filesize, filedatetime, rejectedrecords, amount)"
                + " values(:firmnumber, :userid, to_date('" + tdImportdatetime.ToString("dd-MM-yyyy HH:mm:ss") + "','dd-mm-yyyy hh24:mi:ss'), :importtype, :filename, :subtype1, :subtype2, :subtype3, :totalrecords, :importedrecords, :filesize,"
                + " to_date('" + tdFiledatetime.ToString("dd-MM-yyyy HH:mm:ss") + "','dd-mm-yyyy hh24:mi:ss'), :rejectedrecords, :amount)";
            try
            {
                OracleCommand loCommand = new OracleCommand(lcSql, gcConn);
                loCommand.BindByName = true;
                loCommand.Parameters.Add("firmnumber", gcFirmnumber);
                loCommand.Parameters.Add("userid", gcUserid);
                loCommand.Parameters.Add("importtype", tcImporttype);
                loCommand.Parameters.Add("filename", tcFilename);
                loCommand.Parameters.Add("subtype1", tcSubtype1);
                loCommand.Parameters.Add("subtype2", tcSubtype2);
                loCommand.Parameters.Add("subtype3", tnSubtype3);
                loCommand.Parameters.Add("totalrecords", tnTotalrecords);
                loCommand.Parameters.Add("importedrecords", tnImportedrecords);
                loCommand.Parameters.Add("filesize", tnFilesize);
                loCommand.Parameters.Add("rejectedrecords", tnRejectedrecords);
                loCommand.Parameters.Add("amount", tnAmount);
                loCommand.ExecuteNonQuery();
                loCommand.Dispose();
                return ldmessage.SuccessCode;
            }
            catch (Exception loError)
            {
                // The log entry carries the full SQL text, dates included, before the method
                // returns the exception's message.
                WriteToErrorLog(MethodBase.GetCurrentMethod().Name, loError.StackTrace, loError.Message, gcFirmnumber, gcUserid + gcLoginipaddress, lcSql);
                return loError.Message;
            }
        }

        public bool Createdirectory(string tcPath)
        {
            try
            {
                // A folder that already exists counts as success, because
                // Directory.CreateDirectory does not fail in that case.
                Directory.CreateDirectory(tcPath);
                return true;
            }
            catch (Exception loError)
            {
                gcErrormessage = "Unable to create the folder " + tcPath + ": " + loError.Message;
                return false;
            }
        }

        // Appends the error to directpayout_errorlog.txt in the temp folder.
        public void WriteToErrorLog(string tcMethodname, string tcStacktrace, string tcErrormessage, string tcFirmnumber, string tcUser, string tcSql)
        {
            // Every session writes to this one file in the temp folder, which is created on first
            // use. The timestamp is local time.
            File.AppendAllText(Path.Combine(Path.GetTempPath(), "directpayout_errorlog.txt"),
                DateTime.Now.ToString("dd-MMM-yyyy HH:mm:ss") + " Firm: " + tcFirmnumber + " User: " + tcUser + Environment.NewLine
                + "Method: " + tcMethodname + Environment.NewLine + "Message: " + tcErrormessage + Environment.NewLine
                + "Stack trace: " + tcStacktrace + Environment.NewLine + "SQL: " + tcSql + Environment.NewLine + Environment.NewLine);
        }

        // Runs a query on the open connection; on a failure sets gcErrormessage, logs it and returns null.
        internal DataTable mpFilltable(string tcSql, params OracleParameter[] taParameters)
        {
            // This check comes before the try, so a closed connection returns null with
            // OpenConnectionfailed and writes nothing to the log.
            if (gcConn == null || gcConn.State != ConnectionState.Open)
            {
                gcErrormessage = ldmessage.OpenConnectionfailed;
                return null;
            }
            try
            {
                using OracleCommand loCommand = new OracleCommand(tcSql, gcConn);
                loCommand.BindByName = true;
                loCommand.Parameters.AddRange(taParameters);
                // The command is disposed when the using block ends, but the new adapter still
                // refers to it until the next query replaces the adapter.
                moDataadapter?.Dispose();
                moDataadapter = new OracleDataAdapter(loCommand);
                DataTable loTable = new DataTable();
                moDataadapter.Fill(loTable);
                return loTable;
            }
            catch (Exception loError)
            {
                // The "Error: " prefix keeps the text from starting with the success code, and the
                // same text goes to the log together with the SQL.
                gcErrormessage = "Error: " + loError.Message;
                WriteToErrorLog(MethodBase.GetCurrentMethod().Name, loError.StackTrace, gcErrormessage, gcFirmnumber, gcUserid + gcLoginipaddress, tcSql);
                return null;
            }
        }
    }
}
