/*
 * Builds payout alert texts for SMS or email from Oracle payout data and returns them in a
 * DataTable. CuspaSmsemail checks the open connection, the process bitness and the caller's
 * filter, and collects optional branch restrictions as bound parameters. It then reads the firm's
 * settlement code and runs one large query over direct and LR payout transactions joined to
 * member, group and bank data. Next it loads the firm's message template for the financial year
 * and walks the result rows from last to first, grouping them by beneficiary, DP id and delivery
 * reason. Each finished message goes into the TransactionSMSText column of one row of its group.
 * The connection, adapter and error message on the ldclasslibrary argument are read and replaced,
 * and the finally block disposes the connection and sets it to null, so every call needs a freshly
 * opened connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using BLL;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;

namespace directpayout
{
    public partial class directpayout : BllDisposable
    {
        /// <summary>
        /// Returns null on any failure, with the reason left in loLdcommon.gcErrormessage. On
        /// success it returns the query rows with the composed messages filled in, and
        /// gcErrormessage holds the row count as text. tdTransactiondate is stamped on every row as
        /// the Transdate column.
        /// </summary>
        public DataTable CuspaSmsemail(int tnAngleselection, string tcCashsettlementfilter, ldclasslibrary loLdcommon, DateTime tdTransactiondate)
        {
            // Declared outside the try so that the catch block can write the last SQL text it was
            // building or running to the error log.
            string lcSqlStatement = string.Empty;
            try
            {
                // The caller must hand over an already open connection. This path still reaches
                // the finally block, which disposes the connection and sets it to null.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Unable to establish connectivity";
                    return null;
                }

                // A 32-bit process on a 64-bit OS is rejected before any query runs.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "Please Change Compiler configuration to Any CPU.";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }

                // The filter is pasted as raw SQL after "Where 1 = 1" at the end of the main
                // query, so it has to begin with a connector such as "and".
                if (string.IsNullOrEmpty(tcCashsettlementfilter))
                {
                    loLdcommon.gcErrormessage = "Please Select a Filter..";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                DataTable loDt = new DataTable();
                string lcBranchmultifilter = "";
                string lcSubbranchmultifilter = "";
                // Holds the bind values for the branch and sub-branch subqueries. They are added
                // to the main command after pFirmnumber, and because BindByName is set, their
                // names (pSubho<n>, pSubcode<n>, pUserid, pBranchcode) have to match the
                // placeholders.
                List<OracleParameter> loBranchparameters = new List<OracleParameter>();

                // A branch restriction is only built when gcBranchid starts with "1" and is not
                // exactly "1,21". In every other case lcBranchmultifilter stays empty and no
                // Giving_branch condition is added.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "1")
                {
                    if (loLdcommon.gcBranchid != "1,21")
                    {
                        if (loLdcommon.gnSubho == 1)
                        {
                            int lnLoop = 0;
                            // Up to 75 sub-branch entries, or any count for an individual login,
                            // become an inline list of bound values. Larger lists use the
                            // Members/User_area subquery in the else branch instead.
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                            {
                                lcBranchmultifilter = "Select * from ( ";
                                // Each entry becomes one "Select :pSubho<n> Giving_branch FROM
                                // Dual" row. For example, ["B1","B2","","B4"] yields rows for B1
                                // and B2 only: at index 1 the next entry is blank, so the loop
                                // stops without adding UNION ALL.
                                for (; lnLoop <= loLdcommon.gaSubbranchho.Length - 1; lnLoop++)
                                {
                                    lcBranchmultifilter = lcBranchmultifilter + " Select :pSubho" + lnLoop + " Giving_branch FROM Dual";
                                    loBranchparameters.Add(new OracleParameter("pSubho" + lnLoop, loLdcommon.gaSubbranchho[lnLoop]));
                                    // The parameter for the current index has already been added,
                                    // so the break at the first blank successor ends the list
                                    // cleanly without a dangling UNION ALL.
                                    if (lnLoop + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[lnLoop + 1].Trim() != string.Empty)
                                        {
                                            lcBranchmultifilter = lcBranchmultifilter + " UNION ALL ";

                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                }
                                lcBranchmultifilter = lcBranchmultifilter + ")";
                                // A sub-branch list is built only when one of the family, dealer,
                                // team leader, introducer, relationship or cross-dealer flags is
                                // set. It walks gaSubbranchcode with the same stop-at-first-blank
                                // rule.
                                if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1 || loLdcommon.gnCrossdealerfilter == 1)
                                {
                                    lnLoop = 0;
                                    lcSubbranchmultifilter += "Select * from ( ";
                                    for (; lnLoop <= loLdcommon.gaSubbranchcode.Length - 1; lnLoop++)
                                    {
                                        // The first set flag in this order picks the column name:
                                        // family, sub-family, dealer, current dealer, cross
                                        // dealer, team leader, introducer. Any other case,
                                        // including the relationship flag alone, falls through to
                                        // Clrmemcode.
                                        if (loLdcommon.gnFamilyfilter == 1)
                                        {
                                            lcSubbranchmultifilter = lcSubbranchmultifilter + " Select :pSubcode" + lnLoop + " Trading_branch FROM Dual";
                                        }
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                        {
                                            lcSubbranchmultifilter = lcSubbranchmultifilter + " Select :pSubcode" + lnLoop + " Sub_Broker FROM Dual";
                                        }
                                        else if (loLdcommon.gnDealerfilter == 1)
                                        {
                                            lcSubbranchmultifilter = lcSubbranchmultifilter + " Select :pSubcode" + lnLoop + " Dealer_code FROM Dual";
                                        }
                                        else if (loLdcommon.gnCurDealerfilter == 1)
                                        {
                                            lcSubbranchmultifilter = lcSubbranchmultifilter + " Select :pSubcode" + lnLoop + " Current_dealer_code FROM Dual";
                                        }
                                        else if (loLdcommon.gnCrossdealerfilter == 1)
                                        {
                                            // The cross-dealer form uses the same bound value for
                                            // both Dealer_code and Current_dealer_code, so one
                                            // parameter per index is still enough.
                                            lcSubbranchmultifilter = lcSubbranchmultifilter + " Select :pSubcode" + lnLoop + " Dealer_code, :pSubcode" + lnLoop + " Current_dealer_code FROM Dual";
                                        }
                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                        {
                                            lcSubbranchmultifilter = lcSubbranchmultifilter + " Select :pSubcode" + lnLoop + " Teamleader_code FROM Dual";
                                        }
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                        {
                                            lcSubbranchmultifilter = lcSubbranchmultifilter + " Select :pSubcode" + lnLoop + " Introducer_code FROM Dual";
                                        }
                                        else
                                        {
                                            lcSubbranchmultifilter = lcSubbranchmultifilter + " Select :pSubcode" + lnLoop + " Clrmemcode FROM Dual";
                                        }
                                        // The parameter is added before the blank-successor check,
                                        // so every emitted placeholder has a matching value.
                                        loBranchparameters.Add(new OracleParameter("pSubcode" + lnLoop, loLdcommon.gaSubbranchcode[lnLoop]));
                                        if (lnLoop + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                        {
                                            if (loLdcommon.gaSubbranchcode[lnLoop + 1].Trim() != string.Empty)
                                            {
                                                lcSubbranchmultifilter = lcSubbranchmultifilter + " UNION ALL ";

                                            }
                                            else
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    lcSubbranchmultifilter = lcSubbranchmultifilter + ")";
                                }

                            }
                            else
                            {
                                // :pFirmnumber in this subquery has no parameter added here. It is
                                // bound by name when pFirmnumber is added to the main command.
                                lcBranchmultifilter = " Select * from(Select Members.Branch_code as Giving_branch from Msajag.Members where ";
                                lcBranchmultifilter = lcBranchmultifilter + "Members.Sub_broker = :pFirmnumber and Members.Clrmemcode = Members.Branch_code and exists (select * from Msajag.User_area where User_area.Clrmemcode = Members.Clrmemcode and User_area.Userid = :pUserid";
                                loBranchparameters.Add(new OracleParameter("pUserid", loLdcommon.gcUserid));
                                lcBranchmultifilter += "))";
                            }
                        }
                        else
                        {
                            // Without sub-HO mode the restriction is the single branch in
                            // gcBranchcode.
                            lcBranchmultifilter = " Select Members.Branch_code giving_branch From Msajag.Members Where Members.Branch_code = :pBranchcode ";
                            loBranchparameters.Add(new OracleParameter("pBranchcode", loLdcommon.gcBranchcode));
                        }
                    }
                }

                DataTable loBoidtable = new DataTable();

                // Only column "a" (the NSE settlement code) is read later. It replaces #SETTCODE#
                // in the footer.
                lcSqlStatement = "Select Firms.nse_cmbsettcode a , Firms.Bse_cmbsettcode b ";
                lcSqlStatement += " from mfaapp.Firms ";
                lcSqlStatement = lcSqlStatement + " Where Firm_number = :pFirmnumber";
                OracleCommand loCommand = new OracleCommand(lcSqlStatement, loLdcommon.gcConn);
                // BindByName makes Oracle match parameters by name rather than position, which
                // lets one value serve repeated placeholders.
                loCommand.BindByName = true;
                loCommand.Parameters.Add("pFirmnumber", loLdcommon.gcFirmnumber);
                loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
                loLdcommon.moDataadapter.Fill(loBoidtable);

                // A missing firm row, or an empty NSE settlement code, stops processing before the
                // main query runs.
                if (loBoidtable.Rows.Count == 0 || string.IsNullOrEmpty(Convert.ToString(loBoidtable.Rows[0]["a"])))
                {
                    loLdcommon.gcErrormessage = "Please define the setup first";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                lcSqlStatement = string.Empty;
                // The transaction date is embedded as a dd-MMM-yyyy literal formatted with the
                // invariant culture. Every row therefore carries the same Transdate, which the
                // header step reads back.
                lcSqlStatement = lcSqlStatement + " Select X.*, To_date('" + tdTransactiondate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "') Transdate From ( ";
                // The sms CTE stacks direct (Dptransactions) and LR (Lrtransactions) payout rows
                // that have ALERTS_FLAG = 1. The LR columns are listed in the same positions so
                // the UNION ALL lines up, with Cusacode aliased to Cusa.
                lcSqlStatement += " with sms as ( SELECT Dptransactions.Firm_number, Dptransactions.Trading_branch, Dptransactions.Dpid, Dptransactions.Beneficiary, Dptransactions.Netpayout, Dptransactions.Slnof_cusa, ";
                lcSqlStatement += " Dptransactions.Cusa, Dptransactions.Netamount, Dptransactions.Txncode, Dptransactions.Dptransdate, Dptransactions.Dptransno, Dptransactions.Dptransline, ";
                // Rows whose group_code is one of the two listed codes get Giving_branch 'RMS'.
                // All others keep the transaction's own giving branch, which is what the branch
                // filter later compares against.
                lcSqlStatement += " Dptransactions.Scripcode, Dptransactions.Referencenumber, Dptransactions.Pinverified,Dptransactions.Verificationstatus,Members.Clrmemcode,Members.Dealer_code ,case when group_code in ('D0000000819','D0000000820')  then 'RMS' else Dptransactions.Giving_branch end Giving_branch,Dptransactions.bankaccountno,Dptransactions.ifsc,";
                lcSqlStatement += " Dptransactions.payout_mode,Dptransactions.region_code,Dptransactions.banknameto,Dptransactions.bankbranchto,Dptransactions.alerts_flag";
                // A reason starting with '#' maps to 0; otherwise the reason is converted to a
                // number, and null maps to 0. For example, '12' gives 12, '#A' gives 0, and null
                // gives 0.
                lcSqlStatement += " , case when substr(deliveryreason,1,1) = '#' then 0 else  nvl(To_number(deliveryreason),0)  end as  deliveryreasonNo, Dptransactions.deliveryreason";
                lcSqlStatement += " FROM mfaapp.Dptransactions, Msajag.Members  ,Msajag.DEPBANK,mfaapp.regionbank ";
                lcSqlStatement += " Where DPTRANSACTIONS.ALERTS_FLAG = 1 ";
                // The (+) outer joins keep transactions that have no matching member, region bank
                // or bank record.
                lcSqlStatement += " and DPTRANSACTIONS.Clrmemcode = Members.Clrmemcode(+) and DPTRANSACTIONS.REGION_CODE=REGIONBANK.REGION_CODE(+) and DPTRANSACTIONS.BANK_CODE=DEPBANK.BANK_CODE(+) ";

                lcSqlStatement += " UNION ALL ";
                lcSqlStatement += " SELECT Lrtransactions.Firm_number, Lrtransactions.Trading_branch, Lrtransactions.Dpid, Lrtransactions.Beneficiary, Lrtransactions.Netpayout, Lrtransactions.Slnofcusa,";
                lcSqlStatement += " Lrtransactions.Cusacode Cusa, Lrtransactions.Netamount, Lrtransactions.Txncode, Lrtransactions.Lrtransdate, Lrtransactions.Lrtransno, ";
                lcSqlStatement += " Lrtransactions.Lrtransline, Lrtransactions.Scripcode, Lrtransactions.Referencenumber, Lrtransactions.Pinverified,Lrtransactions.Verificationstatus,";
                lcSqlStatement += " Members.Clrmemcode, Members.Dealer_code,case when group_code in ('D0000000819','D0000000820')  then 'RMS' else Lrtransactions.Giving_branch end Giving_branch ,Lrtransactions.bankaccountno,Lrtransactions.ifsc,";
                lcSqlStatement += " Lrtransactions.payout_mode,Lrtransactions.region_code,Lrtransactions.banknameto,Lrtransactions.bankbranchto,Lrtransactions.alerts_flag";
                lcSqlStatement += " , case when substr(deliveryreason,1,1) = '#' then 0 else  nvl(To_number(deliveryreason),0)  end as  deliveryreasonNo, Lrtransactions.deliveryreason";
                lcSqlStatement += " FROM Lrtransactions, Msajag.Members , Msajag.depbank,mfaapp.regionbank";
                lcSqlStatement += " Where LRTRANSACTIONS.ALERTS_FLAG = 1 ";
                lcSqlStatement += " and LRTRANSACTIONS.Clrmemcode = Members.Clrmemcode(+) and LRTRANSACTIONS.REGION_CODE=REGIONBANK.REGION_CODE(+)and LRTRANSACTIONS.BANK_CODE=DEPBANK.BANK_CODE(+) ";

                lcSqlStatement += ")";
                // The first half of X covers every payout mode except 'O' and carries full
                // beneficiary details. TransactionSMSText here is only a starting value that the
                // loop overwrites on the rows where a group's message is stored.
                lcSqlStatement += "select  ";
                lcSqlStatement += "case when TRANSACTIONTEXT1 IS NULL ";
                lcSqlStatement += "THEN ";
                lcSqlStatement += "   ACCOUNTOPENNINGTEXT ";
                lcSqlStatement += "   END  ";
                lcSqlStatement += " TransactionSMSText,";
                // Beneficiary is left-padded with zeros to 8 characters, so '1234' becomes
                // '00001234'. The loop compares this padded value when detecting a change of
                // beneficiary.
                lcSqlStatement += "a.Dpid Dpid, Lpad(Nvl(a.Beneficiary,''),8,'0') Beneficiary, ";
                lcSqlStatement += "Nvl(Supp_allowdate, '') Supp_allowdate , Nvl(Pinverified, '')  Pinverified,Nvl(Verificationstatus, '')  Verificationstatus ,Giving_branch,Nvl(Depository, 'NSDL') as Depository,";
                lcSqlStatement += "Nvl(RTRIM(C.GROUP_MOBILE),'')Group_Mobile_No,Nvl(rtrim(C.GROUP_COMPANYNAME),'') Group_Company_Name,";
                // Dashes are stripped from the admin number, so "080-12345678" becomes
                // "08012345678". That value replaces #ADMINMOBILE# in the header.
                lcSqlStatement += "case when c.group_code='UCM1069' THEN '80000000000'  ELSE REPLACE(Nvl(Contactintimation1complaintcell,'080-00000000'),'-','') END AS Group_Admin_Mobile_No, case when c.group_code='UCM1069' THEN 'wealth@broker.example'  ELSE Nvl(Contactintimation1complaintcellemail,'helpdesk@broker.example') END As Group_Admin_Email_Id_1,";
                lcSqlStatement += "Nvl(DECODE(I.inwardingtype,'P','STATIONERY@BROKER.EXAMPLE','STEWARDSHIP@BROKER.EXAMPLE'),'stewardship@broker.example') As Group_Admin_Email_Id_2,";
                lcSqlStatement += "Nvl(C.group_website,'') Group_website , Nvl(C.ADDRESS1,'') || '' || Nvl(C.ADDRESS2,'')||' ' || Nvl(C.ADDRESS3,'')||' ' || Nvl(C.CITY,'')||' ' || Nvl(C.PINCODE,'') as Group_address, Nvl(C.group_tel,'')Group_Tel ,Nvl(C.group_tollfree,'') Group_Tollfree ,Decode(RESIDENTSTATUS,'R','RI','NI') As RI, A.cusa||','||A.scripcode as Notes_nos, payout_mode, region_code, banknameto,";
                lcSqlStatement += "nvl(deliveryreason,'') deliveryreason, deliveryreasonNo  ";

                // The date range, entry date, initiator and claim type are only filled when
                // payout_mode is 'M'. Other modes get empty values.
                lcSqlStatement += ",case when a.payout_mode = 'M' then ";
                lcSqlStatement += "Nvl(daterange,'') ";
                lcSqlStatement += "else '' end as daterange,case when a.payout_mode = 'M' then";
                lcSqlStatement += " Nvl(EntDate,'') ";
                lcSqlStatement += "else '' end as  EntDate,";
                lcSqlStatement += "case when a.payout_mode = 'M' then ";
                lcSqlStatement += "     Nvl(InitiatedBy,'') ";
                lcSqlStatement += "     else '' end as InitiatedBy,case when a.payout_mode = 'M' then";
                lcSqlStatement += " Nvl(ClaimType,'') ";
                lcSqlStatement += "else '' end as  ClaimType ";

                // family_map supplies the depository for the NSE CM segment, matched on the dealer
                // code or, if that is null, the clearing member code. Rows without a match are
                // kept, and Depository is null in that case.
                lcSqlStatement += " From sms a left outer join (select distinct clrmemcode,depository from family_map where exchangecode = 'NSE' and family_segment = 'CM') b on nvl(a.dealer_code,a.clrmemcode) = b.clrmemcode";
                lcSqlStatement += ",";
                lcSqlStatement += " (Select distinct Group_code, Group_companyname,decode(ROLE_CODE,'R','Relation head','B','Branch head','D','Dealer')ROLE_CODE, Name1, Role_code, Group_tel, Group_mobile,Group_fax,Group_web website,Country_code,Address1 ,Address2 , Address3,pincode,";
                lcSqlStatement += "CITY,PRINCIPLE_APPCODE,contactintimation1complaintcell,contactintimation1complaintcellemail,group_website,wave,group_tollfree,PRINCIPLE_APPCODE";
                lcSqlStatement += "  From Groupmembers) C , mfaapp.inwardtype I ";
                // Group details are matched on the giving branch, falling back to the trading
                // branch. The plain join to inwardtype drops any row whose txncode has no inward
                // type.
                lcSqlStatement += "  Where A.Firm_number = :pFirmnumber and Nvl(A.Giving_branch, A.Trading_branch) = C.Group_code(+) and A.txncode = I.txncode ";
                lcSqlStatement += "               and a.payout_mode not in ('O') ";
                lcSqlStatement += "           union all ";
                // The second half covers payout_mode 'O'. Its Dpid, Beneficiary and Pinverified
                // values are empty, so these rows never pass the loop's mobile-and-PIN test and go
                // through the flush path instead.
                lcSqlStatement += "            select '' AS TransactionSMSText,";
                lcSqlStatement += "               '' Dpid, '' Beneficiary,";
                lcSqlStatement += "               '' Supp_allowdate , '' Pinverified,''  Verificationstatus , Giving_branch,'' as Depository,";
                lcSqlStatement += "               Nvl(RTRIM(C.GROUP_MOBILE),'')Group_Mobile_No,Nvl(rtrim(C.GROUP_COMPANYNAME),'') Group_Company_Name,";
                lcSqlStatement += "               REPLACE('080-00000000','-','') Group_Admin_Mobile_No, Nvl('helpdesk@broker.example' ,'') As Group_Admin_Email_Id_1,";
                lcSqlStatement += " Nvl('stewardship@broker.example','') As Group_Admin_Email_Id_2,";
                lcSqlStatement += "               Nvl(C.group_website,'') Group_website , Nvl(C.ADDRESS1,'') || '' || Nvl(C.ADDRESS2,'')||' ' || Nvl(C.ADDRESS3,'')||' ' || Nvl(C.CITY,'')||' ' || Nvl(C.PINCODE,'') as Group_address, Nvl(C.group_tel,'')Group_Tel ,Nvl(C.group_tollfree,'') Group_Tollfree ,Decode(RESIDENTSTATUS,'R','RI','NI') As RI, A.cusa||','||A.scripcode as Notes_nos, payout_mode, region_code, banknameto,";
                lcSqlStatement += "               nvl(deliveryreason,'') deliveryreason, deliveryreasonNo  ";
                lcSqlStatement += "               ,Nvl(daterange,'') as daterange , Nvl(EntDate,'') as  EntDate,Nvl(InitiatedBy,'') as InitiatedBy,Nvl(ClaimType,'') as ClaimType ";
                lcSqlStatement += "            From sms A left outer join (select distinct clrmemcode,depository from family_map where exchangecode = 'NSE' and family_segment = 'CM') b on nvl(a.dealer_code,a.clrmemcode) = b.clrmemcode";
                lcSqlStatement += "            , (Select distinct Group_code, Group_companyname,decode(ROLE_CODE,'R','Relation head','B','Branch head','D','Dealer')ROLE_CODE, Name1, Role_code, Group_tel, Group_mobile,Group_fax,Group_web website,Country_code,Address1,Address2 , Address3,pincode,city,PRINCIPLE_APPCODE,";
                lcSqlStatement += "                 contactintimation1complaintcell,contactintimation1complaintcellemail,group_website,wave,group_tollfree,PRINCIPLE_APPCODE";
                lcSqlStatement += "                From Groupmembers) C , mfaapp.inwardtype I";
                lcSqlStatement += "            Where A.Firm_number = :pFirmnumber and Nvl(A.Giving_branch, A.Trading_branch) = C.Group_code(+) and A.txncode = I.txncode";
                lcSqlStatement += "               and a.payout_mode in ('O') ";
                lcSqlStatement += "             ) X Where 1 = 1 ";
                // The caller's filter, the optional Giving_branch IN subquery and the sub-branch
                // text are appended in that order after "Where 1 = 1".
                lcSqlStatement = lcSqlStatement + " " + tcCashsettlementfilter + " " + (string.IsNullOrEmpty(lcBranchmultifilter) ? "" : "and Giving_branch in (" + lcBranchmultifilter + ")") + " " + lcSubbranchmultifilter;
                // The grouping loop depends on this order: rows of one beneficiary sit together,
                // and within them rows of one DP id and reason sit together.
                lcSqlStatement += " Order by Beneficiary, Dpid, deliveryreason, deliveryreasonNo ";

                loCommand = new OracleCommand(lcSqlStatement, loLdcommon.gcConn);
                loCommand.BindByName = true;
                loCommand.Parameters.Add("pFirmnumber", loLdcommon.gcFirmnumber);
                loCommand.Parameters.AddRange(loBranchparameters.ToArray());
                loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
                loLdcommon.moDataadapter.Fill(loDt);

                // On success the error-message field is reused to pass the fetched row count back
                // to the caller.
                loLdcommon.gcErrormessage = "" + loDt.Rows.Count;

                DataTable loDteditedmsg = new DataTable();
                // Only the first template row is used, and its Messagetype also decides the
                // line-break form.
                lcSqlStatement = "Select Messagetype, Headertext, TransactionSMSText, Footertext ";
                lcSqlStatement += " From mfaapp.Smstemplates ";
                lcSqlStatement += " Where Firm_number = :pFirmnumber ";
                lcSqlStatement += " and Financial_year = :pFinancialyear ";
                loCommand = new OracleCommand(lcSqlStatement, loLdcommon.gcConn);
                loCommand.BindByName = true;
                loCommand.Parameters.Add("pFirmnumber", loLdcommon.gcFirmnumber);
                loCommand.Parameters.Add("pFinancialyear", loLdcommon.gcFinancialyear);
                loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
                loLdcommon.moDataadapter.Fill(loDteditedmsg);

                if (loDteditedmsg.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "SMS template not defined";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    loBoidtable.Dispose();
                    loBoidtable = null;
                    loDt.Dispose();
                    loDt = null;
                    loDteditedmsg.Dispose();
                    loDteditedmsg = null;
                    return null;
                }

                string lcLinebreak = string.Empty;
                // Type 5 uses an HTML break and types 2, 6, 7, 10 and 11 use a newline. Every
                // other type uses "%0a", a percent-encoded line feed.
                switch (Convert.ToUInt32(loDteditedmsg.Rows[0]["Messagetype"]))
                {
                    case 5:
                        lcLinebreak = "<br/>";
                        break;
                    case 2:
                    case 6:
                    case 7:
                    case 10:
                    case 11:
                        lcLinebreak = "\n";
                        break;
                    default:
                        lcLinebreak = "%0a";
                        break;
                }

                // Loop state: the key of the group being written, the message accumulated so far,
                // and two flags that control whether reasons appear on extra DP lines.
                string lcLastbeneficiary = string.Empty;
                string lcLastdpid = string.Empty;
                string lcLastreason = string.Empty;
                int lnLastreasonno = 0;
                string lcMessage = string.Empty;
                bool llShowreason = false;
                bool llShowreasonno = false;
                string lcSettcode = Convert.ToString(loBoidtable.Rows[0]["a"]).Trim();

                // Rows are walked from the end backwards. When a group ends, its message is
                // written into row lnRow + 1, which is the last row visited for that group and
                // therefore its first row in table order. For example, with rows 0–2 for
                // beneficiary A and 3–4 for B, B's text lands on row 3 and A's text on row 0.
                for (int lnRow = loDt.Rows.Count - 1; lnRow >= 0; lnRow--)
                {
                    DataRow loRow = loDt.Rows[lnRow];
                    if (!string.IsNullOrEmpty(Convert.ToString(loRow["Group_Mobile_No"])) && Convert.ToString(loRow["Pinverified"]) == "Y")
                    {
                        // When the text reaches 1600 characters, setting sentinel key values
                        // forces the beneficiary-change path. The current text is then stored on
                        // row lnRow + 1, and a fresh header starts for the same beneficiary.
                        if (lcMessage.Trim().Length >= 1600)
                        {
                            lcLastbeneficiary = "#";
                            lcLastdpid = "##";
                        }

                        // A blank TransactionSMSText in the template selects the built-in wording.
                        // Otherwise the template's header, detail and footer texts are filled in.
                        bool llNotemplate = loDteditedmsg.Rows.Count == 0 || string.IsNullOrWhiteSpace(Convert.ToString(loDteditedmsg.Rows[0]["TransactionSMSText"]));

                        // The header and DP handling only run when the beneficiary, DP id, reason
                        // or reason number differs from the previous qualifying row. Otherwise
                        // only the detail line is added.
                        if (lcLastbeneficiary != Convert.ToString(loRow["Beneficiary"]) || lcLastdpid != Convert.ToString(loRow["Dpid"]) || lcLastreason != Convert.ToString(loRow["deliveryreason"]) || lnLastreasonno != Convert.ToInt32(loRow["deliveryreasonNo"]))
                        {
                            if (llNotemplate)
                            {
                                if (lcLastbeneficiary != Convert.ToString(loRow["Beneficiary"]))
                                {
                                    if (!string.IsNullOrEmpty(lcLastbeneficiary))
                                    {
                                        if (!string.IsNullOrEmpty(lcMessage))
                                        {
                                            lcMessage += Convert.ToString(loDteditedmsg.Rows[0]["Footertext"]);
                                            if (lcMessage.IndexOf("#SETTCODE#") != -1)
                                            {
                                                lcMessage = mpReplacechars(lcMessage.Replace("#SETTCODE#", lcSettcode));
                                            }
                                        }
                                        // Footer placeholders are replaced before storing.
                                        // Converting '~' back to '&' undoes the escaping that
                                        // mpReplacechars applied.
                                        loDt.Rows[lnRow + 1]["TransactionSMSText"] = lcMessage.Replace('~', '&');
                                    }
                                    // Built-in header: a greeting with the padded beneficiary
                                    // followed by a fixed title line. Clearing lcLastdpid forces a
                                    // DP line for the first row.
                                    lcMessage = "Dear " + Convert.ToString(loRow["Beneficiary"]) + lcLinebreak;
                                    lcMessage = lcMessage + "Your payout details" + lcLinebreak;
                                    lcLastbeneficiary = Convert.ToString(loRow["Beneficiary"]);
                                    lcLastdpid = string.Empty;
                                }
                                if (lcLastdpid != Convert.ToString(loRow["Dpid"]) || lcLastreason != Convert.ToString(loRow["deliveryreason"]) || lnLastreasonno != Convert.ToInt32(loRow["deliveryreasonNo"]))
                                {
                                    // The built-in DP line shows the DP id, the reason text and
                                    // the reason number, for example "DP ID : 1201 ABC 12".
                                    lcMessage = lcMessage + "DP ID : " + Convert.ToString(loRow["Dpid"]).Trim() + " " + Convert.ToString(loRow["deliveryreason"]).Trim() + " " + Convert.ToString(Convert.ToInt32(loRow["deliveryreasonNo"])) + lcLinebreak;
                                    lcLastdpid = Convert.ToString(loRow["Dpid"]);
                                    lcLastreason = Convert.ToString(loRow["deliveryreason"]);
                                    lnLastreasonno = Convert.ToInt32(loRow["deliveryreasonNo"]);
                                }
                            }
                            else
                            {
                                if (lcLastbeneficiary != Convert.ToString(loRow["Beneficiary"]))
                                {
                                    if (!string.IsNullOrEmpty(lcLastbeneficiary))
                                    {
                                        if (!string.IsNullOrEmpty(lcMessage))
                                        {
                                            lcMessage += Convert.ToString(loDteditedmsg.Rows[0]["Footertext"]);
                                            if (lcMessage.IndexOf("#SETTCODE#") != -1)
                                            {
                                                lcMessage = mpReplacechars(lcMessage.Replace("#SETTCODE#", lcSettcode));
                                            }
                                        }
                                        loDt.Rows[lnRow + 1]["TransactionSMSText"] = lcMessage.Replace('~', '&');
                                    }
                                    DateTime ldTransdate = Convert.ToDateTime(loRow["Transdate"]);
                                    DateTime ldMessagedate = DateTime.ParseExact(ldTransdate.ToString("dd-MMM-yyyy", new CultureInfo("en-GB")), "dd-MMM-yyyy", new CultureInfo("en-GB"));
                                    // If the header contains #COMPANY#, the group company name is
                                    // filled in and #CLIENT# is left as is. Otherwise #CLIENT#
                                    // gets the beneficiary.
                                    if (loDteditedmsg.Rows[0]["Headertext"].ToString().IndexOf("#COMPANY#") >= 0)
                                    {
                                        lcMessage = Convert.ToString(loDteditedmsg.Rows[0]["Headertext"]).Replace("#COMPANY#", Convert.ToString(loRow["Group_Company_Name"]).Trim());
                                    }
                                    else
                                    {
                                        lcMessage = Convert.ToString(loDteditedmsg.Rows[0]["Headertext"]).Replace("#CLIENT#", Convert.ToString(loRow["Beneficiary"]).Trim());
                                    }
                                    // mpReplacechars escapes '&' as '~' and turns double quotes
                                    // and tabs into single quotes and spaces. The real '&' only
                                    // comes back when the message is stored.
                                    lcMessage = mpReplacechars(lcMessage.Replace("#ADMINMOBILE#", Convert.ToString(loRow["Group_Admin_Mobile_No"]).Trim()) + lcLinebreak);
                                    if (lcMessage.IndexOf("#BANK#") != -1)
                                    {
                                        lcMessage = mpReplacechars(lcMessage.Replace("#BANK#", Convert.ToString(loRow["banknameto"]).Trim()));
                                    }
                                    lcMessage = mpReplacechars(lcMessage.Replace("#DATE#", ldMessagedate.ToString("dd-MMM-yyyy")) + lcLinebreak);
                                    lcLastbeneficiary = Convert.ToString(loRow["Beneficiary"]);
                                    lcLastdpid = string.Empty;
                                }
                                if (lcLastdpid != Convert.ToString(loRow["Dpid"]) || lcLastreason != Convert.ToString(loRow["deliveryreason"]) || lnLastreasonno != Convert.ToInt32(loRow["deliveryreasonNo"]))
                                {
                                    // While the header still holds #DPID#, the first DP group
                                    // fills it in, and the reason placeholders in the header
                                    // decide whether later DP lines show the reason and reason
                                    // number.
                                    if (lcMessage.IndexOf("#DPID#") >= 0)
                                    {
                                        // The "#REASON" prefix test also matches "#REASONNO#". A
                                        // header with only #REASONNO# therefore turns on both
                                        // flags unless #NOREASON# is present.
                                        if (lcMessage.IndexOf("#REASON") >= 0)
                                        {
                                            if (lcMessage.IndexOf("#NOREASON#") == -1)
                                            {
                                                // These flags are never cleared, so once set they
                                                // also apply to the extra DP lines of every later
                                                // beneficiary.
                                                llShowreason = true;
                                            }
                                        }
                                        if (lcMessage.IndexOf("#REASONNO#") >= 0)
                                        {
                                            llShowreasonno = true;
                                        }
                                        lcMessage = mpReplacechars(lcMessage.Replace("#DPID#", Convert.ToString(loRow["Dpid"]).Trim()));
                                        if (lcMessage.IndexOf("#REASON#") >= 0)
                                        {
                                            if (lcMessage.IndexOf("#NOREASON#") == -1)
                                            {
                                                lcMessage = mpReplacechars(lcMessage.Replace("#REASON#", Convert.ToString(loRow["deliveryreason"]).Trim()));
                                            }
                                        }
                                        lcMessage = mpReplacechars(lcMessage.Replace("#REASONNO#", Convert.ToString(loRow["deliveryreasonNo"]).Trim()));
                                    }
                                    else if (!string.IsNullOrEmpty(lcLastdpid))
                                    {
                                        // Extra DP lines are only appended after the header's
                                        // #DPID# has been used. Right after a new header
                                        // lcLastdpid is empty, so the first DP group adds no line
                                        // here.
                                        lcMessage = lcMessage + "DP ID : " + Convert.ToString(loRow["Dpid"]).Trim() + " " + (llShowreason ? Convert.ToString(loRow["deliveryreason"]).Trim() : "") + " " + (llShowreasonno ? Convert.ToString(Convert.ToInt32(loRow["deliveryreasonNo"])) : "") + lcLinebreak;
                                    }
                                    lcLastdpid = Convert.ToString(loRow["Dpid"]);
                                    lcLastreason = Convert.ToString(loRow["deliveryreason"]);
                                    lnLastreasonno = Convert.ToInt32(loRow["deliveryreasonNo"]);
                                }
                            }
                        }

                        if (llNotemplate)
                        {
                            // Built-in detail line: notes, bank, depository and residency.
                            // Depository values starting with "CD" get an extra space before the
                            // RI/NI tag.
                            lcMessage = lcMessage + " Notes : " + Convert.ToString(loRow["Notes_nos"]).Trim() + " Bank : " + Convert.ToString(loRow["banknameto"]) + " Depository : " + Convert.ToString(loRow["Depository"]).Trim() + (Convert.ToString(loRow["Depository"]).Substring(0, 2) == "CD" ? " " : "") + Convert.ToString(loRow["RI"]).Trim() + lcLinebreak;
                            continue;
                        }
                        // Each qualifying row adds one copy of the template's detail text. #NOTES#
                        // is replaced by "cusa,scripcode" and #BANK# by the bank name, then a line
                        // break follows.
                        lcMessage += Convert.ToString(loDteditedmsg.Rows[0]["TransactionSMSText"]).Replace("#NOTES#", Convert.ToString(loRow["Notes_nos"]).Trim());
                        if (lcMessage.IndexOf("#BANK#") != -1)
                        {
                            lcMessage = mpReplacechars(lcMessage.Replace("#BANK#", Convert.ToString(loRow["banknameto"]).Trim()));
                        }
                        lcMessage += lcLinebreak;
                        continue;
                    }

                    // A row that fails the mobile-or-PIN test closes the pending message, adds the
                    // footer, stores it on row lnRow + 1 and empties the buffer. The beneficiary
                    // key is kept.
                    if (!string.IsNullOrEmpty(lcMessage))
                    {
                        lcMessage += Convert.ToString(loDteditedmsg.Rows[0]["Footertext"]);
                        if (lcMessage.IndexOf("#SETTCODE#") != -1)
                        {
                            lcMessage = mpReplacechars(lcMessage.Replace("#SETTCODE#", lcSettcode));
                        }
                        loDt.Rows[lnRow + 1]["TransactionSMSText"] = lcMessage.Replace('~', '&');
                        lcMessage = string.Empty;
                    }
                }

                // After the loop, the message still being built belongs to the group that includes
                // row 0, so it is stored there with the footer applied.
                if (!string.IsNullOrEmpty(lcLastbeneficiary))
                {
                    if (!string.IsNullOrEmpty(lcMessage))
                    {
                        lcMessage += Convert.ToString(loDteditedmsg.Rows[0]["Footertext"]);
                        if (lcMessage.IndexOf("#SETTCODE#") != -1)
                        {
                            lcMessage = mpReplacechars(lcMessage.Replace("#SETTCODE#", lcSettcode));
                        }
                    }
                    loDt.Rows[0]["TransactionSMSText"] = lcMessage.Replace('~', '&');
                }

                // Accepting changes marks the filled-in rows as unchanged, so the caller sees the
                // result as freshly loaded data.
                loDt.AcceptChanges();
                lcSqlStatement = null;
                loBoidtable.Dispose();
                loBoidtable = null;
                loDteditedmsg.Dispose();
                loDteditedmsg = null;
                return loDt;
            }
            catch (Exception loError)
            {
                int lnLineno = 0;
                if (Regex.IsMatch(loError.StackTrace, ":line"))
                {
                    if (Regex.Match(loError.StackTrace, ":line").Index > 0)
                    {
                        int.TryParse(Regex.Match(loError.StackTrace.Substring(loError.StackTrace.IndexOf(":line", 0) + 6), @"^\d+").Value, out lnLineno);
                    }
                }
                loLdcommon.gcErrormessage = "Error : " + loError.Message + Environment.NewLine + "Method : " + MethodBase.GetCurrentMethod().Name + " Line : " + lnLineno.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The log entry gets the method name, stack trace, message, firm, the user id
                // joined with the login IP, and the SQL text that was in use when the failure
                // happened.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, loError.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlStatement);
                return null;
            }
            finally
            {
                // Runs on every exit, including the early returns: the adapter and connection are
                // disposed and the shared fields are set to null, so the caller cannot reuse the
                // connection.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }

        /// <summary>
        /// Escapes '&amp;' as '~' so it survives template substitution, and turns double quotes
        /// into single quotes and tabs into spaces. Callers convert '~' back to '&amp;' when they
        /// store the final text.
        /// </summary>
        private static string mpReplacechars(string tcText)
        {
            return tcText.Replace("&", "~").Replace("\"", "'").Replace("\t", " ");
        }
    }
}
