/*
 * Builds a per-scrip plan for clearing transferred stock, returned as a DataSet of two tables. It
 * first checks the process, the connection, the settlement master, the setup dates, the ignore
 * amounts, the lock status and the XML file, and each failure returns null with gcErrormessage
 * set. It then reads stock rows from the XML file and sums each scrip's pending stock variation
 * with a three-part Oracle union query. Finally it walks the sorted XML rows and shares that
 * pending total across them as cleartransactedqty. The method uses loLdcommon's connection, data
 * adapter and gcErrormessage, and inside the try block it closes, disposes and nulls the
 * connection on every path.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;
using BLL;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;
using System.IO;
namespace directpayout
{
	   /// <summary>
	   ///  DIRECTPAYOUT
	   /// </summary>
	   public partial class directpayout:BllDisposable
	    { 

		  /// <summary>
		  /// Returns a DataSet whose first table is the XML stock rows with cleartransactedqty
		  /// filled in, and whose second table is the pending totals per company, division,
		  /// booktype and scrip. It returns null on any failure, and the reason is left in
		  /// loLdcommon.gcErrormessage.
		  /// </summary>
		  public DataSet Autobenformula(int tnDatasessionid, int tnAngleselection, DateTime tdTransactiondate, DateTime tdEffectivedate, DateTime tdFinupto, int tnIgnoreamount, string tcDematsettlementfilter, string tcBackend, Int16 tnDisplayledgerbalances, Int16 tnClearbalance, Int16 tnIgnorefirmnumber, string tcFirmfilter, Int16 tnIncludefobal, string tcBranchFilter,ldclasslibrary loLdcommon,string tcDematdetails,int tnIncludemargin,string tcCashsettlementfilter,LdAddon.ldclasslibrary loLdAddon, double tnHaircut, int tnIgnorevalfactor, string tcXmlFile, int tnIgnorePartialdelivery ,int tnPoaEffectivedate,DateTime tdPoaEffectivedate,int tnIgnoreBencredit,DateTime tdPoadate, int tnAddPurchasehaircut,int tnIgnoreOspurchases, double tnOssalesper, double tnIgnorePoaamount,DateTime tdSpandate,int tnTransfermodeclearance, double tnAdditionalfinper, double tnAdditionalspanper, int tnIgnoreSebimtf, int tnPoaAccounttransfer, int tnIncludecashmargin,int tnOnlycuspabenefit,int tnLowestvarfirst)
			{
				// A 32-bit process on a 64-bit OS is rejected. This check and the connection check
				// below sit outside the try block, so the finally block does not run for them and
				// the connection is not disposed.
				if (Environment.Is64BitOperatingSystem == true) 
					{
						if (!Environment.Is64BitProcess)
						{
							loLdcommon.gcErrormessage = ldmessage.InvalidOperatingsystemorProgramsetting;
							if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
							{
								loLdcommon.gcConn.Close();
							}
							return null;
						}
					}
				// Every query below runs on gcConn, so an unopened connection ends the call at
				// once.
				if (loLdcommon.gcConn.State != ConnectionState.Open)
				{
					loLdcommon.gcErrormessage = ldmessage.OpenConnectionfailed;
					return null;
				}
				// Receives the pending-total query result, and is returned as the second output
				// table.
				DataTable loDatatable = new DataTable(); 
				string lcSqlcommand = string.Empty; 
				int lnCompanyid;
				
				try
                {
	                 // The company id is fixed here and feeds getSettlementmaster and every
	                 // company filter in the SQL below.
	                 lnCompanyid=7;
	                 DataTable loDtmaster = new DataTable();
	                 // getSettlementmaster reports its outcome through gcErrormessage, so success
	                 // is read from the message's first two characters rather than from the
	                 // returned table.
	                 loDtmaster = loLdAddon.getSettlementmaster(tnDatasessionid, lnCompanyid, "", "", 0, tdTransactiondate, loLdcommon);
						if (!loLdcommon.gcErrormessage.Substring(0, 2).Equals(ldmessage.SuccessCode))//LC00056-Error in getSettlementmaster() function.
						{
							if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
							{
								loLdcommon.gcConn.Close();
							}
							loDatatable?.Dispose();
							loDatatable = null;  loDtmaster?.Dispose(); loDtmaster = null; return null; 
						}
					if (loDtmaster.Rows.Count == 0)
					{
						loLdcommon.gcErrormessage = ldmessage.NoSettlementMasterFoundforthegivenFilters;
						if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
						{
							loLdcommon.gcConn.Close();
						}
						loDatatable?.Dispose(); loDatatable = null;   loDtmaster?.Dispose(); loDtmaster = null; return null;  
					}
					// The effective date may not fall after Finupto; equal dates are accepted.
					if(tdEffectivedate>tdFinupto)
					{
						loLdcommon.gcErrormessage = ldmessage.EffectivedateshouldbelessthanorequaltoFinupto;
						if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
						{
							loLdcommon.gcConn.Close();
						}
						loDatatable?.Dispose(); loDatatable = null; loDtmaster?.Dispose(); loDtmaster = null; return null; 
					}
					DataTable loSetup = new DataTable();
					// The first setup row supplies the financial-year bounds (startdt, enddt) and
					// the settfinupto / settcompstartdt values used for the completion-date filter
					// further down.
					loSetup = loLdcommon.getsetupparameters(tnDatasessionid, 1);
					if (!loLdcommon.gcErrormessage.Substring(0, 2).Equals(ldmessage.SuccessCode))
					{
						if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
						{
							loLdcommon.gcConn.Close();
						}
						loDatatable?.Dispose(); loDatatable = null; loDtmaster?.Dispose(); loDtmaster = null; loSetup?.Dispose(); loSetup = null; return null; 
					}
					// Finupto, taken without its time, must lie inside the financial year given by
					// startdt..enddt; both ends are inclusive.
					if(tdFinupto.Date < Convert.ToDateTime(loSetup.Rows[0]["startdt"]) || tdFinupto.Date > Convert.ToDateTime(loSetup.Rows[0]["enddt"]))
					{
						loLdcommon.gcErrormessage = ldmessage.FinuptoDateispreviousfinancialyear;
						if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
						{
							loLdcommon.gcConn.Close();
						}
						loDatatable?.Dispose(); loDatatable = null; loDtmaster?.Dispose(); loDtmaster = null; loSetup?.Dispose(); loSetup = null; return null; 
					}
					// Negative ignore amounts are rejected. Zero is allowed, and the allocation
					// test treats zero as "no threshold".
					if (tnIgnoreamount < 0)
					{
						loLdcommon.gcErrormessage = ldmessage.IgnoreAmountCannotbeNegative;
						if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
						{
							loLdcommon.gcConn.Close();
						}
						loDatatable?.Dispose(); loDatatable = null; loDtmaster?.Dispose(); loDtmaster = null; loSetup?.Dispose(); loSetup = null; return null; 
					}
					if (tnIgnorePoaamount < 0)
					{
						loLdcommon.gcErrormessage = ldmessage.IgnorepoaamountnegativenotAllowed;
						if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
						{
							loLdcommon.gcConn.Close();
						}
						loDatatable?.Dispose(); loDatatable = null; loDtmaster?.Dispose(); loDtmaster = null; loSetup?.Dispose(); loSetup = null; return null; 
					}
					// A lock-status result of 0 ends the run. This method writes no gcErrormessage
					// of its own in that case.
					if (loLdcommon.checklockstatus("Clear Transfer Stock", "", "", 0, "", tdTransactiondate, false) == 0)
						{
							if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
							{
								loLdcommon.gcConn.Close();
							}
							loDatatable?.Dispose(); loDatatable = null; loDtmaster?.Dispose(); loDtmaster = null; loSetup?.Dispose(); loSetup = null; return null; 
						}
					if (!System.IO.File.Exists(tcXmlFile))
					{
						loLdcommon.gcErrormessage = "Xml file specified in the Xml File Name of XML file Tab is not found"+ tcXmlFile + ".";
						if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
						{
							loLdcommon.gcConn.Close();
						}
						loDatatable?.Dispose(); loDatatable = null; loDtmaster?.Dispose(); loDtmaster = null; loSetup?.Dispose(); loSetup = null; return null; 
					}
					DataTable loClearedstock = new DataTable();
					// The XML table must hold the columns used below: scripname, companycode,
					// firmnumber, stockvariation, isinno, cufromqty, divopt, iscorrection,
					// scripqty, marketlotqty and cleartransactedqty.
					loClearedstock.ReadXml(tcXmlFile);

					// Every cleartransactedqty starts at 0, so any row the allocation loop skips
					// or never reaches is returned with nothing to clear.
					for (int lnLoopcounter = 0; lnLoopcounter <= loClearedstock.Rows.Count - 1; lnLoopcounter++)
					{
						loClearedstock.Rows[lnLoopcounter]["cleartransactedqty"] = 0;
					}
					// The sort keeps each scrip's rows together, which the allocation loop needs
					// because it resets its running totals when scripname changes. Within a scrip,
					// the stockvariation direction decides which rows are filled first: ascending
					// when tnLowestvarfirst is 1, descending otherwise.
					if (tnLowestvarfirst == 1)
                    {
						loClearedstock.DefaultView.Sort = "scripname ASC,companycode ASC,firmnumber ASC, stockvariation ASC";
					}							
					else
                    {
						loClearedstock.DefaultView.Sort = "scripname ASC,companycode ASC,firmnumber ASC, stockvariation DESC";
					}						
					// ToTable materialises the sorted view as a new table, so the positional
					// Rows[] indexing below follows the sort order.
					loClearedstock = loClearedstock.DefaultView.ToTable();
					string lcBranchfilter = string.Empty;
					if (!string.IsNullOrEmpty(tcBranchFilter))
					{
						// The caller's branch filter is re-aliased to d, the clientmaster alias in
						// the union query, and is then used by the second and third parts only.
						lcBranchfilter = " and " + tcBranchFilter.Replace("firmnumber", "d.firmnumber") + "  ";
					}
					string lcCompleteenddt = string.Empty;
					DataTable lodt=new DataTable();
					// Loads the completeenddt values of the L% settlement groups. Only the first
					// returned row is used below.
					lcSqlcommand = "select completeenddt from settlemast where companyid=" + Convert.ToString(lnCompanyid) + " and  setttypegroup like 'L%'";
					loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlcommand, loLdcommon.gcConn);
					loLdcommon.moDataadapter.Fill(lodt);
					
					// The first query part gets an extra "transactiondt after completeenddt"
					// condition only when settfinupto and settcompstartdt are both present,
					// settfinupto is not after completeenddt, and completeenddt lies no more than
					// 12 hours after settcompstartdt. For example, settcompstartdt at 00:00 and
					// completeenddt at 10:00 the same day meets the last test; completeenddt at
					// 14:00 does not.
					if (!string.IsNullOrEmpty(Convert.ToString(loSetup.Rows[0]["settfinupto"]).Trim()))
					{
						if (!string.IsNullOrEmpty(Convert.ToString(loSetup.Rows[0]["settcompstartdt"]).Trim()))
						{
							
							if (Convert.ToDateTime(loSetup.Rows[0]["settfinupto"]) <= Convert.ToDateTime(lodt.Rows[0]["completeenddt"]))
							{
								if (Convert.ToDateTime(loSetup.Rows[0]["settcompstartdt"]).AddHours(12) >= Convert.ToDateTime(lodt.Rows[0]["completeenddt"]))
								{
									lcCompleteenddt = "and  a.transactiondt > '" + Convert.ToDateTime(lodt.Rows[0]["completeenddt"]).ToString("dd-MMM-yyyy") + "' ";
								}
							}

						}
					}

					
					// Each filter string targets a different table alias, and the default "1=1"
					// filters put no branch restriction on the query.
					string lcWherecondition = string.Empty;
					string lcLocked = string.Empty;
					string lcCompletelock = string.Empty;
					string lcPendinglock = string.Empty;
					string lcGensetfilter = "1=1";
					string lcGencompledgfilter = "1=1";
					string lcGenpending = string.Empty;
					string lcPending = string.Empty;
					// Branch restriction applies only to branch ids starting with "H" other than
					// "H000". Every other branch id leaves the filters at "1=1" and
					// lcWherecondition empty.
					if (loLdcommon.gcBranchid.Substring(0, 1) == "H")
					{
						if(loLdcommon.gcBranchid != "H000")
						{
                        // In sub-HO mode, each filter starts as the false term "1=2" and ORs in
                        // one branch code per sub-branch. An empty sub-branch list therefore
                        // matches nothing, and the loop stops early when the next entry is blank.
                        if (loLdcommon.gnSubho == 1)
						{
							int lnLoop=0;
							lcGensetfilter = "1=2";
							lcGencompledgfilter = "1=2";
							lcGenpending = "1=2";
							lcPending = "1=2";
							lcLocked = "1=2";
							lcCompletelock = "1=2";
							lcPendinglock = "1=2";
							for (; lnLoop <= loLdcommon.gaSubbranchho.Length - 1; lnLoop++)
							{
								lcGensetfilter = lcGensetfilter + " or k.branchcode='" + loLdcommon.gaSubbranchho[lnLoop] + "'";
								lcGencompledgfilter = lcGencompledgfilter + " or  m.branchcode='" + loLdcommon.gaSubbranchho[lnLoop] + "'";
								lcGenpending = lcGenpending + " or  p.branchcode='" + loLdcommon.gaSubbranchho[lnLoop] + "'";
								lcPending = lcPending + " or  q.branchcode='" + loLdcommon.gaSubbranchho[lnLoop] + "'";
								lcLocked = lcLocked + " or  r.branchcode='" + loLdcommon.gaSubbranchho[lnLoop] + "'";
								lcCompletelock = lcCompletelock + " or  s.branchcode='" + loLdcommon.gaSubbranchho[lnLoop] + "'";
								lcPendinglock = lcPendinglock + " or  t.branchcode='" + loLdcommon.gaSubbranchho[lnLoop] + "'";
								if (lnLoop + 1 <= loLdcommon.gaSubbranchho.Length - 1)
								{
									if (loLdcommon.gaSubbranchho[lnLoop + 1].Trim() == string.Empty)
									{
										break;
									}
								}
							}
							// When any hierarchy flag is set, lcWherecondition becomes "and (1=2
							// or col='x' or ...)". One column is chosen per code, by the first set
							// flag in the order family, sub-family, dealer, current dealer, team
							// leader, introducer; family and sub-family both use bkareacode. Any
							// other flag, including the relationship flag, falls through to
							// branchcode.
							if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
							{
								lnLoop = 0;
								lcWherecondition = lcWherecondition + " and (1=2";
								for (; lnLoop <= loLdcommon.gaSubbranchcode.Length - 1; lnLoop++)
								{
									if (loLdcommon.gnFamilyfilter == 1)
									{
										
										lcWherecondition = lcWherecondition + " or d.bkareacode = '" + loLdcommon.gaSubbranchcode[lnLoop] + "'";
									}
									else if (loLdcommon.gnSubFamilyfilter == 1)
									{
										
										lcWherecondition = lcWherecondition + " or d.bkareacode='" + loLdcommon.gaSubbranchcode[lnLoop] + "'";
									}
									else if (loLdcommon.gnDealerfilter == 1)
									{
										
										lcWherecondition = lcWherecondition + " or d.dealercode='" + loLdcommon.gaSubbranchcode[lnLoop] + "'";
									}
									else if (loLdcommon.gnCurDealerfilter == 1)
									{
										
										lcWherecondition = lcWherecondition + " or d.currdealercode='" + loLdcommon.gaSubbranchcode[lnLoop] + "'";
									}
									else if (loLdcommon.gnTeamleaderfilter == 1)
									{
										
										lcWherecondition = lcWherecondition + " or d.teamcode='" + loLdcommon.gaSubbranchcode[lnLoop] + "'";
									}
									else if (loLdcommon.gnIntroducerfilter == 1)
									{
										
										lcWherecondition = lcWherecondition + " or d.intcode='" + loLdcommon.gaSubbranchcode[lnLoop] + "'";
									}
									else
									{
										
										lcWherecondition = lcWherecondition + " or d.branchcode='" + loLdcommon.gaSubbranchcode[lnLoop] + "'";
									}
									if (lnLoop + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
									{
										if (loLdcommon.gaSubbranchcode[lnLoop + 1].Trim() == string.Empty)
										{
											break;
										}
									}
								}
								lcWherecondition = lcWherecondition + ")";
							}
						}
						else
						{
							// Outside sub-HO mode, each filter is pinned to the session's single
							// branch code.
							lcGensetfilter = "k.branchcode='" + loLdcommon.gcBranchcode + "'";
							lcGencompledgfilter = "m.branchcode='" + loLdcommon.gcBranchcode + "'";
							lcGenpending = "  p.branchcode='" + loLdcommon.gcBranchcode + "'";
							lcPending = " q.branchcode ='" + loLdcommon.gcBranchcode + "'";
							lcLocked = " r.branchcode='" + loLdcommon.gcBranchcode + "'";
							lcCompletelock = " s.branchcode ='" + loLdcommon.gcBranchcode + "'";
							lcPendinglock = " t.branchcode='" + loLdcommon.gcBranchcode + "'";
						}
					}
					}
					// The outer select regroups the three union parts by company, division,
					// booktype and scripcode and sums their pending stock variation. Part one
					// takes bills dated up to 23:59:59 on the Finupto day, because
					// AddDays(1).AddSeconds(-1) gives the last second of that day. Parts two and
					// three take positive variations dated after Finupto up to the effective date.
					// In every part, the firmtype CASE maps letters to '1'..'4' to compare with
					// tnAngleselection, and unlisted letters yield an empty value that never
					// matches.
					lcSqlcommand =  " select b.companycode,b.division,b.booktype,max(b.scripname) scripname,max(b.isinno) isinno,min(b.clienttype) clienttype,sum(b.pendingstockvariation) pendingstockvariation,sum(b.pendingtotaltrdqty) pendingtotaltrdqty ,b.fotoclosingqty,b.fotochgclosingqty from ( " +
									" select a.companyid companycode,a.division,a.booktype,a.scripcode,max(a.scripname) scripname,max(a.isinno) isinno,1 clienttype,sum(stockvariation) pendingstockvariation,round(sum(pendingtotaltrdqty+stockvariation),0) pendingtotaltrdqty ,0 fotoclosingqty,0 fotochgclosingqty" +
									" from settlemast k,dmatsett m,ncnstclr  a, ledgerbillgen c,ledgerbilldetail l,clientmaster d where k.setttypegroup like 'L%' " +
									lcCompleteenddt + 
									" and ( " + lcGensetfilter +  " ) ";							
										// With a demat settlement filter, part one accepts that
										// filter or one fixed setttype/setno pair. Without a
										// filter, part one accepts only a different fixed pair,
										// and parts two and three add "1=2" so they return no
										// rows.
										if( !string.IsNullOrEmpty(tcDematsettlementfilter) ) 
										{
										lcSqlcommand = lcSqlcommand +" and ( " + tcDematsettlementfilter + " or (m.setttype = '0008' and m.setno = '0001')) and (" + lcGencompledgfilter + ")"; }
										else
										{ 
										lcSqlcommand = lcSqlcommand +" and m.setttype = '0008' and m.setno = '0000' and  (" + lcGencompledgfilter + ")"; }
										// With a demat filter, part one also keeps a row only when
										// its demat settlement has filler1 'Y', or when its
										// settlement number is not among those marked 'N'.
										if( !string.IsNullOrEmpty(tcDematsettlementfilter) ) 
										{lcSqlcommand = lcSqlcommand +" and (m.filler1 = 'Y' or a.settlementno not in (select settlementno from dmatsett where companyid="+lnCompanyid+" and filler1 = 'N')) ";}
									// Part one requires a closed bill (lbillstatus 'C') with a
									// positive day count, and excludes correction rows unless
									// tcDematdetails is non-empty. Its clrdepmap / dmatdetail test
									// keeps a bill that is not mapped for 'L'/'O', or that has a
									// demat detail whose destination boid is outside the excluded
									// list.
									lcSqlcommand = lcSqlcommand +" and a.companyid= " + Convert.ToString(lnCompanyid) + " " +
									" and a.lbillno = c.lbillno and a.firmnumber = d.firmnumber " +
									" and a.boid = d.boid " +
									" and a.lbillno = l.lbillno  " + 
									" and a.boid = l.boid and a.scripcode = l.scripcode " +									
									" and l.TradeTransfertype is null and l.cufromqty <= l.balquantity " +
									" and c.lbillstatus='C' and a.transactiondt<= '" + tdFinupto.Date.AddDays(1).AddSeconds(-1).ToString("dd-MMM-yyyy HH:mm:ss") + "' and a.filler8='Y' " +
									(tcDematdetails=="" ?" and a.iscorrection='N' " :"") +
									 " and a.tnoofdays >0 and (case when d.firmtype = 'I'   then   '1'    when  d.firmtype = 'W' then '1'  when  d.firmtype = 'F'  then   '2'  when  d.firmtype = 'H'   then    '4'  when  d.firmtype = 'J'   then   '4'  when  d.firmtype in ('A','B','C','D','P','Q','N') then '3'  else '' end)=" + "" +tnAngleselection + " and a.firmnumber > 0" +
									" and ( a.lbillno not in (select lbillno from clrdepmap p where  a.firmnumber =  p.firmnumber and p.applfor = 'L' and p.filler4='O') " +
									" or exists (select 1 from dmatdetail p where a.lbillno = p.transrefno and a.firmnumber = p.firmnumber and a.boid = p.boid and p.scripcode = a.scripcode and p.destinationboid not in ('X','XX','J')))" +
									 lcWherecondition +" " +
									 (tnIgnoreSebimtf == 1 ? " and  nvl(d.filler22,'N') = 'N' " : String.Empty) +			
									" group by  a.companyid,a.division,a.booktype,a.scripcode" +						
									" union all" +
									" select distinct a.companyid companycode,a.division,a.booktype,a.scripcode,max(a.scripname) scripname," + 
									" max(a.isinno) isinno,1 clienttype,sum(stockvariation) pendingstockvariation,round(sum(pendingtotaltrdqty+stockvariation),0) pendingtotaltrdqty ,0 fotoclosingqty,0 fotochgclosingqty" +
									" from dmatsett m,ncnstclr a,clientmaster d " + 
									" where a.settlementno=m.settno and a.settlementtype = m.setttype and a.companyid = m.companyid and stockvariation > 0 and m.filler1 = 'Y' and  a.transactiondt > '" + tdFinupto.Date.AddDays(1).AddSeconds(-1).ToString("dd-MMM-yyyy HH:mm:ss") + "' and " +
									" a.transactiondt <='" + tdEffectivedate.ToString("dd-MMM-yyyy HH:mm:ss") + "' " + lcBranchfilter + "  and a.setttype like 'L%' " +
									" and a.firmnumber = d.firmnumber and a.boid = d.boid " +
									(tcDematsettlementfilter.Replace("companycode","a.companyid") ==""?" and 1=2 " :
									" and "+tcDematsettlementfilter.Replace("companycode","a.companyid")+"" ) +" and a.iscorrection='N' and a.companyid= " + lnCompanyid + "  " +
									lcWherecondition + " and (case when d.firmtype = 'I'   then   '1'    when  d.firmtype = 'W' then '1'  when  d.firmtype = 'F'  then   '2'  when  d.firmtype = 'H'   then    '4'  when  d.firmtype = 'J'   then   '4'  when  d.firmtype in ('A','B','C','D','P','Q','N') then '3'  else '' end)=" + "" +tnAngleselection + " and a.firmnumber > 0" +
									" group by  a.companyid,a.division,a.booktype,a.scripcode" +
									" union all" +
									" select a.companyid companycode,a.division,a.booktype,a.scripcode,max(a.scripname) scripname,max(a.isinno) isinno,1 clienttype," +
									" sum(stockvariation) pendingstockvariation,round(sum(pendingtotaltrdqty+stockvariation),0) pendingtotaltrdqty ,0 fotoclosingqty,0 fotochgclosingqty" +
									" from settlemast k,dmatsett m,ncnstclr a,(select iscorrection,lbillno," +
									" (select max(p.filler3) from tax p where p.companyid=" + lnCompanyid +" and p.lbillno =l.lbillno and  p.taxname  = 'SEBI') filler3" +
									" from ledgerbilldetail l where  l.instype<>'EIN' and l.cufromqty <= l.cutoqty and cuorgqty<cutoqty and nvl(l.correctiontype,'D') <>'NI' and transactiondt<='" + tdFinupto.Date.AddDays(1).AddSeconds(-1).ToString("dd-MMM-yyyy HH:mm:ss") + "' " +
									" and (" + lcGencompledgfilter.Replace("m.", "l.") + ") group by iscorrection,lbillno) b, ledgerbillgen c,clientmaster d " +
									" where k.setttypegroup like 'L%' and a.settlementno = m.settno and a.settlementtype = m.setttype and a.companyid = m.companyid " + 
									" and ((stockvariation > 0 and m.filler1 = 'Y'))" +
									" and ( " + lcGensetfilter + " )" +
									(tcDematsettlementfilter.Replace("companycode","a.companyid") ==""?" and 1=2 " :
									" and "+tcDematsettlementfilter.Replace("companycode","a.companyid")+"" ) +
									" and a.transactiondt>='" + tdFinupto.Date.AddDays(1).AddSeconds(-1).ToString("dd-MMM-yyyy HH:mm:ss") + "' and  a.transactiondt <='" + tdEffectivedate.ToString("dd-MMM-yyyy HH:mm:ss") + "' " +
									" and a.setttype like 'L%' and a.companyid=" + lnCompanyid + " " + lcBranchfilter + " " +
									" and a.iscorrection=b.iscorrection and a.lbillno=b.lbillno and a.firmnumber = d.firmnumber and a.boid = d.boid" +
									" and a.lbillno=c.lbillno " + 
									lcWherecondition + " " +
									" and (case when d.firmtype = 'I'   then   '1'    when  d.firmtype = 'W' then '1'  when  d.firmtype = 'F'  then   '2'  when  d.firmtype = 'H'   then    '4'  when  d.firmtype = 'J'   then   '4'  when  d.firmtype in ('A','B','C','D','P','Q','N') then '3'  else '' end)=" + "" +tnAngleselection + " and a.firmnumber > 0 " +
									 (tnIgnoreSebimtf == 1 ? " and  nvl(d.filler22,'N') = 'N' " : String.Empty) +	
									" group by a.companyid,a.division,a.booktype,a.scripcode) b" +
									" group by b.companycode,b.division,b.booktype,b.scripcode,b.fotoclosingqty,b.fotochgclosingqty";
					// The adapter is stored on loLdcommon, which is why the finally block disposes
					// it.
					loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlcommand, loLdcommon.gcConn);
					loLdcommon.moDataadapter.Fill(loDatatable);
							// With no pending totals there is nothing to allocate against, so the
							// run ends with its own error code.
							if (loDatatable.Rows.Count == 0)
							{
								if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
								{
									loLdcommon.gcConn.Close();
								}
								loLdcommon.gcErrormessage = ldmessage.NoStockbutClearingBalancesareavallableforExecution;
								loDatatable?.Dispose(); loDatatable = null; loDtmaster?.Dispose(); loDtmaster = null; loSetup?.Dispose(); loSetup = null; lodt?.Dispose(); lodt = null; loClearedstock?.Dispose(); loClearedstock = null; return null; 
							}
							else
							{
								// The primary key covers companycode, division, booktype and
								// scripname. Lookups below use Select on scripname alone, so they
								// can match rows from several companies, divisions or booktypes.
								loDatatable.PrimaryKey = new DataColumn[] { loDatatable.Columns["companycode"], loDatatable.Columns["division"], loDatatable.Columns["booktype"], loDatatable.Columns["scripname"] };
								
								// These values carry the allocation state across one scrip's
								// contiguous rows: the scrip's pending total (lnClientsttmtqty),
								// the amount given out so far (lnBoidtrftotalqty), and the first
								// matching pending row (loDtfind).
								string lcPrevscripname = string.Empty;
								double lnClientsttmtqty = 0;
								double lnBoidtrftotalqty = 0;
								DataRow loDtfind = null;
								for (int lnLoopcounter = 0; lnLoopcounter <= loClearedstock.Rows.Count - 1; lnLoopcounter++)
								{
									// A row is allocated only when all of these hold: its isinno
									// is not "ND" or it has a positive cufromqty; its firmnumber
									// is 0; tnPoaAccounttransfer is 0 or its divopt is "BSDA"; and
									// it is not a row with a non-zero cufromqty and iscorrection
									// other than "N".
									if ((Convert.ToString(loClearedstock.Rows[lnLoopcounter]["isinno"]) != "ND") || Convert.ToDouble(loClearedstock.Rows[lnLoopcounter]["cufromqty"]) > 0)
									{
										if (Convert.ToDouble(loClearedstock.Rows[lnLoopcounter]["firmnumber"]) == 0)
										{
											if ((tnPoaAccounttransfer == 0) || (tnPoaAccounttransfer == 1 && (Convert.ToString(loClearedstock.Rows[lnLoopcounter]["divopt"])) == "BSDA"))
											{
												if (Convert.ToDouble(loClearedstock.Rows[lnLoopcounter]["cufromqty"]) == 0 || (Convert.ToDouble(loClearedstock.Rows[lnLoopcounter]["cufromqty"]) != 0 && (Convert.ToString(loClearedstock.Rows[lnLoopcounter]["iscorrection"])) == "N") || (Convert.ToDouble(loClearedstock.Rows[lnLoopcounter]["cufromqty"]) == 0 && (Convert.ToString(loClearedstock.Rows[lnLoopcounter]["iscorrection"])) != "N"))
												{
													// At each new scripname, the pending total is
													// recomputed as the sum of pendingstockvariation
													// over every pending row with that name, and the
													// amount given out is reset to 0. A scrip with no
													// pending row gets a total of 0.
													if(lcPrevscripname !=  Convert.ToString(loClearedstock.Rows[lnLoopcounter]["scripname"]))
                                                        {
														lcPrevscripname = Convert.ToString(loClearedstock.Rows[lnLoopcounter]["scripname"]);
														DataRow[] laDtfound = loDatatable.Select("scripname = '" + lcPrevscripname.Replace("'", "''") + "'");
														loDtfind = laDtfound.Length > 0 ? laDtfound[0] : null;
														if (loDtfind != null)
                                                        {
															lnClientsttmtqty = 0;
															foreach (DataRow loDtrow in laDtfound) lnClientsttmtqty += Convert.ToDouble(loDtrow["pendingstockvariation"]);
														}
														else
                                                        {
															lnClientsttmtqty = 0;
														}										
														lnBoidtrftotalqty = 0;
													}	

													// Correction rows (iscorrection not "N") with a
													// positive scripqty and an isinno other than
													// "NE"/"NR" are rationed against the pending total.
													// All other rows that pass the filters receive their
													// full scripqty.
													if (Convert.ToString(loClearedstock.Rows[lnLoopcounter]["iscorrection"]) != "N"	)
													{
														if (Convert.ToDouble(loClearedstock.Rows[lnLoopcounter]["scripqty"]) > 0)
														{
															if (Convert.ToString(loClearedstock.Rows[lnLoopcounter]["isinno"]) != "NE" && Convert.ToString(loClearedstock.Rows[lnLoopcounter]["isinno"]) != "NR")
															{
																double lnTempqty = Convert.ToDouble(loClearedstock.Rows[lnLoopcounter]["scripqty"]);
																// The row is skipped, keeping 0, unless some pending
																// total is still unallocated and a threshold test
																// passes. The tests are: both ignore amounts are 0;
																// or the total exceeds a non-zero tnIgnoreamount
																// while tnIgnorePoaamount is 0; or, for a matched
																// "BSDA" row, the total exceeds a non-zero ignore
																// amount. Because && binds tighter than ||, each
																// alternative is tested as a whole.
																if (!(lnBoidtrftotalqty < lnClientsttmtqty && (lnClientsttmtqty > tnIgnoreamount && tnIgnoreamount != 0 && tnIgnorePoaamount == 0 || tnIgnoreamount == 0 && tnIgnorePoaamount == 0 || lnClientsttmtqty > tnIgnorePoaamount && tnIgnorePoaamount != 0 && loDtfind != null && Convert.ToString(loDtfind["divopt"]) == "BSDA" || lnClientsttmtqty > tnIgnoreamount && tnIgnoreamount != 0 && loDtfind != null && Convert.ToString(loDtfind["divopt"]) == "BSDA")))
																	continue;

																// A row that fits inside the remaining total takes
																// its full scripqty. Both sides are rounded to 2
																// decimals so fractional drift does not reject an
																// exact fit.
																if (Math.Round(lnBoidtrftotalqty + lnTempqty, 2) <= Math.Round(lnClientsttmtqty, 2))
																{
																	lnBoidtrftotalqty += lnTempqty;
																loClearedstock.Rows[lnLoopcounter]["cleartransactedqty"] = Convert.ToDouble(loClearedstock.Rows[lnLoopcounter]["scripqty"]);
																}
																else
																{
																// An overflowing row receives the unallocated
																// remainder, rounded up, then raised to the next
																// multiple of marketlotqty when the lot is larger
																// than 1. For example, a total of 150 with rows of
																// 100 and 80: the first takes 100, the second gets a
																// remainder of 50, and a lot of 30 lifts that to 60
																// because 50 % 30 = 20 and 50 + 30 - 20 = 60.
																double lnClientsttransferqty = Math.Ceiling(lnClientsttmtqty - lnBoidtrftotalqty);
																	if (Convert.ToInt32(loClearedstock.Rows[lnLoopcounter]["marketlotqty"]) > 1)
																	{
																		double lnTempstockvarmod = lnClientsttransferqty % Convert.ToInt32(loClearedstock.Rows[lnLoopcounter]["marketlotqty"]);
																		if (lnTempstockvarmod != 0)
																		lnClientsttransferqty = lnClientsttransferqty + Convert.ToInt32(loClearedstock.Rows[lnLoopcounter]["marketlotqty"]) - lnTempstockvarmod;
																	}
																	// Marking the total as fully allocated makes the
																	// test above skip every later row of the same scrip.
																	if (lnClientsttransferqty > 0)
                                                                        {
																		lnBoidtrftotalqty = lnClientsttmtqty;
																	}
																	// When partial delivery is ignored
																	// (tnIgnorePartialdelivery non-zero), the
																	// overflowing row takes its whole scripqty instead
																	// of the remainder.
																	if (tnIgnorePartialdelivery == 0)
																		{
																		loClearedstock.Rows[lnLoopcounter]["cleartransactedqty"] = Math.Abs(lnClientsttransferqty);
																	}
																	else
																	{
																		loClearedstock.Rows[lnLoopcounter]["cleartransactedqty"] = Convert.ToDouble(loClearedstock.Rows[lnLoopcounter]["scripqty"]);
																	}
																	if(Convert.ToDouble(loClearedstock.Rows[lnLoopcounter]["stockvariation"]) - Convert.ToDouble(loClearedstock.Rows[lnLoopcounter]["cufromqty"]) != Convert.ToDouble(loClearedstock.Rows[lnLoopcounter]["cleartransactedqty"]))
                                                                        {
																	loClearedstock.Rows[lnLoopcounter]["cleartransactedqty"] = Math.Abs(Convert.ToDouble(loClearedstock.Rows[lnLoopcounter]["cleartransactedqty"]));
																	}
																}
																// Skips the NE/NR assignment below, which applies
																// only to correction rows that did not reach the
																// rationing branch.
																continue;
															}
														}
														// Correction rows with isinno "NE" or "NR" receive
														// their full scripqty without rationing, including
														// when scripqty is 0 or negative.
														if (Convert.ToString(loClearedstock.Rows[lnLoopcounter]["isinno"]) == "NE" || Convert.ToString(loClearedstock.Rows[lnLoopcounter]["isinno"]) == "NR")
														{
															loClearedstock.Rows[lnLoopcounter]["cleartransactedqty"] = Convert.ToDouble(loClearedstock.Rows[lnLoopcounter]["scripqty"]);
														}
													}
													else
													{
														loClearedstock.Rows[lnLoopcounter]["cleartransactedqty"] = Convert.ToDouble(loClearedstock.Rows[lnLoopcounter]["scripqty"]);
													}
												}
											}
										}
									}
								}
								// AcceptChanges clears the row states set by the allocation. The
								// final sort puts the largest cufromqty, then the largest
								// scripqty, then the highest iscorrection first.
								loClearedstock.AcceptChanges();
								loClearedstock.DefaultView.Sort = "cufromqty desc,scripqty desc,iscorrection desc";
								loClearedstock = loClearedstock.DefaultView.ToTable();
								// Table 0 is the allocated XML stock and table 1 is the
								// pending-totals table. The success message carries the count of
								// pending rows after the second "||".
								DataSet loDsoutput = new DataSet();
								loDsoutput.Tables.Add(loClearedstock);
								loDsoutput.Tables.Add(loDatatable);
								loLdcommon.gcErrormessage = ldmessage.SuccessCode + "||Success.||" + loDatatable.Rows.Count;
								if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
								{
									loLdcommon.gcConn.Close();
								}
								lcSqlcommand = null;
									loDtmaster?.Dispose();
									loDtmaster = null;
									loSetup?.Dispose();
									loSetup = null;
								lodt?.Dispose(); lodt = null;
								return loDsoutput;
							}
				}
				catch (Exception loException)
				{
					// The line number is taken from the first "line N" in the stack trace, and
					// Substring(5) drops the "line " prefix. It stays 0 when the trace has no such
					// text, which happens when no debug symbols are available.
					int lnLineno = 0;
					if (Regex.IsMatch(loException.StackTrace, @"line \b\d+\b"))
					{
						if(Regex.Match(loException.StackTrace, @"line \b\d+\b").Index > 0)
						{
							lnLineno = Convert.ToInt32(Regex.Match(loException.StackTrace, @"line \b\d+\b").Value.Substring(5));
						}
					}
					loLdcommon.gcErrormessage = ldmessage.UNKNOWN_ERROR_RAISED + loException.Message + Environment.NewLine + ldmessage.ERROR_NAME + MethodBase.GetCurrentMethod().Name + ldmessage.LINE_ROW_NO + lnLineno.ToString();

					// The last SQL text built is logged with the error, so a failing query can be
					// traced. It is empty when the failure happened before any query was built.
					loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, loException.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSqlcommand);
					if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
					{
						loLdcommon.gcConn.Close();
					}
					return null;
				}
				finally
				{
					// Runs after every return inside the try block and disposes the shared adapter
					// and connection, so loLdcommon needs a new connection before it can be used
					// again.
					loLdcommon.moDataadapter.Dispose();
					loLdcommon.moDataadapter = null;
					loLdcommon.gcConn.Dispose();
					loLdcommon.gcConn = null;
				}

			}
		}

		}
