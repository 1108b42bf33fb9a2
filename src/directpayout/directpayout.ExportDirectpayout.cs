/*
 * Builds bank payout text files from direct-sales payout rows read from Oracle, and returns a
 * table listing the files written. The method checks the process bitness and the connection, then
 * runs one query over the direct-sales, customer and client-bank tables. It walks the sorted rows
 * and switches between three output formats, opening a new file whenever a group key changes. Each
 * file it finishes is reported through setUserImportFilesstat, and the rows read are handed back
 * as a copy in tblDisplay. Every path inside the try disposes the shared adapter and connection on
 * loLdcommon, so callers must supply a fresh open connection on each call.
 */
using System;
using System.Data;
using System.IO;
using System.Data.SqlClient;
using BLL;
using riskdetails;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;

namespace directpayout
{
        public partial class directpayout : BllDisposable
        {
            #region export directpayout
            /// <summary>
            /// Returns null on any failure or when nothing matches, with loLdcommon.gcErrormessage
            /// set for the caller in the branches that set it. tcCashsettlementfilter is pasted
            /// into the inner WHERE after the fixed conditions, so it must be empty or start with a
            /// conjunction such as AND. tcFilepath must not be null, because Trim is called on it.
            /// </summary>
            public DataTable ExportDirectpayout(ldclasslibrary loLdcommon, string tcCashsettlementfilter, string tcFilepath
                , out DataTable tblDisplay)
            {
                // The out parameter is assigned first so the early returns before the try leave it
                // defined.
                tblDisplay = null;
                #region don't remove this
                // Stops with null when a 32-bit process runs on a 64-bit OS, closing the
                // connection first. This return is outside the try, so the finally block does not
                // dispose the connection here.
                if (Environment.Is64BitOperatingSystem == true && Environment.Is64BitProcess == false)
                {
                    loLdcommon.gcErrormessage = "Selected method cannot support in 64bit process...!!";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                #endregion
                                                
                // A connection that is not open is left as it is and not disposed, since this
                // return also comes before the try.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Connecting to sql server failed while writing direct payout...";
                    return null;
                }

                StreamWriter oFile = null;
                StreamWriter oControlfile = null;
                try
                                {
                    string lcFilename = string.Empty;  
                    string lcDefaultFolder = string.Empty;
                    // A blank path falls back to the user temp folder, which ends in a directory
                    // separator. A caller's path is concatenated directly with the file names, so
                    // it needs its own trailing separator for the files to land inside that
                    // folder.
                    if (tcFilepath.Trim() == "")
                    {
                        lcDefaultFolder = Path.GetTempPath();
                    }
                    else
                    {
                        lcDefaultFolder = tcFilepath.Trim();
                    }
                    if (!Directory.Exists(lcDefaultFolder))
                    {
                        // If the folder cannot be created, the method returns null, and the
                        // finally block still disposes the connection.
                        if (!loLdcommon.Createdirectory(lcDefaultFolder))
                        {
                            return null;
                        }
                    }
                    string lcBank = string.Empty;
                    string lcControlfilepath = string.Empty;
                    string lcSettdate = string.Empty;
                    int lnSettno = 0;
                    string lcSelstmtFormaincursor = string.Empty;
                    DataTable loFiletable = null;

                    // Inner query: payout rows joined to the customer and client-bank tables by
                    // account code, limited to the firm and financial year and to BANK account
                    // types on both sides. Qty and B_Qty add the current and previous day sales
                    // columns. The LEFT JOIN keeps rows without a branch match, with a null
                    // BRANCHNAME.
                    lcSelstmtFormaincursor = "SELECT dt1.*,br1.Branchname FROM (";
                    lcSelstmtFormaincursor = lcSelstmtFormaincursor + "SELECT  A.Actcode,Lname||Cast(A.Cldomen as varchar2(100)) as Acname,Actcodecity,Email,";
                    lcSelstmtFormaincursor = lcSelstmtFormaincursor + "(SELECT Curdesv AS Curname FROM Currencymain ";
                    lcSelstmtFormaincursor = lcSelstmtFormaincursor + "WHERE Curcode = a.Curcode) AS CurName,settdate,Settno,(Daysales + Lastdaysales) AS Qty,";
                    lcSelstmtFormaincursor = lcSelstmtFormaincursor + "(Daysalesb + Lastdaysalesb) AS B_Qty,Exchrate,autono," + Environment.NewLine;
                    lcSelstmtFormaincursor = lcSelstmtFormaincursor + "C.BANKNAME,C.BRANCHCODE,A.SALESBRANCHCODE,C.ACCNUM,A.RELEASEDATETIME,A.SETTTYPE,A.NETAMT,B.CLKYCNO,C.BCTYPE,";
                    lcSelstmtFormaincursor = lcSelstmtFormaincursor + "CLBKACCNUM,GETSTOCKPROPERTY('FILEUPLOAD',A.Actcode,'') AS FILEUPLOAD ";
                    lcSelstmtFormaincursor = lcSelstmtFormaincursor + "FROM Dirsales A,Custmast B,Clientbank C" + Environment.NewLine;
                    lcSelstmtFormaincursor = lcSelstmtFormaincursor + "WHERE A.Actcode = B.Actcode AND A.Actcode = C.CLCODE AND A.BANKCODE = 1 AND A.Finyear = :Finyear AND ";
                    lcSelstmtFormaincursor = lcSelstmtFormaincursor + "A.Firmnumber = :Firmnumber AND B.Firmnumber = :Firmnumber AND ";
                    lcSelstmtFormaincursor = lcSelstmtFormaincursor + "A.DPACCTYPE = 'BANK' AND C.ACTYPE = 'BANK' " + tcCashsettlementfilter + ") DT1 " + Environment.NewLine;
                    lcSelstmtFormaincursor = lcSelstmtFormaincursor + "LEFT JOIN BRANCH BR1 ON DT1.SALESBRANCHCODE = BR1.BRANCHCODE" + Environment.NewLine;
                    // Sorts rows with BRANCHCODE BNC after all others, and rows with BRANCHNAME
                    // HCL after those, then by sales branch, settlement date and number. The loop
                    // below needs each file's rows to arrive together, which is why this order
                    // matters.
                    lcSelstmtFormaincursor = lcSelstmtFormaincursor + "ORDER BY CASE WHEN TRIM(DT1.BRANCHCODE) = 'BNC' THEN 2 WHEN TRIM(BR1.BRANCHNAME) = 'HCL' THEN 3 ELSE 1 END, DT1.SALESBRANCHCODE, DT1.SETTDATE, DT1.SETTNO";

                    OracleCommand loCommand = new OracleCommand(lcSelstmtFormaincursor, loLdcommon.gcConn);
                    // Binding by name lets the single Firmnumber parameter fill both :Firmnumber
                    // placeholders. Positional binding would expect three values.
                    loCommand.BindByName = true;
                    loCommand.Parameters.Add(new OracleParameter("Finyear", loLdcommon.gcFinancialyear));
                    loCommand.Parameters.Add(new OracleParameter("Firmnumber", loLdcommon.gcFirmnumber));
                    loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
                    DataTable loCsrformain = new DataTable();
                    loLdcommon.moDataadapter.Fill(loCsrformain);
                    // With no rows, no file is created, the connection is closed, and null is
                    // returned with a message.
                    if (loCsrformain.Rows.Count == 0)
                    {
                        loLdcommon.gcErrormessage = "No Records found for selected criteria...!";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        if (loCsrformain != null)
                        {
                            loCsrformain.Dispose();
                            loCsrformain = null;
                        }
                        tblDisplay = null;
                        return null;
                    }
                    lcSelstmtFormaincursor = string.Empty;
                    loFiletable = new DataTable();
                    // The first row of the returned table holds only the database SYSDATE. Every
                    // row added afterwards holds only a FILENAME, so callers read the date from
                    // row 0 and the file names from the later rows.
                    lcSelstmtFormaincursor = "SELECT SYSDATE FROM SYS.DUAL ";
                    loLdcommon.moDataadapter = new OracleDataAdapter(lcSelstmtFormaincursor, loLdcommon.gcConn);
                    loLdcommon.moDataadapter.Fill(loFiletable);
                    loFiletable.Columns.Add("FILENAME");

                    // The total row count is passed unchanged to every statistics call. lnCount
                    // holds the rows written to the current file.
                    int lnRanges = loCsrformain.Rows.Count;
                    int lnCount = 0;
                    string lcNeftfilepath = string.Empty;
                    for (int lnInd = 0; lnInd <= loCsrformain.Rows.Count - 1; lnInd++)
                    {
                        // The BRANCHCODE test runs before the BRANCHNAME test, so a row that
                        // matches both is written in the IMPS format.
                        if (Convert.ToString(loCsrformain.Rows[lnInd]["BRANCHCODE"]).Trim().Equals("BNC"))
                        {
                            // A new IMPS file starts when the sales branch, settlement date or
                            // settlement number changes. It also starts when the current file name
                            // does not begin with the IMPSSET prefix, which forces a new file when
                            // the loop moves from NEF rows into BNC rows with the same keys.
                            if ((lcBank != Convert.ToString(loCsrformain.Rows[lnInd]["SALESBRANCHCODE"])) || (lcSettdate != Convert.ToString(loCsrformain.Rows[lnInd]["SETTDATE"])) || (lnSettno != Convert.ToInt32(loCsrformain.Rows[lnInd]["SETTNO"])) || !lcFilename.StartsWith(lcDefaultFolder + "IMPSSET"))
                            {
                                #region for branch
                                if (oFile != null)
                                {
                                    oFile.Close();
                                    if (!string.IsNullOrEmpty(lcFilename) && !string.IsNullOrWhiteSpace(lcFilename))
                                    {
                                        // Records the finished file with its row count, size and
                                        // write time. lnCount is reset only when a previous writer
                                        // existed.
                                        loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Export", lcFilename, lcBank, lcSettdate, lnSettno, lnRanges, lnCount, new FileInfo(lcFilename).Length, File.GetLastWriteTime(lcFilename), 0, 0);
                                    }
                                    lnCount = 0; //since new file is opened
                                }
                                //new file - difference is bank 
                                // or settlement date or settno
                                lcBank = Convert.ToString(loCsrformain.Rows[lnInd]["SALESBRANCHCODE"]);
                                lcSettdate = Convert.ToString(loCsrformain.Rows[lnInd]["SETTDATE"]);
                                lnSettno = Convert.ToInt32(loCsrformain.Rows[lnInd]["SETTNO"]);
                                // Example: SETTTYPE N and SETTNO 45 give IMPSSETN45.txt in the
                                // chosen folder. The name does not include the branch or the date.
                                lcFilename = lcDefaultFolder + @"IMPSSET" + Convert.ToString(loCsrformain.Rows[lnInd]["SETTTYPE"]) + Convert.ToString(loCsrformain.Rows[lnInd]["SETTNO"]) + ".txt";
                                oFile = new StreamWriter(lcFilename);
                                //HEADER
                                oFile.WriteLine("D|NEFT|" + Convert.ToString(loCsrformain.Rows[lnInd]["BANKNAME"]).Trim() + "|" + Convert.ToString(loCsrformain.Rows[lnInd]["SETTTYPE"]).Trim() + "|" + Convert.ToString(loCsrformain.Rows[lnInd]["SETTNO"]) + "|" + Convert.ToString(loCsrformain.Rows[lnInd]["RELEASEDATETIME"]) + "|" + Convert.ToString(loCsrformain.Rows[lnInd]["CURNAME"]));
                                // Each opened file gets its own FILENAME row in the returned
                                // table.
                                DataRow loFileRow = loFiletable.NewRow();
                                loFileRow["FILENAME"] = lcFilename;
                                loFiletable.Rows.Add(loFileRow);
                            }
                            //transaction
                            oFile.WriteLine("T|" + Convert.ToString(loCsrformain.Rows[lnInd]["ACTCODE"]) + "|" + Convert.ToString(loCsrformain.Rows[lnInd]["ACNAME"]) + "|" + Convert.ToString(loCsrformain.Rows[lnInd]["ACTCODECITY"]).Trim() + "|" + Convert.ToString(loCsrformain.Rows[lnInd]["ACCNUM"]).Trim() + "|" + Convert.ToString(loCsrformain.Rows[lnInd]["NETAMT"]));
                            // Detail row: account code, account name, city code, bank account
                            // number and net amount.
                            lnCount++;
                            #endregion
                        }
                        else if (Convert.ToString(loCsrformain.Rows[lnInd]["BRANCHNAME"]).Trim().Equals("HCL"))
                        {
                            // HCL rows reopen their pair of files only when the sales branch
                            // changes or no control file exists yet. A change of settlement date
                            // or number alone keeps writing to the same pair.
                            if (lcBank != Convert.ToString(loCsrformain.Rows[lnInd]["SALESBRANCHCODE"]) || oControlfile == null)
                            {
                                #region control files
                                // Closes whichever writer is open, which may still be the last
                                // IMPS or NEF file. The statistics call here uses the HCL NEF
                                // path, which stays empty until the first HCL pair has been
                                // opened.
                                if (oFile != null)
                                {
                                    oFile.Close();
                                    if (!string.IsNullOrEmpty(lcNeftfilepath) && !string.IsNullOrWhiteSpace(lcNeftfilepath))
                                    {
                                        loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Export", lcNeftfilepath, lcBank, lcSettdate, lnSettno, lnRanges, lnCount, new FileInfo(lcNeftfilepath).Length, File.GetLastWriteTime(lcNeftfilepath), 0, 0);
                                    }
                                }
                                if (oControlfile != null)
                                {
                                    oControlfile.Close();
                                    if (!string.IsNullOrEmpty(lcControlfilepath) && !string.IsNullOrWhiteSpace(lcControlfilepath))
                                    {
                                        loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Export", lcControlfilepath, lcBank, lcSettdate, lnSettno, lnRanges, lnCount, new FileInfo(lcControlfilepath).Length, File.GetLastWriteTime(lcControlfilepath), 0, 0);
                                    }
                                }
                                // One counter serves both files of the pair, so each statistics
                                // call for them receives the combined count. lcSettdate and
                                // lnSettno are not updated in this branch, so they keep the values
                                // left by earlier groups.
                                lnCount = 0; //since new files are opened
                                // Example: BANKNAME 12 and SETTNO 1234 give
                                // CONIMPSSET0012234NEF.txt, from 12 padded to 0012 and 1234 padded
                                // to 0001234 with characters 4 to 6 taken. A SETTNO longer than
                                // seven digits is not padded, so those middle characters are taken
                                // instead.
                                lcNeftfilepath = lcDefaultFolder + @"CONIMPSSET" + Convert.ToString(loCsrformain.Rows[lnInd]["BANKNAME"]).Trim().PadLeft(4, '0') + Convert.ToString(loCsrformain.Rows[lnInd]["SETTNO"]).PadLeft(7, '0').Substring(4, 3) + "NEF.txt";
                                oFile = new StreamWriter(lcNeftfilepath);
                                DataRow loFileRow = loFiletable.NewRow();
                                loFileRow["FILENAME"] = lcNeftfilepath;
                                loFiletable.Rows.Add(loFileRow);

                                // The companion file has the same stem without the NEF suffix, for
                                // example CONIMPSSET0012234.txt.
                                lcControlfilepath = lcDefaultFolder + @"CONIMPSSET" + Convert.ToString(loCsrformain.Rows[lnInd]["BANKNAME"]).Trim().PadLeft(4, '0') + Convert.ToString(loCsrformain.Rows[lnInd]["SETTNO"]).PadLeft(7, '0').Substring(4, 3) + ".txt";
                                oControlfile = new StreamWriter(lcControlfilepath);
                                loFileRow = loFiletable.NewRow();
                                loFileRow["FILENAME"] = lcControlfilepath;
                                loFiletable.Rows.Add(loFileRow);

                                // Only the branch is stored as the key for these files. That is
                                // why the condition above also checks whether the control file is
                                // null.
                                lcBank = Convert.ToString(loCsrformain.Rows[lnInd]["SALESBRANCHCODE"]);
                                #endregion
                            }
                            // Within an HCL group, rows whose BCTYPE is BNC go to the NEF-suffixed
                            // file and all others go to the control file.
                            if (Convert.ToString(loCsrformain.Rows[lnInd]["BCTYPE"]).Trim() == "BNC")
                            {
                                // Fixed-width record: characters 2-3 and 7-8 of the financial
                                // year, a literal 2, three settlement digits, four-digit bank,
                                // seven-digit KYC number and nine-digit net amount. These are
                                // followed by account number, city code and BCTYPE. An amount
                                // longer than nine characters is not truncated, so the line grows.
                                oFile.WriteLine(loLdcommon.gcFinancialyear.Substring(2, 2) + loLdcommon.gcFinancialyear.Substring(7, 2) + "2" + Convert.ToString(loCsrformain.Rows[lnInd]["SETTNO"]).PadLeft(7, '0').Substring(4, 3) + Convert.ToString(loCsrformain.Rows[lnInd]["BANKNAME"]).Trim().PadLeft(4, '0') + Convert.ToString(loCsrformain.Rows[lnInd]["CLKYCNO"]).Trim().PadLeft(7, '0') + Convert.ToString(loCsrformain.Rows[lnInd]["NETAMT"]).Trim().PadLeft(9, '0') + Convert.ToString(loCsrformain.Rows[lnInd]["ACCNUM"]).Trim() + Convert.ToString(loCsrformain.Rows[lnInd]["ACTCODECITY"]).Trim() + Convert.ToString(loCsrformain.Rows[lnInd]["BCTYPE"]));
                            }
                            else
                            {
                                // Same layout as the NEF-suffixed record, except that the city
                                // code comes before the account number here.
                                oControlfile.WriteLine(loLdcommon.gcFinancialyear.Substring(2, 2) + loLdcommon.gcFinancialyear.Substring(7, 2) + "2" + Convert.ToString(loCsrformain.Rows[lnInd]["SETTNO"]).PadLeft(7, '0').Substring(4, 3) + Convert.ToString(loCsrformain.Rows[lnInd]["BANKNAME"]).Trim().PadLeft(4, '0') + Convert.ToString(loCsrformain.Rows[lnInd]["CLKYCNO"]).Trim().PadLeft(7, '0') + Convert.ToString(loCsrformain.Rows[lnInd]["NETAMT"]).Trim().PadLeft(9, '0') + Convert.ToString(loCsrformain.Rows[lnInd]["ACTCODECITY"]).Trim() + Convert.ToString(loCsrformain.Rows[lnInd]["ACCNUM"]).Trim() + Convert.ToString(loCsrformain.Rows[lnInd]["BCTYPE"]));
                            }
                            lnCount++;
                        }
                        else
                        {
                            // NEF files split on the same three keys as IMPS files, but without
                            // the prefix check, because rows of this kind sort first.
                            if ((lcBank != Convert.ToString(loCsrformain.Rows[lnInd]["SALESBRANCHCODE"])) || (lcSettdate != Convert.ToString(loCsrformain.Rows[lnInd]["SETTDATE"])) || (lnSettno != Convert.ToInt32(loCsrformain.Rows[lnInd]["SETTNO"])))
                            {
                                #region Neft
                                if (oFile != null)
                                {
                                    oFile.Close();
                                    if (!string.IsNullOrEmpty(lcFilename) && !string.IsNullOrWhiteSpace(lcFilename))
                                    {
                                        loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Export", lcFilename, lcBank, lcSettdate, lnSettno, lnRanges, lnCount, new FileInfo(lcFilename).Length, File.GetLastWriteTime(lcFilename), 0, 0);
                                    }
                                    lnCount = 0; //since new file is opened
                                }
                                //new file - difference is bank 
                                // or settlement date or settno
                                lcBank = Convert.ToString(loCsrformain.Rows[lnInd]["SALESBRANCHCODE"]);
                                lcSettdate = Convert.ToString(loCsrformain.Rows[lnInd]["SETTDATE"]);
                                lnSettno = Convert.ToInt32(loCsrformain.Rows[lnInd]["SETTNO"]);
                                // Example: SETTTYPE N, SETTNO 45, BANKNAME 12 and user id ABC give
                                // NEFN4512ABC_ plus the current time to the second and .txt. Two
                                // groups started within the same second by the same user can
                                // therefore share a name only if the other parts also match.
                                lcFilename = lcDefaultFolder + @"NEF" + Convert.ToString(loCsrformain.Rows[lnInd]["SETTTYPE"]) + Convert.ToString(loCsrformain.Rows[lnInd]["SETTNO"]) + Convert.ToString(loCsrformain.Rows[lnInd]["BANKNAME"]) + loLdcommon.gcUserid.Trim() + "_" + System.DateTime.Now.ToString("ddMMyyyyHHmmss") + ".txt";
                                oFile = new StreamWriter(lcFilename);
                                //HEADER
                                oFile.WriteLine("H|" + Convert.ToString(loCsrformain.Rows[lnInd]["BANKNAME"]).Trim() + "|" + Convert.ToString(loCsrformain.Rows[lnInd]["SETTTYPE"]).Trim() + "|" + Convert.ToString(loCsrformain.Rows[lnInd]["SETTNO"]) + "|" + Convert.ToString(loCsrformain.Rows[lnInd]["RELEASEDATETIME"]) + "|" + Convert.ToString(loCsrformain.Rows[lnInd]["CURNAME"]));
                                DataRow loFileRow = loFiletable.NewRow();
                                loFileRow["FILENAME"] = lcFilename;
                                loFiletable.Rows.Add(loFileRow);
                            }
                            //transaction
                            oFile.WriteLine("T|" + Convert.ToString(loCsrformain.Rows[lnInd]["ACTCODE"]) + "|" + Convert.ToString(loCsrformain.Rows[lnInd]["ACNAME"]) + "|" + Convert.ToString(loCsrformain.Rows[lnInd]["ACTCODECITY"]).Trim() + "|" + Convert.ToString(loCsrformain.Rows[lnInd]["ACCNUM"]).Trim() + "|" + Convert.ToString(loCsrformain.Rows[lnInd]["NETAMT"]));
                            lnCount++;
                            #endregion
                        }
                    }
                    // After the loop, the writer still open belongs to the last group. Statistics
                    // are recorded for both the last IMPS/NEF name and the last HCL NEF name
                    // whenever either was set, each with the final lnCount.
                    if (oFile != null)
                    {
                        oFile.Close();
                        if (!string.IsNullOrEmpty(lcFilename) && !string.IsNullOrWhiteSpace(lcFilename))
                        {
                            loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Export", lcFilename, lcBank, lcSettdate, lnSettno, lnRanges, lnCount, new FileInfo(lcFilename).Length, File.GetLastWriteTime(lcFilename), 0, 0);
                        }
                        if (!string.IsNullOrEmpty(lcNeftfilepath) && !string.IsNullOrWhiteSpace(lcNeftfilepath))
                        {
                            loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Export", lcNeftfilepath, lcBank, lcSettdate, lnSettno, lnRanges, lnCount, new FileInfo(lcNeftfilepath).Length, File.GetLastWriteTime(lcNeftfilepath), 0, 0);
                        }
                    }
                    // The control file exists only when at least one HCL row was processed.
                    if (oControlfile != null)
                    {
                        oControlfile.Close();
                        if (!string.IsNullOrEmpty(lcControlfilepath) && !string.IsNullOrWhiteSpace(lcControlfilepath))
                        {
                            loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Export", lcControlfilepath, lcBank, lcSettdate, lnSettno, lnRanges, lnCount, new FileInfo(lcControlfilepath).Length, File.GetLastWriteTime(lcControlfilepath), 0, 0);
                        }
                    }
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    // The copy is taken before the query table is disposed, so the caller gets an
                    // independent table.
                    tblDisplay = loCsrformain.Copy();
                    if (loCsrformain != null)
                    {
                        loCsrformain.Dispose();
                        loCsrformain = null;
                    }
                    // Dispose after Close releases the writer and clears the reference so the
                    // catch and finally blocks do not act on it again.
                    if (oFile != null)
                    {
                        oFile.Dispose();
                        oFile = null;
                    }
                    if (oControlfile != null)
                    {
                        oControlfile.Dispose();
                        oControlfile = null;
                    }
                    lcSelstmtFormaincursor = null;
                    return loFiletable;
                }

                catch (Exception loError)
                {
                    int lnLineno = 0;
                    // Takes the first "line N" number from the stack trace. It stays 0 when the
                    // trace has no line information or the match sits at position 0.
                    if (System.Text.RegularExpressions.Regex.IsMatch(loError.StackTrace, "line\\ (\\d+)"))
                    {
                        if (System.Text.RegularExpressions.Regex.Match(loError.StackTrace, @"line\ (\d+)").Index > 0)
                        {
                            lnLineno = Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(loError.StackTrace, @"line\ (\d+)").Groups[1].Value);
                        }
                    }
                    // The message combines the exception text, the method name and the extracted
                    // line number, and it is also written to the error log below.
                    loLdcommon.gcErrormessage = "Oops, Something went wrong..." + loError.Message + System.Environment.NewLine + "EROTP: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " (Line no:" + lnLineno.ToString();
                    // Both writers are closed before being disposed, so the buffered content of
                    // partly written files reaches disk before null is returned.
                    if (oFile != null)
                    {
                        oFile.Close();
                    }
                    if (oControlfile != null)
                    {
                        oControlfile.Close();
                    }
                    if (oFile != null)
                    {
                        oFile.Dispose();
                        oFile = null;
                    }
                    if (oControlfile != null)
                    {
                        oControlfile.Dispose();
                        oControlfile = null;
                    }
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    // The log entry joins the user id and the login IP address into a single
                    // value.
                    loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, loError.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, "");
                    return null;
                }
                finally
                {
                    // Runs after every path inside the try, including the empty-result and
                    // folder-failure returns. It disposes the adapter and the connection and sets
                    // both to null on loLdcommon.
                    if (loLdcommon.moDataadapter != null)
                    {
                        loLdcommon.moDataadapter.Dispose();
                    }
                    loLdcommon.moDataadapter = null;
                    // gcConn is disposed and cleared here, so any later use of loLdcommon needs a
                    // new connection assigned first.
                    loLdcommon.gcConn.Dispose();
                    loLdcommon.gcConn = null;
                }
            }

            #endregion



    }
}
