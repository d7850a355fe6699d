/*
 * Holds the string tokens passed to the MVVM Light messenger so that senders and receivers address
 * the same channel; the transaction view model sends GenerateReceipt with the selected sale.
 */
namespace PrileRel.Client.Message
{
    public static class Events
    {
        public static string Login = "Login";
        public static string Logout = "Logout";

        public static string FetchEventTickets = "FetchEventTickets";

        public static string CashIn = "CashIn";
        public static string CashOut = "CashOut";
        public static string AddToCart = "AddToCart";
        public static string UpdateTotal = "UpdateTotal";
        public static string CalculatorKeyPressed = "CalculatorKeyPressed";
        public static string DoTransaction = "DoTransaction";
        public static string EmptyCart = "EmptyCart";

        public static string GenerateReceipt = "GenerateReceipt";
        

        public static string ShowTransactions = "ShowTransactions";
        public static string ShowMessage = "ShowMessage";
        /// <summary>
        /// Its value is "SyncRecords" rather than the field's name, and a receiver matches on the
        /// string, so it must register with this field or that exact text.
        /// </summary>
        public static string ShowTxView = "SyncRecords";
        public static string ShowSettingsView = "ShowSettingsView";
        public static string ShowSummaryView = "ShowSummaryView";
    }
}
