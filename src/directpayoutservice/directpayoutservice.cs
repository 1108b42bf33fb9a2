/*
 * Constants of the margin payout: its message texts, the column names of the margin-benefit XML,
 * the source values, and the risk columns. Proceed is ldmessage.SuccessCode itself, so a Ldcommon
 * helper that sets SuccessCode passes the callers' test.
 */
namespace directpayoutservice
{
    /// <summary>
    /// Messages of the margin payout service. Callers test gcErrormessage.Substring(0, 2) against Proceed.
    /// </summary>
    public static class Messages
    {
        public const string Proceed = Ldcommon.ldmessage.SuccessCode;
        public const string DBConnectionFailed = "Database connection failed";
        public const string LoggedInAccountOSisNot64BitAccount = "The logged in account's process is not 64 bit";
        public const string ClientNotFound = "Client not found";
        /// <summary>
        /// The text ends with ": " so that a file name can follow it, and plsexporttheexcel starts
        /// with ". " so that it can follow that name.
        /// </summary>
        public const string XMLFileNotFound = "XML file not found: ";
        public const string plsexporttheexcel = ". Please export the excel again.";
        public const string ClientcodenotfoundintheXMLFile = "Client code not found in the XML file";
        public const string ExceptionErrorMsg = "Error: ";
    }

    /// <summary>
    /// Column names of the margin-benefit XML.
    /// </summary>
    public static class MgrnUtil
    {
        /// <summary>
        /// These names match the columns that Callingscreen.Marginbenefitxml writes, including the
        /// capital A of Availableqty.
        /// </summary>
        public const string Clientcode = "client_code";
        public const string Assignedqty = "assigned_qty";
        public const string Availableqty = "Availableqty";
        public const string Rate = "rate";
        public const string Sharesoughttopurchase = "share_sought_to_purchase";
        public const string Amount = "amount";
        public const string Amountforeign = "amount_foreign";
        public const string Sourcevb = "source";
        public const string Marginlotsize = "margin_lot_size";
    }

    public static class ChargeNameCondition
    {
        /// <summary>
        /// This is the column name "currency" in the margin-benefit XML, not a currency value.
        /// </summary>
        public const string Indiancurrencyvarname = "currency";
    }

    public static class ComUtil
    {
        /// <summary>
        /// CLIENT and ROM are the values found in the sample XML's source column.
        /// </summary>
        public const string Client = "CLIENT";
        public const string Rom = "ROM";
        public const string Rfc = "RFC";
        public const string Line = ":line ";
    }

    /// <summary>
    /// Columns of the risk rows that riskdetails.riskinfo returns.
    /// </summary>
    public static class ColUtil
    {
        public const string Clientdebitbalance = "clientdebitbalance";
        public const string Membershipmarginbalance = "membershipmarginbalance";
        public const string Sharerequired = "sharerequired";
    }
}
