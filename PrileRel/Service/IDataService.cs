/*
 * Declares the client's data operations in callback style. Most methods return nothing and report
 * through an Action whose second argument is the exception, if any, so callers read the outcome
 * there. A Mode argument, Offline by default, chooses how each call is served.
 */
using Newtonsoft.Json.Linq;
using PrileRel.Model;
using PrileRel.Utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PrileRel.Service
{
    public interface IDataService
    {
        /// <summary>
        /// The tests call this, and require no exception, before any other call.
        /// </summary>
        void InitializeLocalDatabaseAsync(Action<string, Exception> callback);

        void LoginAsync(Action<LoginRootObject, Exception> callback, Mode mode = Mode.Offline, string pin = "");

        void CashinAsync(Action<CashinRootObject, Exception> callback, Mode mode = Mode.Offline, decimal amount_in = 0.00m);

        void CashoutAsync(Action<CashinRootObject, Exception> callback, Mode mode = Mode.Offline);

        void DoLocalTransaction(Action<ProductSaleModel, Exception> callback, Mode mode = Mode.Offline, ProductSaleModel transaction = null);

        /// <summary>
        /// Unlike the others, this one also returns a Task&lt;bool&gt;, so a caller can await it
        /// while still getting the reply through the callback.
        /// </summary>
        Task<bool> DoTransactionAsyncTask(Action<JObject, Exception> callback, Mode mode = Mode.Offline, ProductSaleModel transaction = null);

        /// <summary>
        /// The tests list history in Standalone mode, passing a date made by ToShortDateString and
        /// expecting status "ok".
        /// </summary>
        void ShowTransactionsAsync(Action<ProductSaleRootObject, Exception> callback, Mode mode = Mode.Offline, string id = "", string date = "", bool all = false);

        void RefundAsync(Action<JObject, Exception> callback, Mode mode = Mode.Offline, ProductSaleDetailModel transaction = null);

        void VoidAsync(Action<JObject, Exception> callback, Mode mode = Mode.Offline, ProductSaleModel transaction = null, bool refund = false);

        /// <summary>
        /// Returns the sales directly, with no callback.
        /// </summary>
        IEnumerable<ProductSaleModel> GetLocalSalesByEmployeeAndCashin();

        void GetLocalDBSalesAsync(Action<IEnumerable<ProductSaleModel>, Exception> callback);

        void UpdatePrintersAsync(Action<bool, Exception> callback, List<PrinterModel> printers);

        void GetPrintersAsync(Action<IEnumerable<PrinterModel>, Exception> callback);

        void UpdaeLocalDBSaleAsync(Action<bool, Exception> callback, ProductSaleModel ticketSale);
    }
}
