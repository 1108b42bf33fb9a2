/*
 * Reads rows from an XML file into a DataTable, sorts each row into batches of parallel lists, and
 * writes those batches to Oracle in one transaction using array binding. Group lists get one entry
 * each time the dpid, beneficiary id or lot id changes from the previous row. Payout lists get an
 * entry for a qualifying net quantity and another for a positive approved-minus-net balance. When
 * tnPassdematEntries is 1 and tnNewformat is 0, mass lists also get debit/credit row pairs
 * numbered from Oracle sequences. The method returns "Success", or null with gcErrormessage set,
 * and once its try block is entered it disposes the caller's connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;

namespace directpayout
{
	public partial class directpayout : BLL.BllDisposable
	{
		/// <summary>
		/// Expects loLdcommon.gcConn to be open already, because this method never opens it.
		/// tnPassdematEntries and tnNewformat are compared only against 1 and 0, and that one
		/// combination switches on the mass-entry lists and their insert. tdTransactiondate and
		/// tdTransferdate keep only their date part, formatted into the SQL text. On any path
		/// through the try block, the finally disposes gcConn and sets it to null, so the caller
		/// needs a fresh connection for the next call.
		/// </summary>
		public string SaveDirectpayout(Ldcommon.ldclasslibrary loLdcommon, string tcXmlfile, DateTime tdTransactiondate, DateTime tdTransferdate, int tnPassdematEntries, int tnNewformat)
		{
			// The bitness check fails only for a 32-bit process on a 64-bit OS; a 32-bit OS
			// passes. This return comes before the try, so the connection is closed but not
			// disposed, and gcConn keeps its reference.
			if (Environment.Is64BitOperatingSystem)
			{
				if (!Environment.Is64BitProcess)
				{
					loLdcommon.gcErrormessage = "Please run this application in 64 bit";
					if (loLdcommon.gcConn.State == ConnectionState.Open)
						loLdcommon.gcConn.Close();
					return null;
				}
			}


			// This return also comes before the try, so nothing is closed or disposed; the caller
			// still owns the connection.
			if (loLdcommon.gcConn.State != ConnectionState.Open)
			{
				loLdcommon.gcErrormessage = "Connection Failed";
				return null;
			}

			// These are declared outside the try so that the catch can roll back loTransaction and
			// the finally can dispose both objects.
			OracleTransaction loTransaction = null;
			OracleCommand olecmd = loLdcommon.gcConn.CreateCommand();
			DataTable loDatatable = null;

			try
			{
				string lcSql, lcProcessby, lcFirmnumber;
				string lcStockexchangecodeshort, lcStockexchangecode, lcDpid, lcClientid;
				int lnErplotid;

				// Returns from here on are inside the try, so the finally still runs and disposes
				// gcConn and the command.
				if (string.IsNullOrEmpty(tcXmlfile))
				{
					loLdcommon.gcErrormessage = "XML File Name Not Provided!";
					if (loLdcommon.gcConn.State == ConnectionState.Open)
						loLdcommon.gcConn.Close();
					return null;
				}

				if (!File.Exists(tcXmlfile))
				{
					loLdcommon.gcErrormessage = "XML File " + tcXmlfile + " NOT FOUND!";
					if (loLdcommon.gcConn.State == ConnectionState.Open)
						loLdcommon.gcConn.Close();
					return null;
				}

				loDatatable = new DataTable();
				// ReadXml infers the schema from the file. Every column named below must exist, or
				// the DataRow indexer throws ArgumentException, which ends in the catch with a
				// null result.
				loDatatable.ReadXml(tcXmlfile);

				// Each batch is a set of parallel lists, where index k across all lists in the
				// batch is one bound row. Every branch below adds to every list of its batch, so
				// the counts stay equal to the ArrayBindCount used later. The mass batch is loDpid
				// through loConsecutive. The payout batch is the loPayout* lists plus loPassflag.
				// The group batch is the loGroup* lists.
				List<string> loDpid = new List<string>(), loClientid = new List<string>();
				List<long> loHostseqno = new List<long>(), loTransferorderno = new List<long>(), loSequenceno = new List<long>();
				List<string> loDpseqno = new List<string>(), loTostockexchangecode = new List<string>(), loBranchcode = new List<string>(), loRefrequestid = new List<string>(), loReforderno = new List<string>(), loRemarks = new List<string>();
				List<double> loDebitquantity = new List<double>(), loCreditquantity = new List<double>();
				List<string> loSecuritysource = new List<string>(), loSecuritytarget = new List<string>(), loPayoutrequestid = new List<string>(), loPayoutapporderno = new List<string>(), loPayoutisinno = new List<string>();
				List<int> loConsecutive = new List<int>();
				List<string> loGroupdpid = new List<string>(), loGroupclientid = new List<string>();
				List<long> loGrouphostseqno = new List<long>();
				List<string> loPayoutdpid = new List<string>(), loPayoutclientid = new List<string>();
				List<long> loPayouthostseqno = new List<long>();
				List<string> loPayoutbranchcode = new List<string>(), loPayoutdpseqno = new List<string>(), loPayoutexchangecode = new List<string>();
				List<double> loPayoutquantity = new List<double>();
				List<string> loPassflag = new List<string>();

				lcProcessby = "ERP";
				// One parameter object per bind name is shared by all statements below. Each
				// statement reassigns the Value of each parameter it uses and re-adds it after
				// Parameters.Clear.
				OracleParameter loParamtransferorderno = new OracleParameter("transferorderno", OracleDbType.Int64);
				OracleParameter loParamsequenceno = new OracleParameter("sequenceno", OracleDbType.Int64);
				OracleParameter loParamdpid = new OracleParameter("dpid", OracleDbType.Char);
				OracleParameter loParamclientid = new OracleParameter("clientid", OracleDbType.Char);
				OracleParameter loParamhostseqno = new OracleParameter("hostseqno", OracleDbType.Int32);
				OracleParameter loParamdpseqno = new OracleParameter("dpseqno", OracleDbType.Char);
				OracleParameter loParamtostockexchangecode = new OracleParameter("tostockexchangecode", OracleDbType.Char);
				OracleParameter loParambranchcode = new OracleParameter("branchcode", OracleDbType.Char);
				OracleParameter loParamrequestid = new OracleParameter("requestid", OracleDbType.Char);
				OracleParameter loParamerpapporderno = new OracleParameter("erpapporderno", OracleDbType.Char);
				OracleParameter loParamrefrequestid = new OracleParameter("refrequestid", OracleDbType.Char);
				OracleParameter loParamreforderno = new OracleParameter("reforderno", OracleDbType.Char);
				OracleParameter loParamremarks = new OracleParameter("remarks", OracleDbType.Char);
				OracleParameter loParamdebitquantity = new OracleParameter("debitquantity", OracleDbType.Double);
				OracleParameter loParamcreditquantity = new OracleParameter("creditquantity", OracleDbType.Double);
				OracleParameter loParamsecuritytarget = new OracleParameter("securitytarget", OracleDbType.Char);
				OracleParameter loParamsecuritysource = new OracleParameter("securitysource", OracleDbType.Char);
				OracleParameter loParamconsecutive = new OracleParameter("consecutive", OracleDbType.Int32);
				OracleParameter loParampassflag = new OracleParameter("passflag", OracleDbType.Char);
				OracleParameter loParamfirmno = new OracleParameter("firmno", OracleDbType.Varchar2);
				// The firm number is the same for every row; it is repeated into an array of the
				// needed length before each execute.
				lcFirmnumber = Convert.ToString(loLdcommon.gcFirmnumber);

				lcStockexchangecodeshort = string.Empty;
				lcStockexchangecode = string.Empty;
				lcDpid = string.Empty;
				lcClientid = string.Empty;
				lnErplotid = 0;
				for (int i = 0; i <= loDatatable.Rows.Count - 1; i++)
				{
					// The short exchange code is looked up again only when the raw
					// stockexchangecode differs from the previous row's. Rows sorted by exchange
					// therefore need one lookup per run of rows, and the value carries over to
					// later rows until the code changes.
					if (!lcStockexchangecode.Equals(Convert.ToString(loDatatable.Rows[i]["stockexchangecode"])))
					{
						lcStockexchangecodeshort = loLdcommon.getStockexchangecode(Convert.ToString(loDatatable.Rows[i]["stockexchangecode"]).Trim());
						lcStockexchangecode = Convert.ToString(loDatatable.Rows[i]["stockexchangecode"]);
					}

					// A new group entry is added only when dpid, beneficiary id or lot id differs
					// from the previous row. For example, keys (A,1,5),(A,1,5),(B,2,5) give two
					// group entries. Input not sorted by these keys can produce the same
					// combination more than once.
					if (Convert.ToString(loDatatable.Rows[i]["dpid"]) != lcDpid || Convert.ToString(loDatatable.Rows[i]["benficiaryid"]) != lcClientid || Convert.ToInt32(loDatatable.Rows[i]["erplotid"]) != lnErplotid)
					{
						loGroupdpid.Add(Convert.ToString(loDatatable.Rows[i]["dpid"]));
						loGroupclientid.Add(Convert.ToString(loDatatable.Rows[i]["benficiaryid"]));
						loGrouphostseqno.Add(Convert.ToInt32(loDatatable.Rows[i]["erplotid"]));
						lcDpid = Convert.ToString(loDatatable.Rows[i]["dpid"]);
						lcClientid = Convert.ToString(loDatatable.Rows[i]["benficiaryid"]);
						lnErplotid = Convert.ToInt32(loDatatable.Rows[i]["erplotid"]);
					}

					// The payout batch only looks at rows with a positive net or approved quantity
					// and a branch code that has a non-whitespace character.
					if (Convert.ToDouble(loDatatable.Rows[i]["netquantity"]) > 0 || Convert.ToDouble(loDatatable.Rows[i]["approvedquantity"]) > 0)
					{
						if (!string.IsNullOrEmpty(Convert.ToString(loDatatable.Rows[i]["branchcode"])))
						{
							if (!string.IsNullOrWhiteSpace(Convert.ToString(loDatatable.Rows[i]["branchcode"])))
							{
								// Full-quantity entry: it needs a positive netquantity, a
								// requestid and an erpapporderno. passtype "D" maps to "Pass", and
								// any other value maps to "Hold".
								if (Convert.ToDouble(loDatatable.Rows[i]["netquantity"]) > 0)
								{
									if (!string.IsNullOrEmpty(Convert.ToString(loDatatable.Rows[i]["requestid"])))
									{
										if (!string.IsNullOrEmpty(Convert.ToString(loDatatable.Rows[i]["erpapporderno"])))
										{
											if (!string.IsNullOrEmpty(Convert.ToString(loDatatable.Rows[i]["branchcode"])))
											{
												if (!string.IsNullOrWhiteSpace(Convert.ToString(loDatatable.Rows[i]["branchcode"])))
												{
													loPayoutdpid.Add(Convert.ToString(loDatatable.Rows[i]["dpid"]));
													loPayoutclientid.Add(Convert.ToString(loDatatable.Rows[i]["benficiaryid"]));
													loPayouthostseqno.Add(Convert.ToInt32(loDatatable.Rows[i]["erplotid"]));
													loPayoutexchangecode.Add(Convert.ToString(loDatatable.Rows[i]["exchangecode"]));
													loPayoutdpseqno.Add(Convert.ToString(loDatatable.Rows[i]["dpseqno"]));
													loPayoutbranchcode.Add(Convert.ToString(loDatatable.Rows[i]["branchcode"]));
													loPayoutquantity.Add(Convert.ToDouble(loDatatable.Rows[i]["netquantity"]));
													loPayoutrequestid.Add(Convert.ToString(loDatatable.Rows[i]["requestid"]));
													loPayoutapporderno.Add(Convert.ToString(loDatatable.Rows[i]["erpapporderno"]));
													loPayoutisinno.Add(Convert.ToString(loDatatable.Rows[i]["isinno"]));
													if (Convert.ToString(loDatatable.Rows[i]["passtype"]) == "D")
														loPassflag.Add("Pass");
													else
														loPassflag.Add("Hold");
												}
											}
										}
									}
								}

								// Balance entry: its quantity is approved minus net, and it also
								// needs the destination beneficiary and dp ids. It takes its ISIN
								// and request/order numbers from the newisinno and bal* columns.
								// For example, approved 100 and net 60 add a 60 entry (from the
								// block above, if it qualifies) and a 40 entry flagged "NoPass".
								// Net 0 and approved 50 add only the 50 entry.
								if (Convert.ToDouble(loDatatable.Rows[i]["approvedquantity"]) - Convert.ToDouble(loDatatable.Rows[i]["netquantity"]) > 0)
								{
									if (!string.IsNullOrEmpty(Convert.ToString(loDatatable.Rows[i]["destbenficiaryid"])))
									{
										if (!string.IsNullOrEmpty(Convert.ToString(loDatatable.Rows[i]["destdpid"])))
										{
											loPayoutdpid.Add(Convert.ToString(loDatatable.Rows[i]["dpid"]));
											loPayoutclientid.Add(Convert.ToString(loDatatable.Rows[i]["benficiaryid"]));
											loPayouthostseqno.Add(Convert.ToInt32(loDatatable.Rows[i]["erplotid"]));
											loPayoutexchangecode.Add(Convert.ToString(loDatatable.Rows[i]["exchangecode"]));
											loPayoutdpseqno.Add(Convert.ToString(loDatatable.Rows[i]["dpseqno"]));
											loPayoutbranchcode.Add(Convert.ToString(loDatatable.Rows[i]["branchcode"]));
											loPayoutquantity.Add(Convert.ToDouble(loDatatable.Rows[i]["approvedquantity"]) - Convert.ToDouble(loDatatable.Rows[i]["netquantity"]));
											loPayoutrequestid.Add(Convert.ToString(loDatatable.Rows[i]["balrequestid"]));
											loPayoutapporderno.Add(Convert.ToString(loDatatable.Rows[i]["balerpapporderno"]));
											loPayoutisinno.Add(Convert.ToString(loDatatable.Rows[i]["newisinno"]));
											loPassflag.Add("NoPass");
										}
									}
								}
							}
						}
					}

					// This gate is the same one that guards the mass insert. Each qualifying case
					// adds two rows that share one transfer order number and have their own
					// sequence numbers: a debit row, then a credit row.
					if ((tnPassdematEntries == 1 && tnNewformat == 0))
					{
						DataTable loTempdata = new DataTable();
						if (Convert.ToDouble(loDatatable.Rows[i]["netquantity"]) > 0)
						{
							if (!string.IsNullOrEmpty(Convert.ToString(loDatatable.Rows[i]["requestid"])))
							{
								if (!string.IsNullOrEmpty(Convert.ToString(loDatatable.Rows[i]["erpapporderno"])))
								{
									if (!string.IsNullOrEmpty(Convert.ToString(loDatatable.Rows[i]["branchcode"])))
									{
										if (!string.IsNullOrWhiteSpace(Convert.ToString(loDatatable.Rows[i]["branchcode"])))
										{
											// Sequence values are drawn on the open connection
											// before the transaction begins, one query per row.
											// Oracle does not give sequence values back on
											// rollback, so a later failure leaves gaps in both
											// sequences.
											loTempdata = new DataTable();
											lcSql = "select seq_rights_payout_orderno.nextval transferorderno, seq_rights_payout_seqno.nextval sequenceno from dual";
											loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
											loLdcommon.moDataadapter.Fill(loTempdata);
											// The debit row uses the short code from
											// getStockexchangecode, while its credit partner uses
											// the row's own exchangecode column.
											loTostockexchangecode.Add(lcStockexchangecodeshort);
											loDpid.Add(Convert.ToString(loDatatable.Rows[i]["dpid"]));
											loClientid.Add(Convert.ToString(loDatatable.Rows[i]["benficiaryid"]));
											loHostseqno.Add(Convert.ToInt32(loDatatable.Rows[i]["erplotid"]));
											loDpseqno.Add(Convert.ToString(loDatatable.Rows[i]["dpseqno"]));
											loBranchcode.Add(Convert.ToString(loDatatable.Rows[i]["branchcode"]));
											loRemarks.Add(Convert.ToString(loDatatable.Rows[i]["remarks"]));
											loTransferorderno.Add(Convert.ToInt64(loTempdata.Rows[0]["transferorderno"]));
											loSequenceno.Add(Convert.ToInt64(loTempdata.Rows[0]["sequenceno"]));
											loDebitquantity.Add(Convert.ToDouble(loDatatable.Rows[i]["netquantity"]));
											loCreditquantity.Add(0d);
											loSecuritysource.Add(Convert.ToString(loDatatable.Rows[i]["isinno"]));
											loSecuritytarget.Add(Convert.ToString(loDatatable.Rows[i]["isinno"]));
											// The debit row has the literal "NoPass" in both lodge
											// fields and consecutive 0. The credit row carries the
											// real requestid, erpapporderno and consecutiveno.
											loRefrequestid.Add("NoPass");
											loReforderno.Add("NoPass");
											loConsecutive.Add(0);
											// The transfer order number is kept so that the credit
											// row pairs with the debit row. The next query draws
											// only a new sequence number. For example, with net 60
											// this gives (T, S1, debit 60, credit 0) and then (T,
											// S2, debit 0, credit 60).
											long lnTransferorderno = Convert.ToInt64(loTempdata.Rows[0]["transferorderno"]);
											loTempdata = new DataTable();
											lcSql = "select seq_rights_payout_seqno.nextval sequenceno from dual";
											loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
											loLdcommon.moDataadapter.Fill(loTempdata);
											loTostockexchangecode.Add(Convert.ToString(loDatatable.Rows[i]["exchangecode"]));
											loDpid.Add(Convert.ToString(loDatatable.Rows[i]["dpid"]));
											loClientid.Add(Convert.ToString(loDatatable.Rows[i]["benficiaryid"]));
											loHostseqno.Add(Convert.ToInt32(loDatatable.Rows[i]["erplotid"]));
											loDpseqno.Add(Convert.ToString(loDatatable.Rows[i]["dpseqno"]));
											loBranchcode.Add(Convert.ToString(loDatatable.Rows[i]["branchcode"]));
											loRemarks.Add(Convert.ToString(loDatatable.Rows[i]["remarks"]));
											loTransferorderno.Add(lnTransferorderno);
											loSequenceno.Add(Convert.ToInt64(loTempdata.Rows[0]["sequenceno"]));
											loDebitquantity.Add(0d);
											loCreditquantity.Add(Convert.ToDouble(loDatatable.Rows[i]["netquantity"]));
											loSecuritysource.Add(Convert.ToString(loDatatable.Rows[i]["isinno"]));
											loSecuritytarget.Add(Convert.ToString(loDatatable.Rows[i]["isinno"]));
											loRefrequestid.Add(Convert.ToString(loDatatable.Rows[i]["requestid"]));
											loReforderno.Add(Convert.ToString(loDatatable.Rows[i]["erpapporderno"]));
											loConsecutive.Add(Convert.ToInt32(loDatatable.Rows[i]["consecutiveno"]));
										}
									}
								}
							}
						}

						// Balance pair: it has the same shape as the full-quantity pair, but the
						// amount is approved minus net and the ISIN is newisinno. In the credit
						// row, destbenficiaryid and destdpid go into the lodge fields. Unlike the
						// payout balance entry, this one also requires a non-blank branch code,
						// checked here.
						if (Convert.ToDouble(loDatatable.Rows[i]["approvedquantity"]) - Convert.ToDouble(loDatatable.Rows[i]["netquantity"]) > 0)
						{
							if (!string.IsNullOrEmpty(Convert.ToString(loDatatable.Rows[i]["destbenficiaryid"])))
							{
								if (!string.IsNullOrEmpty(Convert.ToString(loDatatable.Rows[i]["destdpid"])))
								{
									if (!string.IsNullOrEmpty(Convert.ToString(loDatatable.Rows[i]["branchcode"])))
									{
										if (!string.IsNullOrWhiteSpace(Convert.ToString(loDatatable.Rows[i]["branchcode"])))
										{
											loTempdata = new DataTable();
											lcSql = "select seq_rights_payout_orderno.nextval transferorderno, seq_rights_payout_seqno.nextval sequenceno from dual";
											loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
											loLdcommon.moDataadapter.Fill(loTempdata);
											loTostockexchangecode.Add(lcStockexchangecodeshort);
											loDpid.Add(Convert.ToString(loDatatable.Rows[i]["dpid"]));
											loClientid.Add(Convert.ToString(loDatatable.Rows[i]["benficiaryid"]));
											loHostseqno.Add(Convert.ToInt32(loDatatable.Rows[i]["erplotid"]));
											loDpseqno.Add(Convert.ToString(loDatatable.Rows[i]["dpseqno"]));
											loBranchcode.Add(Convert.ToString(loDatatable.Rows[i]["branchcode"]));
											loRemarks.Add(Convert.ToString(loDatatable.Rows[i]["remarks"]));
											loTransferorderno.Add(Convert.ToInt64(loTempdata.Rows[0]["transferorderno"]));
											loSequenceno.Add(Convert.ToInt64(loTempdata.Rows[0]["sequenceno"]));
											loDebitquantity.Add(Convert.ToDouble(loDatatable.Rows[i]["approvedquantity"]) - Convert.ToDouble(loDatatable.Rows[i]["netquantity"]));
											loCreditquantity.Add(0d);
											loSecuritysource.Add(Convert.ToString(loDatatable.Rows[i]["newisinno"]));
											loSecuritytarget.Add(Convert.ToString(loDatatable.Rows[i]["newisinno"]));
											loRefrequestid.Add("NoPass");
											loReforderno.Add("NoPass");
											loConsecutive.Add(0);
											long lnTransferorderno = Convert.ToInt64(loTempdata.Rows[0]["transferorderno"]);
											loTempdata = new DataTable();
											lcSql = "select seq_rights_payout_seqno.nextval sequenceno from dual";
											loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
											loLdcommon.moDataadapter.Fill(loTempdata);
											loTostockexchangecode.Add(Convert.ToString(loDatatable.Rows[i]["exchangecode"]));
											loDpid.Add(Convert.ToString(loDatatable.Rows[i]["dpid"]));
											loClientid.Add(Convert.ToString(loDatatable.Rows[i]["benficiaryid"]));
											loHostseqno.Add(Convert.ToInt32(loDatatable.Rows[i]["erplotid"]));
											loDpseqno.Add(Convert.ToString(loDatatable.Rows[i]["dpseqno"]));
											loBranchcode.Add(Convert.ToString(loDatatable.Rows[i]["branchcode"]));
											loRemarks.Add(Convert.ToString(loDatatable.Rows[i]["remarks"]));
											loTransferorderno.Add(lnTransferorderno);
											loSequenceno.Add(Convert.ToInt64(loTempdata.Rows[0]["sequenceno"]));
											loDebitquantity.Add(0d);
											loCreditquantity.Add(Convert.ToDouble(loDatatable.Rows[i]["approvedquantity"]) - Convert.ToDouble(loDatatable.Rows[i]["netquantity"]));
											loSecuritysource.Add(Convert.ToString(loDatatable.Rows[i]["newisinno"]));
											loSecuritytarget.Add(Convert.ToString(loDatatable.Rows[i]["newisinno"]));
											loRefrequestid.Add(Convert.ToString(loDatatable.Rows[i]["destbenficiaryid"]));
											loReforderno.Add(Convert.ToString(loDatatable.Rows[i]["destdpid"]));
											loConsecutive.Add(Convert.ToInt32(loDatatable.Rows[i]["consecutiveno"]));
										}
									}
								}
							}
						}

						// The temporary table is disposed once per input row, whatever branch ran.
						// The adapter stored in moDataadapter is replaced by each query and
						// disposed only in the finally.
						loTempdata?.Dispose();
						loTempdata = null;
					}
				}

				// The transaction starts only after every row has been read and every sequence
				// value drawn. The writes below then commit or roll back together.
				loTransaction = loLdcommon.gcConn.BeginTransaction();
				olecmd.Transaction = loTransaction;

				// With no mass and no payout entries, nothing is written, an empty transaction is
				// committed, and "Success" is still returned. If only one of the two batches has
				// rows, the statements for the other batch still run with their array counts.
				if (loTostockexchangecode.Count > 0 || loPayoutdpid.Count > 0)
				{
					// Sets status 'R' for each distinct group combination collected above. With
					// array binding, one ExecuteNonQuery runs the statement once per array
					// element.
					lcSql = "update rpa_benright_dtls set rpa_estatus='R' where rpa_firm_no = :firmno and rpa_exdpid=:dpid and rpa_excltcode=:clientid";
					lcSql = lcSql + " and requestseqno=:hostseqno";
					olecmd.CommandType = CommandType.Text;
					olecmd.CommandText = lcSql;
					olecmd.BindByName = true;
					// ArrayBindCount must match the length of every array bound to the command;
					// the firm number array is built to that same count.
					olecmd.ArrayBindCount = loGroupdpid.Count;
					// Clear is needed because the shared parameter objects are still attached from
					// the previous statement. BindByName matches them by name, so the order in
					// which they are added does not matter.
					olecmd.Parameters.Clear();
					loParamdpid.Value = loGroupdpid.ToArray();
					loParamclientid.Value = loGroupclientid.ToArray();
					loParamhostseqno.Value = loGrouphostseqno.ToArray();
					loParamfirmno.Value = Enumerable.Repeat(lcFirmnumber, loGroupdpid.Count).ToArray();
					olecmd.Parameters.Add(loParamdpid);
					olecmd.Parameters.Add(loParamclientid);
					olecmd.Parameters.Add(loParamhostseqno);
					olecmd.Parameters.Add(loParamfirmno);
					olecmd.ExecuteNonQuery();

					if (tnPassdematEntries == 1 && tnNewformat == 0)
					{
						lcSql = string.Empty;
						// Inserts the debit/credit pairs. The source and target columns both get
						// the same ISIN. processby is the constant 'ERP', and createdon is the
						// server's sysdate.
						lcSql = "insert into tbl_rights_payoutpb_mass(firm_no,transfer_order_no,sequence_no,";
						lcSql = lcSql + "sdpid,sacctid,recid,dpseqno,exchangecode,branchcode,";
						lcSql = lcSql + "debitqty,creditqty,lodgeno,lodgebook,";
						lcSql = lcSql + "source,target,remarks,consecutive,";
						lcSql = lcSql + "tradedate,processby,";
						lcSql = lcSql + "transferdate,createdon)";
						lcSql = lcSql + " values(:firmno,:transferorderno,:sequenceno,:dpid,:clientid,:hostseqno,:dpseqno,:tostockexchangecode,:branchcode,";
						// The trade and transfer dates are written into the SQL text as dd-MM-yyyy
						// literals. The .NET format and the to_date mask must stay in step, or
						// Oracle will read day and month wrongly or reject the value.
						lcSql = lcSql + ":debitquantity,:creditquantity,:refrequestid,:reforderno,:securitysource,:securitytarget,:remarks,:consecutive,to_date('" + tdTransactiondate.ToString("dd-MM-yyyy") + "','dd-mm-yyyy'),";
						lcSql = lcSql + "'" + lcProcessby + "',";
						lcSql = lcSql + "to_date('" + tdTransferdate.ToString("dd-MM-yyyy") + "','dd-mm-yyyy'),";
						lcSql = lcSql + "sysdate)";
						olecmd.CommandText = lcSql;
						olecmd.BindByName = true;
						olecmd.ArrayBindCount = loDpid.Count;
						olecmd.Parameters.Clear();
						loParamdpid.Value = loDpid.ToArray();
						loParamclientid.Value = loClientid.ToArray();
						loParamhostseqno.Value = loHostseqno.ToArray();
						loParamtransferorderno.Value = loTransferorderno.ToArray();
						loParamsequenceno.Value = loSequenceno.ToArray();
						loParamdpseqno.Value = loDpseqno.ToArray();
						loParamtostockexchangecode.Value = loTostockexchangecode.ToArray();
						loParambranchcode.Value = loBranchcode.ToArray();
						loParamdebitquantity.Value = loDebitquantity.ToArray();
						loParamcreditquantity.Value = loCreditquantity.ToArray();
						loParamrefrequestid.Value = loRefrequestid.ToArray();
						loParamreforderno.Value = loReforderno.ToArray();
						loParamsecuritysource.Value = loSecuritysource.ToArray();
						loParamsecuritytarget.Value = loSecuritytarget.ToArray();
						loParamremarks.Value = loRemarks.ToArray();
						loParamconsecutive.Value = loConsecutive.ToArray();
						loParamfirmno.Value = Enumerable.Repeat(lcFirmnumber, loDpid.Count).ToArray();
						olecmd.Parameters.Add(loParamdpid);
						olecmd.Parameters.Add(loParamclientid);
						olecmd.Parameters.Add(loParamhostseqno);
						olecmd.Parameters.Add(loParamtransferorderno);
						olecmd.Parameters.Add(loParamsequenceno);
						olecmd.Parameters.Add(loParamdpseqno);
						olecmd.Parameters.Add(loParamtostockexchangecode);
						olecmd.Parameters.Add(loParambranchcode);
						olecmd.Parameters.Add(loParamdebitquantity);
						olecmd.Parameters.Add(loParamcreditquantity);
						olecmd.Parameters.Add(loParamrefrequestid);
						olecmd.Parameters.Add(loParamreforderno);
						olecmd.Parameters.Add(loParamsecuritysource);
						olecmd.Parameters.Add(loParamsecuritytarget);
						olecmd.Parameters.Add(loParamremarks);
						olecmd.Parameters.Add(loParamconsecutive);
						olecmd.Parameters.Add(loParamfirmno);
						olecmd.ExecuteNonQuery();
					}

					// Writes one rpa_benright_dtls row per payout entry. The creditquantity column
					// is filled from the shared :debitquantity parameter, which here holds the
					// payout quantity, and the exchange column gets the row's own exchangecode.
					lcSql = "insert into rpa_benright_dtls(rpa_firm_no,rpa_exdpid,rpa_excltcode,requestseqno,";
					lcSql = lcSql + "rpa_requestid,rpa_apporderno,";
					lcSql = lcSql + "rpa_branchcode,rpa_dpseqno,rpa_tostock_exchange,creditquantity";
					lcSql = lcSql + ",rpa_createdon)";
					lcSql = lcSql + " values(:firmno,:dpid,:clientid,:hostseqno,:requestid,:erpapporderno,";
					lcSql = lcSql + ":branchcode,:dpseqno,:tostockexchangecode,:debitquantity,sysdate)";
					olecmd.CommandText = lcSql;
					olecmd.BindByName = true;
					// This and the next two statements bind the same payout lists, so all three
					// run once for each payout entry, in the same order.
					olecmd.ArrayBindCount = loPayoutdpid.Count;
					olecmd.Parameters.Clear();
					loParamdpid.Value = loPayoutdpid.ToArray();
					loParamclientid.Value = loPayoutclientid.ToArray();
					loParamhostseqno.Value = loPayouthostseqno.ToArray();
					loParamrequestid.Value = loPayoutrequestid.ToArray();
					loParamerpapporderno.Value = loPayoutapporderno.ToArray();
					loParambranchcode.Value = loPayoutbranchcode.ToArray();
					loParamdpseqno.Value = loPayoutdpseqno.ToArray();
					loParamtostockexchangecode.Value = loPayoutexchangecode.ToArray();
					loParamdebitquantity.Value = loPayoutquantity.ToArray();
					loParamfirmno.Value = Enumerable.Repeat(lcFirmnumber, loPayoutdpid.Count).ToArray();
					olecmd.Parameters.Add(loParamdpid);
					olecmd.Parameters.Add(loParamclientid);
					olecmd.Parameters.Add(loParamhostseqno);
					olecmd.Parameters.Add(loParamrequestid);
					olecmd.Parameters.Add(loParamerpapporderno);
					olecmd.Parameters.Add(loParambranchcode);
					olecmd.Parameters.Add(loParamdpseqno);
					olecmd.Parameters.Add(loParamtostockexchangecode);
					olecmd.Parameters.Add(loParamdebitquantity);
					olecmd.Parameters.Add(loParamfirmno);
					olecmd.ExecuteNonQuery();

					// Marks tradeflag 'E' for each payout entry. When one input row produced both
					// a full and a balance entry, the same key is updated twice with the same
					// value.
					lcSql = "update tbl_usedirectbenificiaryright_dtls set tradeflag='E' where firm_no = :firmno and dpid=:dpid and acctid=:clientid";
					lcSql = lcSql + " and seqnumber=:hostseqno";
					olecmd.CommandText = lcSql;
					olecmd.BindByName = true;
					olecmd.ArrayBindCount = loPayoutdpid.Count;
					olecmd.Parameters.Clear();
					loParamdpid.Value = loPayoutdpid.ToArray();
					loParamclientid.Value = loPayoutclientid.ToArray();
					loParamhostseqno.Value = loPayouthostseqno.ToArray();
					loParamfirmno.Value = Enumerable.Repeat(lcFirmnumber, loPayoutdpid.Count).ToArray();
					olecmd.Parameters.Add(loParamdpid);
					olecmd.Parameters.Add(loParamclientid);
					olecmd.Parameters.Add(loParamhostseqno);
					olecmd.Parameters.Add(loParamfirmno);
					olecmd.ExecuteNonQuery();

					lcSql = string.Empty;
					// Logs each payout entry. The securitytarget parameter carries the payout ISIN
					// (isinno or newisinno), and passflag is "Pass", "Hold" or "NoPass" as set
					// during the row loop.
					lcSql = "insert into tbl_directpayout_dtls(firm_no,dpid,clientid,hostseqno,";
					lcSql = lcSql + "requestid,erpapporderno,";
					lcSql = lcSql + "dpseqno,quantity,isinno,stockexchangecode,passflag";
					lcSql = lcSql + ",createdon)";
					lcSql = lcSql + " values(:firmno,:dpid,:clientid,:hostseqno,:requestid,:erpapporderno,";
					lcSql = lcSql + ":dpseqno,:debitquantity,:securitytarget,:tostockexchangecode,:passflag,sysdate)";
					olecmd.CommandText = lcSql;
					olecmd.BindByName = true;
					olecmd.ArrayBindCount = loPayoutdpid.Count;
					olecmd.Parameters.Clear();
					loParamdpid.Value = loPayoutdpid.ToArray();
					loParamclientid.Value = loPayoutclientid.ToArray();
					loParamhostseqno.Value = loPayouthostseqno.ToArray();
					loParamrequestid.Value = loPayoutrequestid.ToArray();
					loParamerpapporderno.Value = loPayoutapporderno.ToArray();
					loParamdpseqno.Value = loPayoutdpseqno.ToArray();
					loParamtostockexchangecode.Value = loPayoutexchangecode.ToArray();
					loParamdebitquantity.Value = loPayoutquantity.ToArray();
					loParamsecuritytarget.Value = loPayoutisinno.ToArray();
					loParampassflag.Value = loPassflag.ToArray();
					loParamfirmno.Value = Enumerable.Repeat(lcFirmnumber, loPayoutdpid.Count).ToArray();
					olecmd.Parameters.Add(loParamdpid);
					olecmd.Parameters.Add(loParamclientid);
					olecmd.Parameters.Add(loParamhostseqno);
					olecmd.Parameters.Add(loParamrequestid);
					olecmd.Parameters.Add(loParamerpapporderno);
					olecmd.Parameters.Add(loParamdpseqno);
					olecmd.Parameters.Add(loParamdebitquantity);
					olecmd.Parameters.Add(loParamsecuritytarget);
					olecmd.Parameters.Add(loParamtostockexchangecode);
					olecmd.Parameters.Add(loParampassflag);
					olecmd.Parameters.Add(loParamfirmno);
					olecmd.ExecuteNonQuery();
				}

				// Commit comes before Close; closing first would leave the transaction without a
				// connection.
				if (loTransaction != null)
					loTransaction.Commit();
				if (loLdcommon.gcConn.State == ConnectionState.Open)
					loLdcommon.gcConn.Close();
				// This cleanup only releases local references and does not change what was
				// written. Disposed objects are set to null, so the matching ?. calls in the
				// finally do nothing for them.
				lcSql = null;
				loDatatable?.Dispose();
				loDatatable = null;
				loTransaction?.Dispose();
				loTransaction = null;
				olecmd?.Parameters?.Clear();
				olecmd?.Dispose();
				olecmd = null;
				loDpid?.Clear();
				loClientid?.Clear();
				loHostseqno?.Clear();
				loTransferorderno?.Clear();
				loSequenceno?.Clear();
				loDpseqno?.Clear();
				loTostockexchangecode?.Clear();
				loBranchcode?.Clear();
				loRefrequestid?.Clear();
				loReforderno?.Clear();
				loRemarks?.Clear();
				loDebitquantity?.Clear();
				loCreditquantity?.Clear();
				loSecuritysource?.Clear();
				loSecuritytarget?.Clear();
				loPayoutrequestid?.Clear();
				loPayoutapporderno?.Clear();
				loPayoutisinno?.Clear();
				loConsecutive?.Clear();
				loPayoutdpid?.Clear();
				loPayoutclientid?.Clear();
				loPayouthostseqno?.Clear();
				loPayoutbranchcode?.Clear();
				loPayoutdpseqno?.Clear();
				loPayoutexchangecode?.Clear();
				loPayoutquantity?.Clear();
				loDpid = null;
				loClientid = null;
				loHostseqno = null;
				loTransferorderno = null;
				loSequenceno = null;
				loDpseqno = null;
				loTostockexchangecode = null;
				loBranchcode = null;
				loRefrequestid = null;
				loReforderno = null;
				loRemarks = null;
				loDebitquantity = null;
				loCreditquantity = null;
				loSecuritysource = null;
				loSecuritytarget = null;
				loPayoutrequestid = null;
				loPayoutapporderno = null;
				loPayoutisinno = null;
				loConsecutive = null;
				loPayoutdpid = null;
				loPayoutclientid = null;
				loPayouthostseqno = null;
				loPayoutbranchcode = null;
				loPayoutdpseqno = null;
				loPayoutexchangecode = null;
				loPayoutquantity = null;
				loParamtransferorderno?.Dispose();
				loParamsequenceno?.Dispose();
				loParamdpid?.Dispose();
				loParamclientid?.Dispose();
				loParamhostseqno?.Dispose();
				loParamdpseqno?.Dispose();
				loParamtostockexchangecode?.Dispose();
				loParambranchcode?.Dispose();
				loParamrequestid?.Dispose();
				loParamerpapporderno?.Dispose();
				loParamrefrequestid?.Dispose();
				loParamreforderno?.Dispose();
				loParamremarks?.Dispose();
				loParamdebitquantity?.Dispose();
				loParamcreditquantity?.Dispose();
				loParamsecuritytarget?.Dispose();
				loParamsecuritysource?.Dispose();
				loParamconsecutive?.Dispose();
				loParamfirmno?.Dispose();
				loParamtransferorderno = null;
				loParamsequenceno = null;
				loParamdpid = null;
				loParamclientid = null;
				loParamhostseqno = null;
				loParamdpseqno = null;
				loParamtostockexchangecode = null;
				loParambranchcode = null;
				loParamrequestid = null;
				loParamerpapporderno = null;
				loParamrefrequestid = null;
				loParamreforderno = null;
				loParamremarks = null;
				loParamdebitquantity = null;
				loParamcreditquantity = null;
				loParamsecuritytarget = null;
				loParamsecuritysource = null;
				loParamconsecutive = null;
				loParamfirmno = null;

				return "Success";
			}
			catch (Exception ex)
			{
				// Takes the number after the first "line " token in the stack trace, which is
				// present only when debug symbols are deployed; otherwise lnLine stays 0. The
				// Index > 0 test skips a match at the very start of the trace.
				int lnLine = 0;
				if (Regex.IsMatch(ex.StackTrace, @"line\s\d"))
				{
					if (Regex.Match(ex.StackTrace, @"line\s\d").Index > 0)
					{
						lnLine = Convert.ToInt32(Regex.Match(ex.StackTrace, @"line\s(\d+)").Groups[1].Value);
					}
				}

				// Wraps the error with this method's name and the parsed line, in the same text
				// that is passed to the error log below.
				loLdcommon.gcErrormessage = "Error: " + ex.Message + Environment.NewLine + "Method Name: " + MethodBase.GetCurrentMethod().Name + "  Line:" + lnLine.ToString();
				// loTransaction is null when the failure happened before BeginTransaction, for
				// example while reading the XML or drawing sequence values. In that case nothing
				// was written, and there is nothing to roll back.
				if (loTransaction != null)
				{
					if (loTransaction.Connection != null)
						loTransaction.Rollback();
				}

				// The connection is closed before WriteToErrorLog is called. The user id and login
				// IP address are joined into one argument.
				if (loLdcommon.gcConn.State == ConnectionState.Open)
					loLdcommon.gcConn.Close();
				loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, "");
				return null;
			}
			finally
			{
				// Runs after success, after the catch, and after any return inside the try. It
				// disposes the last data adapter and the connection, then clears both references
				// on loLdcommon, so gcConn is null once the method returns.
				loTransaction?.Dispose();
				olecmd?.Dispose();
				loLdcommon.moDataadapter?.Dispose();
				loLdcommon.moDataadapter = null;
				loLdcommon.gcConn.Dispose();
				loLdcommon.gcConn = null;
			}
		}
	}
}
