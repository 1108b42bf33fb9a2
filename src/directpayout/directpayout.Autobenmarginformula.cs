/*
 * Builds a direct payout allocation from an exported XML holdings file. It first checks the shared
 * connection, a 64-bit process, the settlement master, setup parameters, a lock and that the file
 * exists. It then runs one of two risk calculations to get a per-client requirement. Walking the
 * file's rows in client and date order, it fills Assignedqty so the assigned value (quantity times
 * rate) per client reaches that requirement, rounding the last row up to whole units and lot size.
 * It returns the allocated rows and the risk table in a DataSet, or null on failure, and always
 * disposes the shared connection and adapter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using BLL;
using directpayoutservice;
using Oracle.ManagedDataAccess.Client;
using riskdetails;

namespace directpayout
{
    public partial class directpayout : BllDisposable
    {
        #region Autobenmarginformula
        /// <summary>
        /// Most parameters are only forwarded to the risk calculation. The ones read directly here
        /// are tcXmlFile, tnIgnoremaxlogic, tnMembernetMargin, tnAdditionalfinper, tnIgnoreamount,
        /// tnIgnorePoaamount, tnPoaAccounttransfer, tnIgnorePartialdelivery and tcFirmnumber, which
        /// goes to the error log.
        /// </summary>
        public DataSet Autobenmarginformula(string tcBackend, int tnDatasessionid, string tcDbfalias, double tnHaircut, DateTime tdStartdate, double tnlosspercentage, double tnProfitpercentage, int tnExcludevb, int tnAngleselection, DateTime tdCashpayindate, DateTime tdFopayindate, string tcMainstring, string tcSubstring, bool tlCategoryclient, int tnIgnorespan, int tnClearbalance, double tnOssalesper, int tnClearStocks, string tcFirmFilter, string tcExchangeFilter, string tcDatacriteria, string tcFirmnumber
            , int tnBalancemargin, int tnProductgroup, Ldcommon.ldclasslibrary loLdcommon, int tnLoginfirm, string tcSeries, int tnClitypeusd, int tnProdtypeusd, int tnBdrcodeusd, int tnClicatusd, int tnChargeInterest, int tnCreditInterest, DateTime tdIntstartdate, DateTime tdIntenddate, int tnExcludefo, int tnSetoff, string tcExchangecode
            , double tnChargeabove , int tnIncludemargin , DateTime tdCommoditydate , string tcComFirmnumber , double tnSchemeper , int tnDelayedpaycharges , int tnDpcharges, DateTime tdDpstartdate , DateTime tdDpenddate , double tnBentopoolcharge , double tnIntercharge ,
                                                double tnOffmarket , DateTime tdMarketdate, int tnInpercentage, int tnBothside, int tnPerscriponlyonce, string tcDematfilter, int tnIgnoremaxlogic, int tnExcludepoa, string tcXmlFile, string tcReqXmlfile, bool tlRequested, int tnSpanchargecode, int tnFuturereceipt , int tnExcludeSuspendedscrip,
                                                DateTime tdSpandate, int tnIgnorePoabenefitflag, int tnTransfermodeclearance,int tnIgnorecusaaccount, int tnAboveage, int tnIgnorePoavaluation,int tnDeducttodayqty, DateTime tdPoadate, int tnIgnoreFundedstocks, int tnExcludeSebimtfledgerbalance,
                                                int tnFastmethod ,int tnIntradaymargin, int tnMembernetMargin, LdAddon.ldclasslibrary loLdAddon, int tnPoaAccounttransfer, double tnIgnorePoaamount, int tnIgnoreamount, int tnIgnorePartialdelivery, double tnAdditionalfinper, int tnInterestNetMethod, int tnIgnoreCashVarmargin, int tnInterest5050mtf)
        {
            string lcInsertQuery= string.Empty;
            DataTable loBenout = new DataTable();
            riskinfo loriskinfo = new riskinfo();
            // The command is created from the shared connection before the open check. It is
            // reused for both the temp-table insert and the delete, then disposed at the end and
            // again in finally.
            OracleCommand loCmd = loLdcommon.gcConn.CreateCommand();
            try
            {
                // Every early return below still passes through finally, which disposes and nulls
                // the shared connection and adapter.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = Messages.DBConnectionFailed;
                    return null;
                }

                if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = Messages.LoggedInAccountOSisNot64BitAccount;
                    loLdcommon.gcConn?.Close();
                    return null;
                }
                int lnReportOption = 7;


                DataTable loclientdt = new DataTable();
                loclientdt = loLdAddon.getSettlementmaster(tnDatasessionid, lnReportOption, "", "", 0, tdStartdate, loLdcommon);
                // Callees report success through a gcErrormessage whose first two characters equal
                // Messages.Proceed. Any other prefix aborts with null and leaves the callee's
                // message as the reason.
                if (!(loLdcommon.gcErrormessage.Substring(0, 2) == Messages.Proceed))
                {
                    loLdcommon.gcConn?.Close();
                    loBenout?.Dispose();
                    loBenout = null;
                    loclientdt?.Dispose();
                    loclientdt = null;
                    return null;
                }

                // An empty settlement master means there is no client to pay out, so the method
                // stops with ClientNotFound.
                if (loclientdt.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = Messages.ClientNotFound;
                    loLdcommon.gcConn?.Close();
                    loBenout?.Dispose();
                    loBenout = null;
                    loclientdt?.Dispose();
                    loclientdt = null;
                    return null;
                }


                DataTable loSetupparadt = new DataTable();
                loSetupparadt = loLdcommon.getsetupparameters(tnDatasessionid, 1);
                if (!(loLdcommon.gcErrormessage.Substring(0, 2) == Messages.Proceed))
                {
                    loLdcommon.gcConn?.Close();
                    loBenout?.Dispose();
                    loBenout = null;
                    loclientdt?.Dispose();
                    loclientdt = null;
                    loSetupparadt?.Dispose();
                    loSetupparadt = null;
                    return null;
                }
                // A zero result from the lock check ends the run with null, and no message is set
                // here.
                if (loLdcommon.checklockstatus("032", "", "", 0, "Direct Pay Out", tdStartdate, false) == 0)
                {
                    loLdcommon.gcConn?.Close();
                    loBenout?.Dispose();
                    loBenout = null;
                    loclientdt?.Dispose();
                    loclientdt = null;
                    loSetupparadt?.Dispose();
                    loSetupparadt = null;
                    return null;
                }
                // The message names the missing path so the user can export the file again.
                if (!File.Exists(tcXmlFile))
                {
                    loLdcommon.gcErrormessage = Messages.XMLFileNotFound + tcXmlFile+Messages.plsexporttheexcel;
                    loLdcommon.gcConn?.Close();
                    loBenout?.Dispose();
                    loBenout = null;
                    loclientdt?.Dispose();
                    loclientdt = null;
                    loSetupparadt?.Dispose();
                    loSetupparadt = null;
                    return null;
                }
                DataTable ldtLoadexcel = new DataTable();
                ldtLoadexcel.ReadXml(tcXmlFile);
                List<string> loBenClient = new List<string>();
                // Assignedqty is reset to 0 on every row first, so any row the allocation loop
                // filters out is returned with nothing assigned. Distinct client codes are
                // collected in first-seen order.
                for (var lnI = 0; lnI <= ldtLoadexcel.Rows.Count - 1; lnI++)
                {
                    ldtLoadexcel.Rows[lnI][MgrnUtil.Assignedqty] = 0;
                    if (loBenClient.IndexOf(Convert.ToString(ldtLoadexcel.Rows[lnI][MgrnUtil.Clientcode])) < 0)
                    {
                        loBenClient.Add(Convert.ToString(ldtLoadexcel.Rows[lnI][MgrnUtil.Clientcode]));
                    }
                }
                // The allocation loop depends on this sort. Each client's rows are contiguous, so
                // a change of client code marks a new client, and earlier dates are filled before
                // later ones.
                ldtLoadexcel.DefaultView.Sort = MgrnUtil.Clientcode + ",Date";
                ldtLoadexcel = ldtLoadexcel.DefaultView.ToTable();
                // An empty file yields no client codes, and the method stops here before any
                // database write.
                if (loBenClient.Count() == 0)
                {
                    loLdcommon.gcErrormessage = Messages.ClientcodenotfoundintheXMLFile;
                    loLdcommon.gcConn?.Close();
                    loBenout?.Dispose();
                    loBenout = null;
                    loclientdt?.Dispose();
                    loclientdt = null;
                    loSetupparadt?.Dispose();
                    loSetupparadt = null;
                    ldtLoadexcel?.Dispose();
                    ldtLoadexcel = null;
                    return null;
                }
                // Because zero clients already returned, this is true only for exactly one
                // distinct client. The flag is passed only on the MarginFundingriskfactor path.
                var llBenClientcode = loBenClient.Count <= 1;

                OracleParameter loBenParameter;
                if (loBenClient.Count > 0) 
                {
                    // The insert uses Oracle array binding. With ArrayBindCount set to n and each
                    // parameter given an n-element array, one ExecuteNonQuery writes n rows. For
                    // clients A, B and C, three rows are written, each repeating the same user id
                    // and session id.
                    loBenParameter = new OracleParameter("pc_paytoclient", OracleDbType.Char, 10, ParameterDirection.Input);
                    lcInsertQuery = "INSERT INTO axcibsclient_temp(instid, datasessionid,pc_paytoclient) " + "Values(:in_instid, :in_datasessionid, :pc_paytoclient)";
                    loCmd.CommandText = lcInsertQuery;
                    loCmd.CommandType = CommandType.Text;
                    loCmd.BindByName = true;
                    loCmd.ArrayBindCount = loBenClient.Count();
                    loBenParameter.Value = loBenClient.ToArray();
                    loCmd.Parameters.Clear();
                    loCmd.Parameters.Add(loBenParameter);
                    loCmd.Parameters.Add("in_instid", Enumerable.Repeat(loLdcommon.gcUserid, loBenClient.Count).ToArray());
                    loCmd.Parameters.Add("in_datasessionid", Enumerable.Repeat(tnDatasessionid, loBenClient.Count).ToArray());
                    loCmd.ExecuteNonQuery();

                    // The delete removes every temp row for this user and session, and it runs
                    // before the risk calculation is called.
                    loCmd.CommandText = "Delete from axcibsclient_temp where  instid=(:in_instid) and datasessionid=(:in_datasessionid)";
                    loCmd.Parameters.Clear();
                    loCmd.Parameters.Add("in_instid", loLdcommon.gcUserid);
                    loCmd.Parameters.Add("in_datasessionid", tnDatasessionid);
                    // ArrayBindCount must go back to 0 so the delete runs once with scalar
                    // parameters instead of expecting arrays.
                    loCmd.ArrayBindCount = 0;
                    loCmd.CommandType = CommandType.Text;
                    loCmd.ExecuteNonQuery();
                    loBenParameter?.Dispose();
                    loBenParameter = null;
                }

                // tnIgnoremaxlogic picks the risk calculation here. It also picks, later in the
                // loop, which risk column becomes the client's requirement.
                if (tnIgnoremaxlogic == 1)
                {
                    loBenout = loriskinfo.MarginFundingriskfactor(tcBackend, tnDatasessionid, tcDbfalias,
                    tnHaircut, tdStartdate, tnlosspercentage, tnProfitpercentage, tnExcludevb, tnAngleselection,
                    tdCashpayindate, tdFopayindate, tcMainstring, tcSubstring, tlCategoryclient,
                    tnIgnorespan, tnClearbalance, tnOssalesper, tnClearStocks, tcFirmFilter, tcExchangeFilter, tcDatacriteria, tcFirmnumber, tnBalancemargin,
                    tnProductgroup, loLdcommon, tnLoginfirm, 0, tnFuturereceipt, tnExcludeSuspendedscrip,
                    tdSpandate, tnIgnorePoabenefitflag, tnChargeInterest, tnCreditInterest, tdIntstartdate, tdIntenddate,
                    tnExcludefo, tnSetoff, tcExchangecode, tnChargeabove, tnIncludemargin, tnTransfermodeclearance, true, 0, 0, false, "",
                    tnIgnorecusaaccount, tnAboveage, tnIgnorePoavaluation, tnDeducttodayqty, tdPoadate, tnIgnoreCashVarmargin, tnExcludeSebimtfledgerbalance, tnFastmethod, tnIgnoreFundedstocks, tnIntradaymargin, 1, 1, 1, 1, tnInterestNetMethod, llBenClientcode, tnInterest5050mtf);

                }
                else
                {
                    // This path forwards several fixed or blank values and uses
                    // loLdcommon.gcFirmnumber instead of tcFirmnumber.
                    loBenout = loriskinfo.RelMarginFundingriskfactor("", 0, "",
                    tnHaircut, tdStartdate, tnlosspercentage, tnProfitpercentage, tnExcludevb, 1, tdCashpayindate, tdFopayindate, "", tcMainstring, false,
                    tnIgnorespan, tnClearbalance, tnOssalesper, tnClearStocks, tcFirmFilter, "", "", loLdcommon.gcFirmnumber, tnBalancemargin,
                    tnProductgroup, tnClitypeusd, tnProdtypeusd, tnBdrcodeusd, tnClicatusd, tnChargeInterest, tnCreditInterest, tdIntstartdate, tdIntenddate, tnExcludefo, tnSetoff, tcExchangecode,
                    tnChargeabove, tnIncludemargin, tdCommoditydate, tcComFirmnumber, tnSchemeper, loLdcommon, tnDelayedpaycharges, tnDpcharges, tdDpstartdate, tdDpenddate,
                    tnBentopoolcharge, tnIntercharge, tnOffmarket, tdMarketdate, tnInpercentage, tnBothside, tnPerscriponlyonce, tcDematfilter, tnExcludepoa, 0,
                    tnLoginfirm, true, tnSpanchargecode, tnFuturereceipt, tdSpandate, "", tnIgnorecusaaccount, tnIgnorePoabenefitflag, tnAboveage, tnDeducttodayqty, tdPoadate, tnIgnoreFundedstocks, tnExcludeSebimtfledgerbalance, tnFastmethod, tnIntradaymargin);

                }
                // The connection is closed as soon as the risk result is back, and everything
                // after this works on in-memory tables.
                loLdcommon.gcConn?.Close();
                if (!(loLdcommon.gcErrormessage.Substring(0, 2) == Messages.Proceed))
                {
                    loclientdt?.Dispose();
                    loclientdt = null;
                    loSetupparadt?.Dispose();
                    loSetupparadt = null;
                    ldtLoadexcel?.Dispose();
                    ldtLoadexcel = null;
                    loBenout?.Dispose();
                    loBenout = null;
                    return null;
                }
                // The client-code key lets Rows.Find look up each client's risk row. Setting it
                // fails if a client code repeats or is null, and the catch block then reports the
                // error.
                loBenout.PrimaryKey = new DataColumn[] { loBenout.Columns[MgrnUtil.Clientcode] };
                // These hold the running state for the current client: its code, its risk row, the
                // requirement (lnUpdateqty) and the value already assigned (lnAddedasset).
                string lcClient = string.Empty;
                double lnAddedasset = 0;
                double lnUpdateqty = 0;
                DataRow loRow = null;
                for (var lnI = 0; lnI <= ldtLoadexcel.Rows.Count - 1; lnI++)
                {
                    // Only rows with a zero Sharesoughttopurchase are allocated, and rows failing
                    // any of the nested filters keep Assignedqty 0.
                    if (Convert.ToDouble(ldtLoadexcel.Rows[lnI][MgrnUtil.Sharesoughttopurchase]) == 0)
                    {
                        // A row whose currency marker is "$" is taken only when its Amount is
                        // positive.
                        if ((Convert.ToString(ldtLoadexcel.Rows[lnI][ChargeNameCondition.Indiancurrencyvarname]) !=  "$") ||
                             (Convert.ToDouble(ldtLoadexcel.Rows[lnI][MgrnUtil.Amount]) > 0))
                        {
                            // With tnPoaAccounttransfer set to 1, only rows whose source equals
                            // ComUtil.Client are allocated.
                            if ((((tnPoaAccounttransfer == 0) || ((tnPoaAccounttransfer == 1) &&
                                (Convert.ToString(ldtLoadexcel.Rows[lnI][MgrnUtil.Sourcevb]) == ComUtil.Client))))
                            )
                            {
                                // A row with a foreign amount is taken only if its Amount is also
                                // non-zero.
                                if ((Convert.ToDouble(ldtLoadexcel.Rows[lnI][MgrnUtil.Amountforeign]) == 0) ||
                                    ((Convert.ToDouble(ldtLoadexcel.Rows[lnI][MgrnUtil.Amount]) != 0) ))
                                {

                                    // A client change is detected only on rows that pass the
                                    // filters above, and it reloads the requirement and resets the
                                    // running total.
                                    if (lcClient != Convert.ToString(ldtLoadexcel.Rows[lnI][MgrnUtil.Clientcode]))
                                    {
                                        lcClient = Convert.ToString(ldtLoadexcel.Rows[lnI][MgrnUtil.Clientcode]);
                                        loRow = loBenout.Rows.Find(new object[] { lcClient });
                                        if (loRow != null)
                                        {
                                            if (tnIgnoremaxlogic == 1)
                                            {
                                                if (tnMembernetMargin == 1)
                                                {
                                                    // The membership margin balance is negated to give a
                                                    // positive requirement. For example, with a balance
                                                    // of -20000, tnIgnoreamount 5000 and
                                                    // tnAdditionalfinper 2.5, the requirement becomes
                                                    // 20000 + 500 = 20500.
                                                    lnUpdateqty = Convert.ToDouble(loRow[ColUtil.Membershipmarginbalance])*-1;
                                                    if (lnUpdateqty > tnIgnoreamount)
                                                    {
                                                        lnUpdateqty = lnUpdateqty+ Math.Round(((lnUpdateqty * tnAdditionalfinper) / 100), 2);
                                                    }
                                                }
                                                else
                                                {
                                                    lnUpdateqty = Convert.ToDouble(loRow[ColUtil.Clientdebitbalance]);
                                                }
                                            }
                                            else
                                            {
                                                // Outside the tnIgnoremaxlogic path, the risk row's
                                                // Sharerequired is the requirement.
                                                lnUpdateqty = Convert.ToDouble(loRow[ColUtil.Sharerequired]);
                                            }
                                        }
                                        else
                                        {
                                            // A client missing from the risk table gets a
                                            // requirement of 0. The test lnAddedasset <
                                            // lnUpdateqty then fails, so its ordinary rows stay at
                                            // 0.
                                            lnUpdateqty = 0;
                                        }
                                        lnAddedasset = 0;
                                    }
                                    // Rows with settlement status "P" receive their full available
                                    // quantity (the else branch below). That value is not added to
                                    // lnAddedasset, so it does not count toward the requirement.
                                    if (Convert.ToString(ldtLoadexcel.Rows[lnI]["settlement_status"]) != "P")
                                    {
                                        // Rows without a positive approval_flag are skipped and
                                        // keep 0.
                                        if (Convert.ToDouble(ldtLoadexcel.Rows[lnI]["approval_flag"]) > 0)
                                        {
                                            // Rom and Rfc sources bypass the value allocation and
                                            // are handled after this block.
                                            if (Convert.ToString(ldtLoadexcel.Rows[lnI][MgrnUtil.Sourcevb]) != ComUtil.Rom)
                                            {
                                                if (Convert.ToString(ldtLoadexcel.Rows[lnI][MgrnUtil.Sourcevb]) != ComUtil.Rfc)
                                                {
                                                    double lnRate = Convert.ToDouble(ldtLoadexcel.Rows[lnI][MgrnUtil.Rate]);
                                                    // && binds tighter than ||, so the inner groups are
                                                    // read as four alternatives. A row is allocated
                                                    // while the client is not yet covered and one of
                                                    // these holds: (1) the requirement exceeds a
                                                    // non-zero tnIgnoreamount and tnIgnorePoaamount is
                                                    // 0; (2) both thresholds are 0; (3) the requirement
                                                    // exceeds a non-zero tnIgnorePoaamount and
                                                    // BALFROMPOA is "N"; (4) the requirement exceeds a
                                                    // non-zero tnIgnoreamount and BALFROMPOA is "Y".
                                                    if ((lnAddedasset < lnUpdateqty) && ((lnUpdateqty> tnIgnoreamount) && tnIgnoreamount != 0 && tnIgnorePoaamount == 0 || (tnIgnoreamount == 0 && tnIgnorePoaamount == 0) || (lnUpdateqty > tnIgnorePoaamount && tnIgnorePoaamount != 0 && (!(loRow is null)) && (Convert.ToString(loRow["BALFROMPOA"])== "N"))
                                                        || ((lnUpdateqty > tnIgnoreamount) && (tnIgnoreamount != 0) && (!(loRow is null)) && (Convert.ToString(loRow["BALFROMPOA"]) == "Y"))))
                                                    {
                                                        // This is the value of the whole row at its rate.
                                                        double lnNetqty = Convert.ToDouble(ldtLoadexcel.Rows[lnI][MgrnUtil.Availableqty]) * lnRate;
                                                        // The whole row is taken if it still fits, compared
                                                        // at 2 decimals. For example, with a requirement of
                                                        // 10000, 4000 already assigned and 10 units at rate
                                                        // 500, the total is 9000, which is at most 10000, so
                                                        // all 10 units are assigned.
                                                        if (Math.Round(lnAddedasset + lnNetqty, 2) <= Math.Round(lnUpdateqty, 2))
                                                        {
                                                            lnAddedasset = lnAddedasset + (Convert.ToDouble(ldtLoadexcel.Rows[lnI][MgrnUtil.Availableqty]) * lnRate);
                                                            ldtLoadexcel.Rows[lnI][MgrnUtil.Assignedqty] = Convert.ToDouble(ldtLoadexcel.Rows[lnI][MgrnUtil.Availableqty]);
                                                            continue;
                                                        }
                                                        // Otherwise only the units needed to close the gap
                                                        // are taken, rounded up. With a requirement of
                                                        // 10000, 7000 assigned and rate 450, the gap is
                                                        // 3000/450 = 6.67, so 7 units.
                                                        double lnRemainingasset = Math.Ceiling((lnUpdateqty - lnAddedasset) / lnRate);
                                                        // Units are rounded up to a whole margin lot. With
                                                        // lot size 5, 7 % 5 = 2, so 7 + 5 - 2 = 10 units.
                                                        if (Convert.ToInt32(ldtLoadexcel.Rows[lnI][MgrnUtil.Marginlotsize]) > 1)
                                                        {
                                                            double lnDiremainder = lnRemainingasset % Convert.ToInt32(ldtLoadexcel.Rows[lnI][MgrnUtil.Marginlotsize]);
                                                            if (lnDiremainder != 0)
                                                            lnRemainingasset = lnRemainingasset +
                                                                (Convert.ToInt32(ldtLoadexcel.Rows[lnI][MgrnUtil.Marginlotsize])) - lnDiremainder;
                                                        }
                                                        // Setting lnAddedasset to the requirement marks the
                                                        // client as covered. Later rows for the same client
                                                        // then fail the lnAddedasset < lnUpdateqty test and
                                                        // stay at 0.
                                                        if (lnRemainingasset > 0)
                                                            lnAddedasset = lnUpdateqty;
                                                        // When tnIgnorePartialdelivery is non-zero, the
                                                        // whole available quantity is assigned instead of
                                                        // the rounded partial amount.
                                                        if (tnIgnorePartialdelivery == 0)
                                                        {
                                                            ldtLoadexcel.Rows[lnI][MgrnUtil.Assignedqty] = Math.Abs(lnRemainingasset);
                                                        }
                                                        else
                                                        {
                                                            ldtLoadexcel.Rows[lnI][MgrnUtil.Assignedqty] = Convert.ToDouble(ldtLoadexcel.Rows[lnI][MgrnUtil.Availableqty]);
                                                        }
                                                        // Assignedqty minus Availableqty differs from
                                                        // Assignedqty exactly when Availableqty is non-zero,
                                                        // and in that case Assignedqty is made non-negative.
                                                        if (Convert.ToDouble(ldtLoadexcel.Rows[lnI][MgrnUtil.Assignedqty]) - Convert.ToDouble(ldtLoadexcel.Rows[lnI][MgrnUtil.Availableqty]) != Convert.ToDouble(ldtLoadexcel.Rows[lnI][MgrnUtil.Assignedqty]))
                                                        {
                                                            ldtLoadexcel.Rows[lnI][MgrnUtil.Assignedqty] = Math.Abs(Convert.ToDouble(ldtLoadexcel.Rows[lnI][MgrnUtil.Assignedqty]));
                                                        }
                                                        continue;
                                                    }
                                                }
                                            }
                                            // Approved Rom and Rfc rows get their full available
                                            // quantity. Other rows that failed the allocation test
                                            // reach this line too, fail this check and keep 0.
                                            if ((Convert.ToString(ldtLoadexcel.Rows[lnI][MgrnUtil.Sourcevb]) == ComUtil.Rom) ||
                                                (Convert.ToString(ldtLoadexcel.Rows[lnI][MgrnUtil.Sourcevb]) == ComUtil.Rfc))
                                            {
                                                ldtLoadexcel.Rows[lnI][MgrnUtil.Assignedqty] = Convert.ToDouble(ldtLoadexcel.Rows[lnI][MgrnUtil.Availableqty]);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        ldtLoadexcel.Rows[lnI][MgrnUtil.Assignedqty] = Convert.ToDouble(ldtLoadexcel.Rows[lnI][MgrnUtil.Availableqty]);
                                    }
                                }
                            }
                        }
                    }
                }
                // Row states are committed so the re-sorted copy below starts without pending
                // changes.
                ldtLoadexcel.AcceptChanges();
                // The output order is client, pool account and balfromPOA, which differs from the
                // client and date order used for allocation.
                ldtLoadexcel.DefaultView.Sort = "client_code,pool_account,balfromPOA";
                ldtLoadexcel = ldtLoadexcel.DefaultView.ToTable();
                // Table 0 holds the allocated rows and table 1 holds the risk rows.
                DataSet loBenDataset = new DataSet();
                loBenDataset.Tables.Add(ldtLoadexcel);
                loBenDataset.Tables.Add(loBenout);
                // On success gcErrormessage carries the risk table's row count instead of a status
                // prefix.
                loLdcommon.gcErrormessage = "Count: " + loBenout.Rows.Count.ToString();
                lcInsertQuery = null;
                loclientdt?.Dispose();
                loclientdt = null;
                loSetupparadt?.Dispose();
                loSetupparadt = null;
                loCmd?.Parameters.Clear();
                loCmd?.Dispose();
                loCmd = null;
                loBenClient?.Clear();
                loBenClient = null;
                return loBenDataset;

            }
            catch (Exception ex)
            {
                string lcerrorLn = string.Empty;
                // The regex checks that the stack trace has a ":line N" entry. If it does, the
                // text after the first ComUtil.Line occurrence, through the end of the trace,
                // becomes the line part of the message.
                if (Regex.IsMatch(ex.StackTrace, @":line\s(\d+?)(?=\r)"))
                {
                    if (Regex.Match(ex.StackTrace, @":line\s(\d+?)(?=\r)").Index > 0)
                    { lcerrorLn = ex.StackTrace.Substring(ex.StackTrace.IndexOf(ComUtil.Line, 0) + ComUtil.Line.Length); }
                }
                loLdcommon.gcErrormessage = Messages.ExceptionErrorMsg + ex.Message + Environment.NewLine + "Method: " + MethodBase.GetCurrentMethod().Name + " Line No: " + lcerrorLn;
                // lcInsertQuery is logged with the error. It holds the insert SQL if the failure
                // came after that statement was set, and is empty if it came before.
                loLdcommon.WriteToErrorLog("Process", ex.StackTrace, loLdcommon.gcErrormessage, tcFirmnumber, "", lcInsertQuery);
                loLdcommon.gcConn?.Close();
                return null;
            }
            finally
            {
                // This runs on every exit, including the early null returns. The shared data
                // adapter and connection on loLdcommon are disposed and set to null, so a caller
                // must supply a new connection before making further calls.
                loCmd?.Dispose();
                loLdcommon.moDataadapter.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
        #endregion
    }
}
