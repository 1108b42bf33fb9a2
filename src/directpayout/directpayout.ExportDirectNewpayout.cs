/*
 * Writes the positions held on one transaction date to delimited text files and returns a table
 * listing the path of each file it created. A two-part UNION ALL query over BL_MASTPOSITION and
 * the scrip master is sorted and walked row by row. A new file starts whenever the row's group key
 * changes, and the trimmed OPTIONTYPE picks one of three layouts: "XX", "CE" or any other value.
 * For "XX" and "CE" groups, each new file first inserts a row into BL_EXPORTFILELOG and reads back
 * the highest sequence number to use as the file-name suffix. Closing a file reports its
 * statistics through setUserImportFilesstat, and the method uses loLdcommon's connection, data
 * adapter and error message, disposing the connection before it returns.
 */
using System;
using System.Data;
using System.IO;
using BLL;
using Microsoft.VisualBasic;
using Oracle.ManagedDataAccess.Client;

namespace directpayout
{
    public partial class directpayout : BllDisposable
    {
        /// <summary>
        /// tcCashsettlementfilter is pasted into the second SELECT as it is, so it must be empty or
        /// start with AND. A blank tcFilepath sends the files to the temp folder. When the two
        /// "Only" flags equal 1, they add beneficiary-code filters to both parts of the query. The
        /// method returns null on failure and otherwise returns a one-column FILEPATH table.
        /// </summary>
        public DataTable ExportDirectNewpayout(Ldcommon.ldclasslibrary loLdcommon, string tcCashsettlementfilter, string tcFilepath, out DataTable tblDisplay, DateTime tdTransactiondate, int tnUseCommonscripmaster, int tnOnlyMtfposition, int tnOnlyCuspaPosition)
        {
            // An out parameter must be assigned before any return, including the early ones below.
            tblDisplay = null;
            // On a 64-bit OS, a 32-bit process is refused. On a 32-bit OS this check is skipped
            // entirely.
            if (Environment.Is64BitOperatingSystem == true)
            {
                if (Environment.Is64BitProcess == false)
                {
                    loLdcommon.gcErrormessage = "Please run the software in 64 bit Operating Setup";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
            }
            // The connection is never opened here, so the caller must pass it in already open.
            // This return and the one above sit outside the try, so the finally does not dispose
            // anything on these paths.
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "Please try reexcuting report after closing report window";
                return null;
            }

            string lcSql = string.Empty;
            StreamWriter loSw = null;
            // One command object is reused for every log insert, and each new file gets its own
            // transaction attached to it.
            OracleCommand cmd = loLdcommon.gcConn.CreateCommand();
            try
            {
                string lcPath = string.Empty;
                // A null tcFilepath throws on Trim inside the try, so the catch handles it and the
                // method returns null.
                if (tcFilepath.Trim() == "")
                    lcPath = Path.GetTempPath();
                else
                    lcPath = tcFilepath.Trim();

                if (Directory.Exists(lcPath) == false)
                {
                    // If the folder cannot be created, the method returns null without setting a
                    // message here, but the finally still disposes the connection.
                    if (loLdcommon.Createdirectory(lcPath) == false)
                    {
                        return null;
                    }
                }

                string lcFilepath = string.Empty;
                // These three values hold the key of the group whose file is open. They start
                // empty and zero, so a first row with a non-empty SCRIPKEY always opens a file.
                string lcLastsymbol = string.Empty, lcLastscripname = string.Empty;
                int lnLastoption = 0;
                lcSql = string.Empty;
                // The first part joins positions to the scrip master, combo code and scope
                // grouping. It takes XPIE from the scope grouping and COMBOMONTH from the combo
                // code.
                lcSql += ControlChars.NewLine + " SELECT T030.SCRIPKEY,T030.XPIE, ";
                lcSql += ControlChars.NewLine + " T010.EXCHCD,T010.SEGMENTCODE,T020.COMBOMONTH, ";
                lcSql += ControlChars.NewLine + " T010.D4STRIKEPRICE, T010.OPTIONTYPE, ";
                lcSql += ControlChars.NewLine + " T010.EXPIRYDATE, ";
                lcSql += ControlChars.NewLine + " T010.ISIN,T010.SECURITYSYMBOL, ";
                lcSql += ControlChars.NewLine + " T010.BUSINESSSEG,T010.GROUPNAME, T010.SECCODE,";
                lcSql += ControlChars.NewLine + " T010.DPINSTRTYPE, TO_CHAR(T010.EXPIRYDATE,'DD-MON-YYYY') AS EXPIRYDATE10,";
                lcSql += ControlChars.NewLine + " BS01.OPEN_NETH AS OPEN_NETH FROM BL_MASTPOSITION BS01 ";
                lcSql += ControlChars.NewLine + " INNER JOIN SCRIPMASTER T010 ON T010.EXCHCD = BS01.EXCHCD AND T010.SEGMENTCODE = BS01.SEGMENTCODE AND T010.SCRIPKEY = BS01.SCRIPKEY";
                lcSql += ControlChars.NewLine + " INNER JOIN COMBOCODE T020 ON T020.EXCHCD = BS01.EXCHCD AND T020.SEGMENTCODE = BS01.SEGMENTCODE AND T020.SCRIPKEY = BS01.SCRIPKEY AND T020.COMBOKEY = BS01.COMBOKEY";
                lcSql += ControlChars.NewLine + " INNER JOIN SCOPEGROUPING T030 ON T030.EXCHCD = BS01.EXCHCD AND T030.SEGMENTCODE = BS01.SEGMENTCODE AND T030.SCRIPKEY = BS01.SCRIPKEY";
                lcSql += ControlChars.NewLine + " WHERE BS01.SCRIPKEY = T010.SCRIPKEY AND T030.GRPOPTIONKEY = T020.COMBOMAPPING AND T020.SCRIPKEY = T010.SCRIPKEY AND BS01.SCRIPKEY = T020.SCRIPKEY AND BS01.COMBOKEY = T020.COMBOKEY";
                // The date is embedded as text with the month abbreviation from the current
                // culture. Oracle must be able to parse that text with DD-MON-YYYY.
                lcSql += ControlChars.NewLine + " AND BS01.TRANSACTIONDATE = TO_DATE('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "','DD-MON-YYYY')";
                lcSql += ControlChars.NewLine + " AND BS01.FIRMNUMBER = :FIRMNUMBER AND BS01.BENEFICIARYCODE <> 'HO_STK' AND BS01.BENEFICIARYCODE NOT IN('COM','HO_COM','FUTDEL','CUR','HO_CUR','BENEFI')  AND BS01.BENEFICIARYCODE NOT LIKE '%CME%' AND  BS01.OPEN_NETH > 0";
                lcSql += ControlChars.NewLine + " AND BS01.SEGMENTCODE = 'T' AND BS01.SERIESID <> '@Z' ";
                // When tnUseCommonscripmaster is 1, only NSEF rows pass. Any other value keeps
                // every exchange except NSX and NSEF. For example, with the value 0 and EXCHCD
                // 'NSE', the inner DECODE yields 1, so the row is kept.
                lcSql += ControlChars.NewLine + " AND DECODE(" + tnUseCommonscripmaster.ToString() + ", 1, DECODE(BS01.EXCHCD, 'NSEF', 1, 0), DECODE(BS01.EXCHCD, 'NSX', 0, 'NSEF', 0, 1)) = 1 ";
                // If both flags are 1, the beneficiary code must match both patterns. In LIKE, '_'
                // matches any single character, so '%MTF_%' needs at least one character after
                // MTF.
                lcSql += ControlChars.NewLine + (tnOnlyMtfposition == 1 ? " AND BS01.BENEFICIARYCODE LIKE '%MTF_%' " : "") + (tnOnlyCuspaPosition == 1 ? " AND BS01.BENEFICIARYCODE LIKE '%CUSPA%' " : "");

                // The second part reads XPIE and COMBOMONTH straight from the scrip master, with
                // no combo or scope join. Unlike the first part, it also filters on financial year
                // and on the caller's filter.
                lcSql += ControlChars.NewLine + " UNION ALL ";
                lcSql += ControlChars.NewLine + " SELECT T010.SCRIPKEY,T010.XPIE, ";
                lcSql += ControlChars.NewLine + " T010.EXCHCD,T010.SEGMENTCODE,T010.COMBOMONTH, ";
                lcSql += ControlChars.NewLine + " T010.D4STRIKEPRICE,T010.OPTIONTYPE, ";
                lcSql += ControlChars.NewLine + " T010.EXPIRYDATE, ";
                lcSql += ControlChars.NewLine + " T010.ISIN, T010.SECURITYSYMBOL, ";
                lcSql += ControlChars.NewLine + " T010.BUSINESSSEG, T010.GROUPNAME,T010.SECCODE,";
                lcSql += ControlChars.NewLine + " T010.DPINSTRTYPE, TO_CHAR(T010.EXPIRYDATE,'DD-MON-YYYY') AS EXPIRYDATE10,";
                lcSql += ControlChars.NewLine + " BS01.OPEN_NETH AS OPEN_NETH FROM BL_MASTPOSITION BS01 ";
                lcSql += ControlChars.NewLine + " INNER JOIN SCRIPMASTER T010 ON T010.EXCHCD = BS01.EXCHCD AND T010.SEGMENTCODE = BS01.SEGMENTCODE AND T010.SCRIPKEY = BS01.SCRIPKEY";
                lcSql += ControlChars.NewLine + " WHERE BS01.TRANSACTIONDATE = TO_DATE('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "','DD-MON-YYYY')";
                lcSql += ControlChars.NewLine + " AND BS01.FINANCIALYEAR = :FINANCIALYEAR";
                lcSql += ControlChars.NewLine + " AND BS01.FIRMNUMBER = :FIRMNUMBER AND BS01.BENEFICIARYCODE <> 'HO_STK' AND BS01.BENEFICIARYCODE NOT IN('COM','HO_COM','FUTDEL','CUR','HO_CUR','BENEFI') AND BS01.BENEFICIARYCODE NOT LIKE '%CME%' AND  BS01.OPEN_NETH > 0";
                // The caller's filter affects only this second part of the UNION.
                lcSql += ControlChars.NewLine + " " + tcCashsettlementfilter;
                lcSql += ControlChars.NewLine + " AND BS01.SEGMENTCODE = 'T' AND BS01.SERIESID <> '@Z' ";

                // These are the same optional beneficiary filters as in the first part, added with
                // if blocks instead of inline conditionals.
                if (tnOnlyMtfposition == 1)
                {
                    lcSql += ControlChars.NewLine + " AND BS01.BENEFICIARYCODE LIKE '%MTF_%' ";
                }
                if (tnOnlyCuspaPosition == 1)
                {
                    lcSql += ControlChars.NewLine + " AND BS01.BENEFICIARYCODE LIKE '%CUSPA%' ";
                }

                // Sorting by SCRIPKEY then XPIE keeps each key's rows together. The loop below
                // depends on that, because it starts a new file only when the key differs from the
                // previous row.
                lcSql += ControlChars.NewLine + " ORDER BY 1, 2";

                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                // Binding by name lets :FIRMNUMBER appear in both parts and still take one
                // parameter, whatever order the parameters are added in.
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add("FIRMNUMBER", OracleDbType.Varchar2).Value = loLdcommon.gcFirmnumber;
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add("FINANCIALYEAR", OracleDbType.Varchar2).Value = loLdcommon.gcFinancialyear;
                DataTable loTable = new DataTable();
                loLdcommon.moDataadapter.Fill(loTable);

                // With no rows, the connection is closed, "No Records found" is set and null is
                // returned; the finally then disposes the connection.
                if (loTable.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "No Records found";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    loTable?.Dispose();
                    loTable = null;
                    tblDisplay = null;
                    return null;
                }

                lcSql = string.Empty;

                // This table gets one FILEPATH row for each file opened, in opening order, and it
                // is the method's return value.
                DataTable loFiletable = new DataTable();

                loFiletable.Columns.Add("FILEPATH");
                // lnTotrows is the full query row count and is passed unchanged to every stats
                // call. lnInrows counts the rows handled for the current file and is reset to zero
                // whenever a file is closed.
                int lnTotrows = loTable.Rows.Count;
                int lnInrows = 0;
                string lcCefilepath = string.Empty;
                // This holds OPEN_NETH from the first row of the current group, not a total over
                // the group.
                double lnOpenneth = 0;


                // All three branches share the writer and the key variables, so a change from one
                // option type to another also closes the file that is open.
                for (int row = 0; row <= loTable.Rows.Count - 1; row++)
                {
                    if (Convert.ToString(loTable.Rows[row]["OPTIONTYPE"]).Trim().Equals("XX"))
                    {
                        // An "XX" group changes when SCRIPKEY, SECURITYSYMBOL or XPIE differs from
                        // the stored key.
                        if (lcLastscripname != Convert.ToString(loTable.Rows[row]["SCRIPKEY"]) || (lcLastsymbol != Convert.ToString(loTable.Rows[row]["SECURITYSYMBOL"]) || lnLastoption != Convert.ToInt32(loTable.Rows[row]["XPIE"])))
                        {
                            if (loSw != null)
                            {
                                loSw.Close();
                                if (!string.IsNullOrEmpty(lcFilepath))
                                {
                                    // The file length and write time are read after Close, so all
                                    // buffered text is included in the size.
                                    loLdcommon.setUserImportFilesstat(DateTime.Now, "Export", lcFilepath, lcLastscripname, lcLastsymbol, lnLastoption, lnTotrows, lnInrows, new FileInfo(lcFilepath).Length, File.GetLastWriteTime(lcFilepath), 0, lnOpenneth);
                                }
                                lnInrows = 0;
                            }

                            lcLastscripname = Convert.ToString(loTable.Rows[row]["SCRIPKEY"]);
                            lcLastsymbol = Convert.ToString(loTable.Rows[row]["SECURITYSYMBOL"]);
                            lnLastoption = Convert.ToInt32(loTable.Rows[row]["XPIE"]);
                            lnOpenneth = Convert.ToDouble(loTable.Rows[row]["OPEN_NETH"]);
                            // The log insert runs in its own transaction on the shared connection
                            // and is committed at once.
                            var loTransaction = loLdcommon.gcConn.BeginTransaction();
                            cmd.Transaction = loTransaction;

                            // One log row is added with the next sequence value, but only if the
                            // firm has any BL_MASTPOSITION row on the date. SCRIPKEY and FILENAME
                            // are left null.
                            lcSql = "INSERT INTO BL_EXPORTFILELOG ";
                            lcSql += ControlChars.NewLine + "(EXPORTSEQ, FIRMNUMBER, CREATEDATETIME, CREATEBY, TRANSACTIONDATE, TYPE, SCRIPKEY, FILENAME, ";
                            lcSql += ControlChars.NewLine + " SUBTYPE1, SUBTYPE2, TRACLIENT1, USERFILENAME) ";
                            lcSql += ControlChars.NewLine + "SELECT BL_EXPORTFILELOG_SEQ.NEXTVAL, :FIRMNUMBER,SYSDATE, USER,TO_DATE('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "','DD-MM-YYYY') ";
                            lcSql += ControlChars.NewLine + ",'Export',";
                            lcSql += ControlChars.NewLine + " NULL AS SCRIPKEY, NULL AS FILENAME,";
                            lcSql += ControlChars.NewLine + " '0' AS SUBTYPE1,'1' AS SUBTYPE2, ";
                            lcSql += ControlChars.NewLine + " '' AS TRACLIENT1, 'INTRADAYNEXTITM' AS USERFILENAME ";
                            lcSql += " FROM DUAL WHERE EXISTS (SELECT 1 FROM BL_MASTPOSITION WHERE FIRMNUMBER = :FIRMNUMBER AND TRANSACTIONDATE = TO_DATE('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "','DD-MON-YYYY')) ";
                            cmd.CommandText = lcSql;
                            cmd.CommandType = CommandType.Text;
                            cmd.BindByName = true;
                            // With ArrayBindCount set to 1, the parameter value must be a
                            // one-element array, and the insert runs once. Parameters are cleared
                            // first so the reused command does not collect duplicates.
                            cmd.ArrayBindCount = 1;
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(new OracleParameter("FIRMNUMBER", OracleDbType.Varchar2) { Value = new string[] { loLdcommon.gcFirmnumber } });
                            cmd.ExecuteNonQuery();
                            if (loTransaction != null)
                                loTransaction.Commit();

                            DataTable loPrevtable = new DataTable();
                            // Sequences for the firm and date are read highest first. Row 0
                            // therefore holds the latest number, which becomes this file's suffix.
                            lcSql = "SELECT NVL(EXPORTSEQ,0000) EXPORTSEQ FROM BL_EXPORTFILELOG";
                            lcSql += ControlChars.NewLine + " WHERE FIRMNUMBER = :FIRMNUMBER";
                            lcSql += ControlChars.NewLine + " AND TO_CHAR(TRANSACTIONDATE,'DD-Mon-YYYY') = '" + tdTransactiondate.ToString("dd-MMM-yyyy") + "' ORDER BY EXPORTSEQ DESC";
                            loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                            loLdcommon.moDataadapter.SelectCommand.Parameters.Add("FIRMNUMBER", OracleDbType.Varchar2).Value = loLdcommon.gcFirmnumber;
                            loLdcommon.moDataadapter.Fill(loPrevtable);

                            // The sequence is padded to at least two digits: 7 becomes "07", and
                            // 123 stays "123".
                            string lcExportseq = Convert.ToString(loPrevtable.Rows[0]["EXPORTSEQ"]).PadLeft(2, '0');

                            // The name is SECURITYSYMBOL_XPIE_seq with no extension. For example,
                            // symbol ABC, XPIE 3 and sequence 07 give ABC_3_07.
                            lcFilepath = lcPath + "\\" + Convert.ToString(loTable.Rows[row]["SECURITYSYMBOL"]) + "_" + Convert.ToString(loTable.Rows[row]["XPIE"]) + "_" + lcExportseq;
                            // The StreamWriter(string) constructor creates the file or overwrites
                            // one with the same name.
                            loSw = new StreamWriter(lcFilepath);
                            loPrevtable?.Dispose();
                            loPrevtable = null;

                            DataRow loFileRow = loFiletable.NewRow();
                            loFileRow["FILEPATH"] = lcFilepath;
                            loFiletable.Rows.Add(loFileRow);
                        }

                        // A line is written only when DPINSTRTYPE is not blank, but lnInrows
                        // counts the row either way. SECCODE is written, or ISIN when SECCODE is
                        // blank.
                        if (!(string.IsNullOrEmpty(Convert.ToString(loTable.Rows[row]["DPINSTRTYPE"]).Trim())))
                        {
                            loSw.WriteLine(Convert.ToString(loTable.Rows[row]["EXCHCD"]).Trim() + "~" + Convert.ToString(loTable.Rows[row]["SEGMENTCODE"]).Trim() + "~" + (string.IsNullOrEmpty(Convert.ToString(loTable.Rows[row]["SECCODE"]).Trim()) ? Convert.ToString(loTable.Rows[row]["ISIN"]).Trim() : Convert.ToString(loTable.Rows[row]["SECCODE"]).Trim()) + "~" + Convert.ToString(loTable.Rows[row]["SECURITYSYMBOL"]).Trim() + "~" + Convert.ToString(loTable.Rows[row]["EXPIRYDATE10"]).Trim() + "~" + Convert.ToString(loTable.Rows[row]["DPINSTRTYPE"]).Trim() + "~");
                        }
                        lnInrows++;
                    }
                    else if (Convert.ToString(loTable.Rows[row]["OPTIONTYPE"]).Trim().Equals("CE"))
                    {
                        // A "CE" group changes only on SCRIPKEY. Rows with the same SCRIPKEY but a
                        // different symbol or XPIE go into the same file.
                        if (lcLastscripname != Convert.ToString(loTable.Rows[row]["SCRIPKEY"]))
                        {
                            if (loSw != null)
                            {
                                loSw.Close();
                                // "CE" files are tracked in lcCefilepath, separate from
                                // lcFilepath, so their statistics use that path.
                                if (!string.IsNullOrEmpty(lcCefilepath))
                                {
                                    loLdcommon.setUserImportFilesstat(DateTime.Now, "Export", lcCefilepath, lcLastscripname, lcLastsymbol, lnLastoption, lnTotrows, lnInrows, new FileInfo(lcCefilepath).Length, File.GetLastWriteTime(lcCefilepath), 0, lnOpenneth);
                                }
                                lnInrows = 0;
                            }
                            lcLastscripname = Convert.ToString(loTable.Rows[row]["SCRIPKEY"]);
                            lnOpenneth = Convert.ToDouble(loTable.Rows[row]["OPEN_NETH"]);
                            var loTransaction = loLdcommon.gcConn.BeginTransaction();
                            cmd.Transaction = loTransaction;

                            lcSql = "INSERT INTO BL_EXPORTFILELOG ";
                            lcSql += ControlChars.NewLine + "(EXPORTSEQ, FIRMNUMBER, CREATEDATETIME, CREATEBY, TRANSACTIONDATE, TYPE, SCRIPKEY, FILENAME, ";
                            lcSql += ControlChars.NewLine + " SUBTYPE1, SUBTYPE2, TRACLIENT1, USERFILENAME) ";
                            lcSql += ControlChars.NewLine + "SELECT BL_EXPORTFILELOG_SEQ.NEXTVAL, :FIRMNUMBER,SYSDATE, USER,TO_DATE('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "','DD-MM-YYYY') ";
                            lcSql += ControlChars.NewLine + ",'Export',";
                            lcSql += ControlChars.NewLine + " NULL AS SCRIPKEY, NULL AS FILENAME,";
                            lcSql += ControlChars.NewLine + " '0' AS SUBTYPE1,'1' AS SUBTYPE2, ";
                            lcSql += ControlChars.NewLine + " '' AS TRACLIENT1, 'INTRADAYNEXTITM' AS USERFILENAME ";
                            lcSql += " FROM DUAL WHERE EXISTS (SELECT 1 FROM BL_MASTPOSITION WHERE FIRMNUMBER = :FIRMNUMBER AND TRANSACTIONDATE = TO_DATE('" + tdTransactiondate.ToString("dd-MMM-yyyy") + "','DD-MON-YYYY')) ";

                            cmd.CommandText = lcSql;
                            cmd.CommandType = CommandType.Text;
                            cmd.BindByName = true;
                            cmd.ArrayBindCount = 1;
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(new OracleParameter("FIRMNUMBER", OracleDbType.Varchar2) { Value = new string[] { loLdcommon.gcFirmnumber } });
                            cmd.ExecuteNonQuery();
                            if (loTransaction != null)
                                loTransaction.Commit();

                            DataTable loPrevtable = new DataTable();
                            lcSql = "SELECT NVL(EXPORTSEQ,0000) EXPORTSEQ FROM BL_EXPORTFILELOG";
                            lcSql += ControlChars.NewLine + " WHERE FIRMNUMBER = :FIRMNUMBER";
                            lcSql += ControlChars.NewLine + " AND TO_CHAR(TRANSACTIONDATE,'DD-Mon-YYYY') = '" + tdTransactiondate.ToString("dd-MMM-yyyy") + "' ORDER BY EXPORTSEQ DESC";
                            loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                            loLdcommon.moDataadapter.SelectCommand.Parameters.Add("FIRMNUMBER", OracleDbType.Varchar2).Value = loLdcommon.gcFirmnumber;
                            loLdcommon.moDataadapter.Fill(loPrevtable);

                            // "CE" files pad the sequence to at least three digits, so 7 becomes
                            // "007".
                            string lcExportseq = Convert.ToString(loPrevtable.Rows[0]["EXPORTSEQ"]).PadLeft(3, '0');

                            // The name is the SCRIPKEY padded to four digits, then XPIE and the
                            // sequence. For example, SCRIPKEY 25, XPIE 1 and sequence 007 give
                            // 0025_1_007.
                            lcCefilepath = lcPath + "\\" + Convert.ToString(loTable.Rows[row]["SCRIPKEY"]).Trim().PadLeft(4, '0') + "_" + Convert.ToString(loTable.Rows[row]["XPIE"]) + "_" + lcExportseq;
                            loSw = new StreamWriter(lcCefilepath);

                            DataRow loFileRow = loFiletable.NewRow();
                            loFileRow["FILEPATH"] = lcCefilepath;
                            loFiletable.Rows.Add(loFileRow);
                        }

                        // Rows with a blank symbol are skipped and not counted. That keeps the
                        // leading serial (lnInrows + 1) running 1, 2, 3 over the lines actually
                        // written.
                        if (!(string.IsNullOrEmpty(Convert.ToString(loTable.Rows[row]["SECURITYSYMBOL"]).Trim())))
                        {
                            // The line layout is
                            // serial~XPIE^key~key~BUSINESSSEG~GROUPNAME~symbol~symbol~, where key
                            // is the SCRIPKEY padded to four digits.
                            loSw.WriteLine((lnInrows + 1).ToString() + "~" + Convert.ToString(loTable.Rows[row]["XPIE"]) + "^" + Convert.ToString(loTable.Rows[row]["SCRIPKEY"]).Trim().PadLeft(4, '0') + "~" + Convert.ToString(loTable.Rows[row]["SCRIPKEY"]).Trim().PadLeft(4, '0') + "~" + Convert.ToString(loTable.Rows[row]["BUSINESSSEG"]).Trim() + "~" + Convert.ToString(loTable.Rows[row]["GROUPNAME"]).Trim() + "~" + Convert.ToString(loTable.Rows[row]["SECURITYSYMBOL"]).Trim() + "~" + Convert.ToString(loTable.Rows[row]["SECURITYSYMBOL"]).Trim() + "~");
                            lnInrows++;
                        }
                    }
                    else
                    {
                        // Other option types use the same three-part key test as "XX" but write no
                        // log row, so no sequence number is used.
                        if (lcLastscripname != Convert.ToString(loTable.Rows[row]["SCRIPKEY"]) || (lcLastsymbol != Convert.ToString(loTable.Rows[row]["SECURITYSYMBOL"]) || lnLastoption != Convert.ToInt32(loTable.Rows[row]["XPIE"])))
                        {
                            if (loSw != null)
                            {
                                loSw.Close();
                                if (!string.IsNullOrEmpty(lcFilepath))
                                {
                                    // The statistics for these files pass 0 as the last argument,
                                    // where the other branches pass lnOpenneth.
                                    loLdcommon.setUserImportFilesstat(DateTime.Now, "Export", lcFilepath, lcLastscripname, lcLastsymbol, lnLastoption, lnTotrows, lnInrows, new FileInfo(lcFilepath).Length, File.GetLastWriteTime(lcFilepath), 0, 0);
                                }
                                lnInrows = 0;
                            }
                            lcLastscripname = Convert.ToString(loTable.Rows[row]["SCRIPKEY"]);
                            lcLastsymbol = Convert.ToString(loTable.Rows[row]["SECURITYSYMBOL"]);
                            lnLastoption = Convert.ToInt32(loTable.Rows[row]["XPIE"]);
                            // The name joins ISIN, XPIE, symbol and user id with no separators,
                            // then adds today's date as ddMMyyyy and a fixed suffix. A second run
                            // on the same day with the same key overwrites the file.
                            lcFilepath = lcPath + "\\" + Convert.ToString(loTable.Rows[row]["ISIN"]) + Convert.ToString(loTable.Rows[row]["XPIE"]) + Convert.ToString(loTable.Rows[row]["SECURITYSYMBOL"]) + loLdcommon.gcUserid.Trim() + "_" + DateTime.Now.ToString("ddMMyyyy") + "_INTRADAYNEXTITM";
                            loSw = new StreamWriter(lcFilepath);
                            // Each file starts with one header line: fixed column captions, then
                            // the group's symbol, ISIN, XPIE, COMBOMONTH and strike price.
                            loSw.WriteLine("~ExchangeCode~Security/ContractId(ISIN)/UPSI/CharityName/ESIC/PPF/ScripName~TransactionName~NebalAccountNo(If Applicable)~" + Convert.ToString(loTable.Rows[row]["SECURITYSYMBOL"]).Trim() + "~" + Convert.ToString(loTable.Rows[row]["ISIN"]).Trim() + "~" + Convert.ToString(loTable.Rows[row]["XPIE"]) + "~" + Convert.ToString(loTable.Rows[row]["COMBOMONTH"]) + "~" + Convert.ToString(loTable.Rows[row]["D4STRIKEPRICE"]));
                            DataRow loFileRow = loFiletable.NewRow();
                            loFileRow["FILEPATH"] = lcFilepath;
                            loFiletable.Rows.Add(loFileRow);
                        }
                        // Every row in the group writes a detail line of XPIE, EXCHCD, ISIN,
                        // SECCODE and expiry, with no blank check.
                        loSw.WriteLine(Convert.ToString(loTable.Rows[row]["XPIE"]) + "~" + Convert.ToString(loTable.Rows[row]["EXCHCD"]) + "~" + Convert.ToString(loTable.Rows[row]["ISIN"]).Trim() + "~" + Convert.ToString(loTable.Rows[row]["SECCODE"]).Trim() + "~" + Convert.ToString(loTable.Rows[row]["EXPIRYDATE10"]));
                        lnInrows++;
                    }
                }
                // The last open file is closed after the loop. The statistics are then reported
                // for whichever of the two paths is set, both using the final counters.
                if (loSw != null)
                {
                    loSw.Close();
                    if (!string.IsNullOrEmpty(lcFilepath))
                    {
                        loLdcommon.setUserImportFilesstat(DateTime.Now, "Export", lcFilepath, lcLastscripname, lcLastsymbol, lnLastoption, lnTotrows, lnInrows, new FileInfo(lcFilepath).Length, File.GetLastWriteTime(lcFilepath), 0, lnOpenneth);
                    }
                    if (!string.IsNullOrEmpty(lcCefilepath))
                    {
                        loLdcommon.setUserImportFilesstat(DateTime.Now, "Export", lcCefilepath, lcLastscripname, lcLastsymbol, lnLastoption, lnTotrows, lnInrows, new FileInfo(lcCefilepath).Length, File.GetLastWriteTime(lcCefilepath), 0, lnOpenneth);
                    }
                }
                // The connection is closed on success before the method returns, and the finally
                // then disposes it.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The caller gets a copy of the query rows, so the original table can be disposed
                // here.
                tblDisplay = loTable.Copy();
                loTable?.Dispose();
                loTable = null;
                loSw?.Dispose();
                loSw = null;
                lcSql = null;
                cmd?.Dispose();
                cmd = null;
                return loFiletable;
            }
            catch (Exception ex)
            {
                int lnLinenumber = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, @"(:line)(?i)(\s?)(\d+)"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @"(:line)(?i)(\s?)(\d+)").Index > 0)
                    {
                        lnLinenumber = Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @"(:line)(?i)(\s?)(\d+)").Groups[3].Value);
                    }
                }
                // The message joins the exception text, the current method's name and the line
                // number found above.
                loLdcommon.gcErrormessage = "Error in creating data" + ex.Message + Environment.NewLine + "Inside Function : " + System.Reflection.MethodInfo.GetCurrentMethod().Name + "  Linenumber :" + lnLinenumber.ToString();
                // A partly written file is closed here, but its statistics are not reported.
                loSw?.Close();
                loSw?.Dispose();
                loSw = null;
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // lcSql holds the last statement built before the failure, so the log shows which
                // query was in play.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSql);
                return null;
            }
            finally
            {
                // This finally runs on every exit from the try, including the early returns. It
                // disposes the connection and sets gcConn to null, so the caller must supply a new
                // open connection before calling again.
                cmd?.Dispose();
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
