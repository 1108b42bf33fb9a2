using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;

namespace LdAddon
{
    /// <summary>
    /// Add-on helpers of the session; they use the session's open connection and leave it open.
    /// </summary>
    public class ldclasslibrary
    {
        // The settlemast rows of the company, with gcErrormessage set to the success code.
        public DataTable getSettlementmaster(int tnDatasessionid, int tnCompanyid, string tcSetttype, string tcSettno, int tnOption, DateTime tdTransactiondate, Ldcommon.ldclasslibrary loLdcommon)
        {
            DataTable loTable = loLdcommon.mpFilltable("select * from settlemast where companyid = :companyid", new OracleParameter("companyid", tnCompanyid));
            if (loTable != null)
                loLdcommon.gcErrormessage = Ldcommon.ldmessage.SuccessCode;
            return loTable;
        }
    }
}
