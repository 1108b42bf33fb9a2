/*
 * Builds one row of risk figures per client of a firm from a single grouped query on the client
 * margin and client ledger tables, run through the session helper's mpFilltable. Both public
 * methods hand the same four values to mpClientrisk, so for the same helper, firm, start date and
 * haircut they return the same rows. When the table is not null, the helper's gcErrormessage is
 * set to the success status; otherwise this code leaves it as it was.
 */
using System;
using System.Data;
using directpayoutservice;
using Oracle.ManagedDataAccess.Client;

namespace riskdetails
{
    /// <summary>
    /// Risk figures of the firm's clients, read from the client ledger and the client margin table.
    /// Each row: client_code, clientdebitbalance (debits less credits up to the start date),
    /// membershipmarginbalance (credits less debits less the margin the client must keep; a shortfall is negative),
    /// balfrompoa ("Y" where the balance is carried from a POA account) and sharerequired (the value of stock
    /// that covers the debit balance after the haircut). Both methods leave the connection open.
    /// </summary>
    public class riskinfo
    {
        /// <summary>
        /// The rows depend only on loLdcommon, tcFirmnumber, tdStartdate and tnHaircut; no other
        /// argument reaches the query.
        /// </summary>
        public DataTable MarginFundingriskfactor(string tcBackend, int tnDatasessionid, string tcDbfalias, double tnHaircut, DateTime tdStartdate, double tnlosspercentage, double tnProfitpercentage, int tnExcludevb, int tnAngleselection,
            DateTime tdCashpayindate, DateTime tdFopayindate, string tcMainstring, string tcSubstring, bool tlCategoryclient, int tnIgnorespan, int tnClearbalance, double tnOssalesper, int tnClearStocks, string tcFirmFilter, string tcExchangeFilter, string tcDatacriteria, string tcFirmnumber, int tnBalancemargin,
            int tnProductgroup, Ldcommon.ldclasslibrary loLdcommon, int tnLoginfirm, int tnFamilywise, int tnFuturereceipt, int tnExcludeSuspendedscrip, DateTime tdSpandate, int tnIgnorePoabenefitflag, int tnChargeInterest, int tnCreditInterest, DateTime tdIntstartdate, DateTime tdIntenddate,
            int tnExcludefo, int tnSetoff, string tcExchangecode, double tnChargeabove, int tnIncludemargin, int tnTransfermodeclearance, bool tlMarginbenefit, int tnIncludecommodity, int tnIncludecurrency, bool tlDetailed, string tcClientfilter,
            int tnIgnorecusaaccount, int tnAboveage, int tnIgnorePoavaluation, int tnDeducttodayqty, DateTime tdPoadate, int tnIgnoreCashVarmargin, int tnExcludeSebimtfledgerbalance, int tnFastmethod, int tnIgnoreFundedstocks, int tnIntradaymargin,
            int tnIncludecash, int tnIncludefoledger, int tnIncludecommodityledger, int tnIncludecurrencyledger, int tnInterestNetMethod, bool tlBenClientcode, int tnInterest5050mtf)
        {
            return mpClientrisk(loLdcommon, tcFirmnumber, tdStartdate, tnHaircut);
        }

        /// <summary>
        /// Its argument list differs from MarginFundingriskfactor's, but it likewise passes on only
        /// loLdcommon, tcFirmnumber, tdStartdate and tnHaircut.
        /// </summary>
        public DataTable RelMarginFundingriskfactor(string tcBackend, int tnDatasessionid, string tcDbfalias, double tnHaircut, DateTime tdStartdate, double tnlosspercentage, double tnProfitpercentage, int tnExcludevb, int tnAngleselection,
            DateTime tdCashpayindate, DateTime tdFopayindate, string tcMainstring, string tcSubstring, bool tlCategoryclient, int tnIgnorespan, int tnClearbalance, double tnOssalesper, int tnClearStocks, string tcFirmFilter, string tcExchangeFilter, string tcDatacriteria, string tcFirmnumber, int tnBalancemargin,
            int tnProductgroup, int tnClitypeusd, int tnProdtypeusd, int tnBdrcodeusd, int tnClicatusd, int tnChargeInterest, int tnCreditInterest, DateTime tdIntstartdate, DateTime tdIntenddate, int tnExcludefo, int tnSetoff, string tcExchangecode,
            double tnChargeabove, int tnIncludemargin, DateTime tdCommoditydate, string tcComFirmnumber, double tnSchemeper, Ldcommon.ldclasslibrary loLdcommon, int tnDelayedpaycharges, int tnDpcharges, DateTime tdDpstartdate, DateTime tdDpenddate,
            double tnBentopoolcharge, double tnIntercharge, double tnOffmarket, DateTime tdMarketdate, int tnInpercentage, int tnBothside, int tnPerscriponlyonce, string tcDematfilter, int tnExcludepoa, int tnFamilywise,
            int tnLoginfirm, bool tlMarginbenefit, int tnSpanchargecode, int tnFuturereceipt, DateTime tdSpandate, string tcClientfilter, int tnIgnorecusaaccount, int tnIgnorePoabenefitflag, int tnAboveage, int tnDeducttodayqty, DateTime tdPoadate, int tnIgnoreFundedstocks, int tnExcludeSebimtfledgerbalance, int tnFastmethod, int tnIntradaymargin)
        {
            return mpClientrisk(loLdcommon, tcFirmnumber, tdStartdate, tnHaircut);
        }

        // sharerequired = debit balance x 100 / (100 - haircut); gcErrormessage is Messages.Proceed on success.
        private static DataTable mpClientrisk(Ldcommon.ldclasslibrary loLdcommon, string tcFirmnumber, DateTime tdStartdate, double tnHaircut)
        {
            // The margin table leads a left join, so a client with no ledger entries up to the
            // start date still gets a row. Its sums are null and nvl turns them into 0, so
            // clientdebitbalance is 0 and membershipmarginbalance is minus marginrequired. The
            // date test sits in the join condition rather than the where clause for the same
            // reason. marginrequired and balfrompoa are in the group by so that they can be
            // selected next to the sums. greatest(...,0) keeps sharerequired at 0 for a client in
            // credit. For example, debits 1000, credits 200 and haircut 20 give 800 x 100 / 80 =
            // 1000.00.
            string lcSql = "select m.client_code, nvl(sum(l.debit), 0) - nvl(sum(l.credit), 0) clientdebitbalance,"
                + " nvl(sum(l.credit), 0) - nvl(sum(l.debit), 0) - m.marginrequired membershipmarginbalance, m.balfrompoa,"
                + " round(greatest(nvl(sum(l.debit), 0) - nvl(sum(l.credit), 0), 0) * 100 / (100 - :haircut), 2) sharerequired"
                + " from clientmargin m left join clientledger l on l.firmnumber = m.firmnumber and l.client_code = m.client_code"
                + " and l.vdate <= to_date('" + tdStartdate.ToString("dd-MM-yyyy") + "','dd-mm-yyyy')"
                + " where m.firmnumber = :firmnumber group by m.client_code, m.marginrequired, m.balfrompoa";
            // The start date is written into the text as a dd-MM-yyyy literal, which to_date reads
            // back with the same layout. The haircut, as a decimal, and the firm number go as
            // named parameters, whose names must match the :haircut and :firmnumber placeholders.
            DataTable loTable = loLdcommon.mpFilltable(lcSql, new OracleParameter("haircut", Convert.ToDecimal(tnHaircut)), new OracleParameter("firmnumber", tcFirmnumber));
            if (loTable != null)
                loLdcommon.gcErrormessage = Messages.Proceed;
            return loTable;
        }
    }
}
