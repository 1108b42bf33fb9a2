/*
 * Holds the fixed status and message texts of the business layer as constants, which callers
 * assign to or compare with a status field such as gcErrormessage.
 */
namespace Ldcommon
{
    /// <summary>
    /// Messages of the business layer. Callers test gcErrormessage.Substring(0, 2) against SuccessCode.
    /// </summary>
    public static class ldmessage
    {
        /// <summary>
        /// It is two characters long, so it matches the two-character prefix that callers take.
        /// None of the other texts here begins with "00".
        /// </summary>
        public const string SuccessCode = "00";
        public const string InvalidOperatingsystemorProgramsetting = "Please run this application in a 64 bit process";
        public const string OpenConnectionfailed = "Open connection failed";
        public const string NoSettlementMasterFoundforthegivenFilters = "No settlement master found for the given filters";
        public const string EffectivedateshouldbelessthanorequaltoFinupto = "Effective date should be less than or equal to Fin upto date";
        public const string FinuptoDateispreviousfinancialyear = "Fin upto date is outside the current financial year";
        public const string IgnoreAmountCannotbeNegative = "Ignore amount cannot be negative";
        public const string IgnorepoaamountnegativenotAllowed = "Ignore POA amount cannot be negative";
        public const string NoStockbutClearingBalancesareavallableforExecution = "No stock but clearing balances are available for execution";
        /// <summary>
        /// These three pieces end or begin with separators, so text joined after or between them
        /// reads as one line.
        /// </summary>
        public const string UNKNOWN_ERROR_RAISED = "Unknown error raised: ";
        public const string ERROR_NAME = "Method: ";
        public const string LINE_ROW_NO = " Line: ";
    }
}
