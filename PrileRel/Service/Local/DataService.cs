/*
 * Links the app's screens to two data sources. One is a local SQLite file, opened once through a
 * synchronous and once through an async sqlite-net connection. The other is a REST API reached
 * with RestSharp, using the URLs, IDs and bearer token held in AppSettings. Most public methods
 * are async void and report through a callback taking (result, exception), so callers cannot await
 * them and only learn of completion when the callback runs. The Mode argument picks the source:
 * API posts act only in Online mode, while local reads, refunds and voids act in any other mode.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PrileRel.Helpers;
using PrileRel.Interface;
using PrileRel.Model;
using PrileRel.Services.Local;
using PrileRel.Service.Remote;
using PrileRel.Utils;
using RestSharp;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PrileRel.Service.Local;

namespace PrileRel.Service
{
    public class DataService : IDataService
    {
        /// <summary>
        /// Async connection used by most local reads and writes. It stays null if the constructor
        /// fails, and each method then throws inside its own try block.
        /// </summary>
        private SQLiteAsyncConnection dbConnectionAsync;
        /// <summary>
        /// Synchronous connection to the same file. DoLocalTransaction, the sequence update in
        /// LoginAsync and GetLocalSalesByEmployeeAndCashin use it.
        /// </summary>
        private SQLiteConnection dbConnection;

        JsonSerializerSettings serializerSettings = new JsonSerializerSettings()
        {
            ContractResolver = new CustomContractResolver(serialize: false)
        };
        /// <summary>
        /// Resolver settings passed to every JsonConvert.DeserializeObject call on API responses in
        /// this class.
        /// </summary>
        JsonSerializerSettings deserializerSettings = new JsonSerializerSettings()
        {
            ContractResolver = new CustomContractResolver(serialize: true)
        };

        /// <summary>
        /// Creates the data folder when it is missing, then opens both connections to
        /// AppSettings.DB_FILE. The false argument makes sqlite-net store DateTime values as text
        /// instead of ticks. Any exception is swallowed, which leaves the failed connection null.
        /// </summary>
        public DataService()
        {
            try
            {
                if (dbConnectionAsync == null)
                {
                    if (!System.IO.Directory.Exists(AppSettings.APP_DATA_FOLDER))
                    {
                        System.IO.Directory.CreateDirectory(AppSettings.APP_DATA_FOLDER);
                    }
                    // The connection is opened only when no directory exists at the DB_FILE path.
                    // SQLite creates the file itself on first open.
                    if (!System.IO.Directory.Exists(AppSettings.DB_FILE))
                    {
                        dbConnectionAsync = new SQLiteAsyncConnection(AppSettings.DB_FILE, false);
                    }
                }
                if (dbConnection == null)
                {
                    if (!System.IO.Directory.Exists(AppSettings.APP_DATA_FOLDER))
                    {
                        System.IO.Directory.CreateDirectory(AppSettings.APP_DATA_FOLDER);
                    }
                    if (!System.IO.Directory.Exists(AppSettings.DB_FILE))
                    {
                        dbConnection = new SQLiteConnection(AppSettings.DB_FILE, false);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Creates each model's table if it is absent, in the order listed. The first failure stops
        /// the sequence, so the tables after it are not created, and the callback gets the error
        /// text and the exception. Because the success callback runs inside the try, an exception
        /// thrown by the callback itself sends the callback a second call with the error message.
        /// </summary>
        public async void InitializeLocalDatabaseAsync(
           Action<string, Exception> callback)
        {
            try
            {
                await dbConnectionAsync.CreateTableAsync<CashinModel>();
                await dbConnectionAsync.CreateTableAsync<EmployeeModel>();
                await dbConnectionAsync.CreateTableAsync<PrivilegeModel>();
                await dbConnectionAsync.CreateTableAsync<CategoryModel>();
                await dbConnectionAsync.CreateTableAsync<StationModel>();
                await dbConnectionAsync.CreateTableAsync<ProductModel>();
                await dbConnectionAsync.CreateTableAsync<ProductSaleModel>();
                await dbConnectionAsync.CreateTableAsync<PrinterModel>();
                await dbConnectionAsync.CreateTableAsync<ProductSaleDetailModel>();
                callback.Invoke("Database initialized successfully...!!!", null);
            }
            catch (Exception exception)
            {
                callback.Invoke("Database initialization error...!!!", exception);
            }

        }

        /// <summary>
        /// Online mode returns an empty list without touching the database. Any other mode reads
        /// every local category. Nothing is caught here, so on a database error the callback is not
        /// called at all.
        /// </summary>
        public async void GetCategoriesAsync(
            Action<IEnumerable<CategoryModel>, Exception> callback,
            Mode mode = Mode.Offline)
        {
            IEnumerable<CategoryModel> categories = new List<CategoryModel>();
            if (mode != Mode.Online)
            {
                categories = await new CategoryDAO().GetAsync(dbConnectionAsync);
            }
            callback.Invoke(categories, null);
        }

        /// <summary>
        /// Reads local categories first and goes to the API only when the local table is empty and
        /// AppSettings.IsOnline is set. Fetched categories are then written locally, so the next
        /// call is served from SQLite.
        /// </summary>
        public async void GetCategoriesAndProductsAsync(
            Action<IEnumerable<CategoryModel>, Exception> callback,
            Mode mode = Mode.Offline)
        {
            IEnumerable<CategoryModel> categories = new List<CategoryModel>();

            if (mode != Mode.Online)
            {
                categories = await new CategoryDAO().GetAsync(dbConnectionAsync);
                if (categories.Count() == 0 && AppSettings.IsOnline)
                {
                    try
                    {
                        // Groups the fetched products by CategoryID into one category per ID. The
                        // category takes the ID as RemoteKey, the first product's CategoryName as
                        // Name, and the group as Products. For example, products with CategoryID
                        // 3, 3 and 5 give two categories: key 3 holding two products and key 5
                        // holding one.
                        categories = (await EventAPI.GetAsync()).GroupBy(s => s.CategoryID).Select(s => new CategoryModel { RemoteKey = s.Key, Name = s.First().CategoryName, Products = s.ToList() }).ToList();
                    }
                    catch (Exception exception)
                    {
                        // When the fetch fails, the callback gets the empty local list along with
                        // the exception, and nothing is inserted.
                        callback.Invoke(categories, exception);
                        return;
                    }
                    // Each insert is awaited in turn. An insert failure is not caught, so the
                    // callback would not be called.
                    foreach (var item in categories)
                    {
                        await new CategoryDAO().InsertAsync(dbConnectionAsync,item);
                    }

                }
            }
            callback.Invoke(categories, null);
        }

        /// <summary>
        /// Sends a GET to /validate-ticket with the barcode, station and employee IDs as query
        /// parameters and the bearer token. The body is returned as a raw JObject.
        /// </summary>
        public async void ValidateTicketAsync(
            Action<JObject, Exception> callback,
            Mode mode = Mode.Offline,
            string barcode = "")
        {
            JObject result = null;
            try
            {
                var client = new RestClient(AppSettings.API_URL);
                var request = new RestRequest("/validate-ticket", Method.GET);
                request.AddQueryParameter("barcode_number", barcode);
                request.AddQueryParameter("station_id", AppSettings.STATION_ID);
                request.AddQueryParameter("employee_id", AppSettings.EMPLOYEE_ID);
                request.AddHeader("Authorization", string.Format("Bearer {0}", AppSettings.EMPLOYEE_TOKEN));
                var response = await client.ExecuteGetTaskAsync(request);
                if (response != null)
                {
                    // A body that is not JSON, such as an empty one, makes JObject.Parse throw.
                    // That exception reaches the callback with a null result.
                    result = JObject.Parse(response.Content);
                }
            }
            catch (Exception exception)
            {
                callback(result, exception);
                return;
            }

            callback(result, null);
        }

        /// <summary>
        /// Posts the PIN to the auth API and deserializes the reply. It then brings the local
        /// printer table in line with the printers the server sent, and moves the local
        /// autoincrement counters past the server's last sale IDs.
        /// </summary>
        public async void LoginAsync(
         Action<LoginRootObject, Exception> callback,
         Mode mode = Mode.Offline,
         string pin = "")
        {
            LoginRootObject result = null;
            try
            {
                RestClient restClient = new RestClient(AppSettings.API_AUTH_URL);
                RestRequest request = new RestRequest("/login", Method.POST);
                request.AddParameter("pin", pin);
                var response = await restClient.ExecutePostTaskAsync(request);
                if (response != null)
                {
                    result = JsonConvert.DeserializeObject<LoginRootObject>(response.Content, deserializerSettings);
                    // Printer sync runs only when the server sent at least one printer. Otherwise
                    // the local table and AppSettings.PRINTERS are left unchanged.
                    if (result.printers != null && result.printers.Count() > 0)
                    {
                        PrinterDAO printerDAO = new PrinterDAO();
                        var localPrinters = await dbConnectionAsync.Table<PrinterModel>().ToListAsync();
                        // With no local printers yet, every remote printer is inserted as is.
                        if (localPrinters.Count == 0)
                        {
                            foreach (PrinterModel printer in result.printers)
                            {
                                await printerDAO.InsertAsync(dbConnectionAsync, printer);
                            }
                            AppSettings.PRINTERS = result.printers;
                        } else {
                            // Each local printer is matched to a remote one by RemoteKey. A match
                            // takes the local LocalKey and PrinterName and is written over the
                            // local row, so a name chosen on the device survives the sync. A local
                            // printer with no match on the server is deleted. For example, local
                            // {R1, R2} against remote {R2, R3} deletes R1 and updates R2.
                            foreach (PrinterModel printer in localPrinters)
                            {
                                var remotePrinter = result.printers.Where(s => s.RemoteKey == printer.RemoteKey).FirstOrDefault();
                                if (remotePrinter != null)
                                {
                                    remotePrinter.LocalKey = printer.LocalKey;
                                    remotePrinter.PrinterName = printer.PrinterName;
                                    await dbConnectionAsync.UpdateAsync(remotePrinter);
                                }
                                else
                                {
                                    await dbConnectionAsync.DeleteAsync(printer);
                                }
                            }
                            // Remote printers still at LocalKey 0 matched no local row, so they
                            // are new and get inserted. In the example above, R3 is added here.
                            foreach (PrinterModel printer in result.printers.Where(s => s.LocalKey == 0))
                            {
                                await printerDAO.InsertAsync(dbConnectionAsync, printer);
                            }
                            AppSettings.PRINTERS = result.printers;
                        }
                    }
                    // Sets the next autoincrement key of the local sales and sale-details tables
                    // to follow the server's last IDs. For example, sales_last_id 120 makes the
                    // next local sale key 121. The update applies only when both IDs are positive,
                    // and only to tables that already have a sqlite_sequence row, which SQLite
                    // creates on a table's first insert.
                    if (result.sales_last_id > 0 && result.sale_details_last_id > 0)
                    {
                        dbConnection.Execute("UPDATE SQLITE_SEQUENCE SET seq = ? WHERE name = 'product_sale_details'", result.sale_details_last_id);
                        dbConnection.Execute("UPDATE SQLITE_SEQUENCE SET seq = ? WHERE name = 'product_sales'", result.sales_last_id);
                    }
                }
            }
            catch (Exception exception)
            {
                // An exception whose type name is DllNotFoundException is not reported. Control
                // falls through to the success callback with whatever result was built before it.
                if (exception.GetType().Name != "DllNotFoundException")
                {
                    callback(result, exception);
                    return;
                }
            }
            callback(result, null);
        }

        /// <summary>
        /// Online mode only. It posts a new cash-in for the current employee and station, sending
        /// the given amount as both amount_in and amount_out: 50.00 sends 50.00 for each. In other
        /// modes the callback gets (null, null).
        /// </summary>
        public async void CashinAsync(
            Action<CashinRootObject, Exception> callback,
            Mode mode = Mode.Offline,
            decimal amount_in = 0.00m)
        {
            CashinRootObject result = null;
            if (mode == Mode.Online)
            {
                try
                {
                    RestClient restClient = new RestClient(AppSettings.API_URL);
                    RestRequest request = new RestRequest("/do-new-cashin", Method.POST);
                    request.AddHeader("Authorization", string.Format("Bearer {0}", AppSettings.EMPLOYEE_TOKEN));
                    request.AddParameter("amount_in", amount_in);
                    request.AddParameter("amount_out", amount_in);
                    request.AddParameter("employee_id", AppSettings.EMPLOYEE_ID);
                    request.AddParameter("station_id", AppSettings.STATION_ID);
                    var response = await restClient.ExecutePostTaskAsync(request);
                    if (response != null)
                    {
                        result = JsonConvert.DeserializeObject<CashinRootObject>(response.Content, deserializerSettings);
                    }
                }
                catch (Exception exception)
                {
                    callback(result, exception);
                    return;
                }
            }
            callback(result, null);
        }

        /// <summary>
        /// Online mode only. It posts a cash-out for AppSettings.CASHIN_ID with the amount taken
        /// from AppSettings.CASHIN.AmountOut. If CASHIN is null, the resulting
        /// NullReferenceException reaches the callback.
        /// </summary>
        public async void CashoutAsync(
           Action<CashinRootObject, Exception> callback,
           Mode mode = Mode.Offline)
        {
            CashinRootObject result = null;
            if (mode == Mode.Online)
            {
                try
                {
                    RestClient restClient = new RestClient(AppSettings.API_URL);
                    RestRequest request = new RestRequest("/do-new-cashout", Method.POST);
                    request.AddHeader("Authorization", string.Format("Bearer {0}", AppSettings.EMPLOYEE_TOKEN));
                    request.AddParameter("employee_id", AppSettings.EMPLOYEE_ID);
                    request.AddParameter("cashin_id", AppSettings.CASHIN_ID);
                    request.AddParameter("amount_out", AppSettings.CASHIN.AmountOut);
                    var response = await restClient.ExecutePostTaskAsync(request);
                    if (response != null)
                    {
                        result = JsonConvert.DeserializeObject<CashinRootObject>(response.Content, deserializerSettings);
                    }
                }
                catch (Exception exception)
                {
                    callback(result, exception);
                    return;
                }
            }

            callback(result, null);
        }

        /// <summary>
        /// Online mode only. It posts one sale with its fields as form parameters, and its Details
        /// as a JSON string serialized with Json.NET defaults rather than the custom resolver. A
        /// null transaction throws inside the try and is reported through the callback. The reply
        /// is returned unchecked as a JObject.
        /// </summary>
        public async void DoTransactionAsync(
            Action<JObject, Exception> callback,
            Mode mode = Mode.Offline,
            ProductSaleModel transaction = null)
        {
           JObject result = null;
            if (mode == Mode.Online)
            {
                try
                {
                    RestClient restClient = new RestClient(AppSettings.API_URL);
                    RestRequest request = new RestRequest("/record-ticket-transaction", Method.POST);
                    request.AddHeader("Authorization", string.Format("Bearer {0}", AppSettings.EMPLOYEE_TOKEN));
                    request.AddParameter("employee_id", transaction.EmployeeID);
                    request.AddParameter("station_id", transaction.StationID);
                    request.AddParameter("cashin_id", transaction.CashinID);
                    request.AddParameter("cash_rendered", transaction.CashRendered);
                    request.AddParameter("credit_rendered", transaction.CreditRendered);
                    request.AddParameter("credit_rendered", transaction.CreditRendered);
                    request.AddParameter("local_key", transaction.LocalKey);
                    request.AddParameter("remote_key", transaction.RemoteKey);
                    request.AddParameter("change_amount", transaction.ChangeAmount);
                    request.AddParameter("name", transaction.Name);
                    request.AddParameter("transaction_method", transaction.TransactionMethod);
                    request.AddParameter("transaction_type", transaction.TransactionType);
                    request.AddParameter("transaction_id", transaction.TransactionID);
                    request.AddParameter("employee_meal", transaction.EmployeeMeal);
                    request.AddParameter("employee_meal_id", transaction.EmployeeMealID);
                    request.AddParameter("employee_meal_comments", transaction.EmployeeMealComments);
                    request.AddParameter("date", transaction.Date);
                    request.AddParameter("is_active", transaction.IsActive);
                    request.AddParameter("products", JsonConvert.SerializeObject(transaction.Details));
                    var response = await restClient.ExecutePostTaskAsync(request);
                    if (response != null)
                    {
                        result = JObject.Parse(response.Content);
                    }
                }
                catch (Exception exception)
                {
                    callback(result, exception);
                    return;
                }
            }
            callback(result, null);
        }

        /// <summary>
        /// Writes a sale and its details to the local database in one sqlite-net transaction, so an
        /// exception rolls back every insert and is passed to the callback with a null result. Mode
        /// is not consulted. It runs synchronously, and the callback fires before the method
        /// returns.
        /// </summary>
        public void DoLocalTransaction(
            Action<ProductSaleModel, Exception> callback,
            Mode mode = Mode.Offline,
            ProductSaleModel transaction = null)
        {
            try
            {
                dbConnection.RunInTransaction(() =>
                {
                    // Detail rows take transaction.LocalKey after this insert. That value is the
                    // new row's key only if sqlite-net writes it back, which it does for an
                    // autoincrement primary key.
                    dbConnection.Insert(transaction);
                    List<long> unique_guids = new List<long>();
                    foreach (var transaction_d in transaction.Details)
                    {
                        // Draws code numbers until one is not yet used by an earlier detail of
                        // this same sale. Uniqueness is checked only within this call, not against
                        // rows already stored.
                        long codenumber = PrileRel.Utils.Extensions.UUID();
                        while (unique_guids.Contains(codenumber))
                        {
                            codenumber = PrileRel.Utils.Extensions.UUID();
                        }
                        unique_guids.Add(codenumber);
                        transaction_d.ProductSaleID = transaction.LocalKey;
                        // The code number serves both as the detail's Name, as text, and as its
                        // CodeNumber.
                        transaction_d.Name = codenumber.ToString();
                        transaction_d.StationID = Convert.ToInt32(AppSettings.STATION_ID);
                        transaction_d.CodeNumber = codenumber;
                        dbConnection.Insert(transaction_d);
                        // Stores the row's new key on the detail so the caller's object matches
                        // the database.
                        transaction_d.LocalKey = dbConnection.ExecuteScalar<int>("select last_insert_rowid()");
                    }
                });
            }
            catch (Exception exception)
            {
                callback(null, exception);
                return;
            }
            callback(transaction, null);
        }

        /// <summary>
        /// Awaitable form of DoTransactionAsync that also judges the reply. It returns false when
        /// the request throws, or when the reply has no "status" or a status of "fail". Offline
        /// mode returns true with a null result. For example, {"status":"fail"} gives false with no
        /// exception, and {"status":"ok"} gives true.
        /// </summary>
        public async Task<bool> DoTransactionAsyncTask(
            Action<JObject, Exception> callback,
            Mode mode = Mode.Offline,
            ProductSaleModel transaction = null)
        {
            JObject result = null;
            if (mode == Mode.Online)
            {
                try
                {
                    RestClient restClient = new RestClient(AppSettings.API_URL);
                    RestRequest request = new RestRequest("/record-ticket-transaction", Method.POST);
                    request.AddHeader("Authorization", string.Format("Bearer {0}", AppSettings.EMPLOYEE_TOKEN));
                    request.AddParameter("employee_id", transaction.EmployeeID);
                    request.AddParameter("station_id", transaction.StationID);
                    request.AddParameter("cashin_id", transaction.CashinID);
                    request.AddParameter("cash_rendered", transaction.CashRendered);
                    request.AddParameter("credit_rendered", transaction.CreditRendered);
                    request.AddParameter("credit_rendered", transaction.CreditRendered);
                    request.AddParameter("local_key", transaction.LocalKey);
                    request.AddParameter("remote_key", transaction.RemoteKey);
                    request.AddParameter("change_amount", transaction.ChangeAmount);
                    request.AddParameter("name", transaction.Name);
                    request.AddParameter("transaction_method", transaction.TransactionMethod);
                    request.AddParameter("transaction_type", transaction.TransactionType);
                    request.AddParameter("transaction_id", transaction.TransactionID);
                    request.AddParameter("employee_meal", transaction.EmployeeMeal);
                    request.AddParameter("employee_meal_id", transaction.EmployeeMealID);
                    request.AddParameter("employee_meal_comments", transaction.EmployeeMealComments);
                    request.AddParameter("date", transaction.Date);
                    request.AddParameter("is_active", transaction.IsActive);
                    request.AddParameter("products", JsonConvert.SerializeObject(transaction.Details));
                    var response = await restClient.ExecutePostTaskAsync(request);
                    // Unlike DoTransactionAsync, there is no null check on the response here. A
                    // null response or a non-JSON body throws and ends in the catch, which returns
                    // false.
                    result = JObject.Parse(response.Content);
                    if (result["status"] == null || result["status"].ToString() == "fail")
                    {
                        callback(result, null);
                        return false;
                    }
                }
                catch (Exception exception)
                {
                    callback(result, exception);
                    return false;
                }
            }
            callback(result, null);
            return true;
        }

        /// <summary>
        /// Online mode sends a GET to /show-transactions filtered by id, date, the current cash-in
        /// and the employee. Any other mode builds a "ok" result from local sales instead. Either
        /// way, an error reaches the callback together with whatever result existed at that point.
        /// </summary>
        public async void ShowTransactionsAsync(
            Action<ProductSaleRootObject, Exception> callback,
            Mode mode = Mode.Offline,
            string id = "",
            string date = "",
            bool all = false)
        {
            ProductSaleRootObject result = null;
            if (mode == Mode.Online)
            {
                try
                {
                    RestClient restClient = new RestClient(AppSettings.API_URL);
                    RestRequest request = new RestRequest("/show-transactions", Method.GET);
                    request.AddHeader("Authorization", string.Format("Bearer {0}", AppSettings.EMPLOYEE_TOKEN));
                    request.AddQueryParameter("id", id);
                    request.AddQueryParameter("date", date);
                    request.AddQueryParameter("cashin_id", AppSettings.CASHIN_ID);
                    request.AddQueryParameter("employee_id", AppSettings.EMPLOYEE_ID);
                    var response = await restClient.ExecuteGetTaskAsync(request);
                    if (response != null)
                    {
                        result = JsonConvert.DeserializeObject<ProductSaleRootObject>(response.Content, deserializerSettings);
                    }
                }
                catch (Exception exception)
                {
                    callback(result, exception);
                    return;
                }
            }
            else
            {
                try
                {
                    result = new ProductSaleRootObject()
                    {
                        status = "ok",
                        data = new List<ProductSaleModel>()
                    };
                    var ticketDAO = new ProductSaleDAO();
                    if (all)
                    {
                        // For the all-sales query, the cash-in ID falls back to LAST_CASHIN_ID
                        // when CASHIN_ID is empty or "0". For example, CASHIN_ID "0" with
                        // LAST_CASHIN_ID "17" queries cash-in 17.
                        result.data.AddRange(await ticketDAO.GetAsyncLocalSalesAll(dbConnectionAsync, AppSettings.EMPLOYEE_ID, !string.IsNullOrEmpty(AppSettings.CASHIN_ID) && AppSettings.CASHIN_ID != "0" ? AppSettings.CASHIN_ID : AppSettings.LAST_CASHIN_ID));
                    }
                    else
                    {
                        result.data.AddRange(await ticketDAO.GetAsyncLocalSalesBy(dbConnectionAsync, id, date, AppSettings.EMPLOYEE_ID, AppSettings.CASHIN_ID));
                    }
                }
                catch (Exception exception)
                {
                    callback(result, exception);
                    return;
                }
            }
            callback(result, null);
        }

        /// <summary>
        /// Works only outside Online mode. It marks one sale detail as refunded, stamped with the
        /// current UTC Unix time in seconds, and clears its SyncedAt. It then adds the detail's
        /// price to the parent sale's ChangeAmount: a change of 2.00 and a price of 5.00 leave
        /// 7.00. In Online mode the callback gets (null, null) and nothing changes.
        /// </summary>
        public async void RefundAsync(
            Action<JObject, Exception> callback,
            Mode mode = Mode.Offline,
            ProductSaleDetailModel transaction = null)
        {
            JObject result = null;
            if (mode != Mode.Online)
            {
                try
                {
                    var sales_detailsDAO = new ProductSaleDetailDAO();
                    transaction.SyncedAt = null;
                    transaction.Refunded = true;
                    transaction.Refund_Date = Convert.ToInt32(PrileRel.Utils.Extensions.ConvertToUnixTimestamp(DateTime.UtcNow));
                    await sales_detailsDAO.UpdateAsync(dbConnectionAsync, transaction);
                    var ticketSaleDAO = new ProductSaleDAO();
                    // The parent sale is found by matching its local_key to the detail's
                    // ProductSaleID. If there is no parent row, only the detail is updated.
                    List<ProductSaleModel> ticketSales = await dbConnectionAsync.QueryAsync<ProductSaleModel>("select * from product_sales where local_key=?", transaction.ProductSaleID);
                    if (ticketSales.Count() > 0)
                    {
                        var ticketSale = ticketSales.First();
                        ticketSale.SyncedAt = null;
                        ticketSale.ChangeAmount = ticketSale.ChangeAmount + transaction.Price;
                        // The detail update and the sale update are separate statements, not one
                        // transaction. If this update fails, the detail stays marked refunded.
                        await ticketSaleDAO.UpdateAsync(dbConnectionAsync, ticketSale);
                    }
                }
                catch (Exception exception)
                {
                    callback(result, exception);
                    return;
                }
            }
            callback(result, null);
        }

        /// <summary>
        /// Works only outside Online mode. With refund set, every detail of the sale is marked
        /// refunded under one timestamp and the sale's synced_at is cleared, while the sale stays
        /// active. Without refund, only the sale row is changed: it gets is_active=0 and a cleared
        /// synced_at, and its details are left untouched.
        /// </summary>
        public async void VoidAsync(
           Action<JObject, Exception> callback,
           Mode mode = Mode.Offline,
           ProductSaleModel transaction = null,
           bool refund = false)
        {
            JObject result = null;
            if (mode != Mode.Online)
            {
                try
                {
                    if (refund)
                    {
                        await dbConnectionAsync.ExecuteAsync("update product_sale_details set refunded=?,refund_date=?,synced_at=null where product_sale_id=?", 1, PrileRel.Utils.Extensions.ConvertToUnixTimestamp(DateTime.UtcNow).ToString(), transaction.LocalKey);
                        await dbConnectionAsync.ExecuteAsync("update product_sales set synced_at=null where local_key=?", transaction.LocalKey);
                    }
                    else
                    {
                        await dbConnectionAsync.ExecuteAsync("update product_sales set synced_at=null,is_active=0 where local_key=?", transaction.LocalKey);
                    }
                }
                catch (Exception exception)
                {
                    callback(result, exception);
                    return;
                }
            }
            callback(result, null);
        }

        /// <summary>
        /// Synchronous lookup of the local sales for the current employee and cash-in. Any
        /// exception is swallowed and an empty list is returned, so callers cannot tell an error
        /// from having no sales.
        /// </summary>
        public IEnumerable<ProductSaleModel> GetLocalSalesByEmployeeAndCashin()
        {
            IEnumerable<ProductSaleModel> sales = new List<ProductSaleModel>();
            try
            {
                sales = new ProductSaleDAO().GetLocalSalesByEmployeeAndCashin(dbConnection, AppSettings.EMPLOYEE_ID, AppSettings.CASHIN_ID);
            }
            catch (Exception)
            {
                return sales;
            }
            return sales;
        }

        /// <summary>
        /// Loads local sales through ProductSaleDAO.GetAsyncLocalSales. On error, the callback gets
        /// an empty list along with the exception.
        /// </summary>
        public async void GetLocalDBSalesAsync(
          Action<IEnumerable<ProductSaleModel>, Exception> callback)
        {
            IEnumerable<ProductSaleModel> sales = new List<ProductSaleModel>();
            try
            {
                sales = await new ProductSaleDAO().GetAsyncLocalSales(dbConnectionAsync);
            }
            catch (Exception exception)
            {
                callback(sales, exception);
                return;
            }
            callback(sales, null);
        }

        /// <summary>
        /// Updates each printer in turn, outside any transaction. The first failure stops the loop
        /// and reports false, and the printers already updated keep their changes.
        /// </summary>
        public async void UpdatePrintersAsync(
          Action<bool, Exception> callback, List<PrinterModel> printers)
        {
            try
            {
                var printerDAO = new PrinterDAO();
                foreach (PrinterModel printer in printers)
                {
                    await printerDAO.UpdateAsync(dbConnectionAsync, printer);
                }
            }
            catch (Exception exception)
            {
                callback(false, exception);
                return;
            }
            callback(true, null);
        }

        /// <summary>
        /// Reads the local printers through PrinterDAO. On error, the callback gets an empty list
        /// along with the exception.
        /// </summary>
        public async void GetPrintersAsync(
          Action<IEnumerable<PrinterModel>, Exception> callback)
        {
            IEnumerable<PrinterModel> printers = new List<PrinterModel>();
            try
            {
                printers = await new PrinterDAO().GetAsync(dbConnectionAsync);
            }
            catch (Exception exception)
            {
                callback(printers, exception);
                return;
            }
            callback(printers, null);
        }

        /// <summary>
        /// Passes on the boolean returned by ProductSaleDAO.UpdateAsync. On error, it reports false
        /// with the exception.
        /// </summary>
        public async void UpdaeLocalDBSaleAsync(
            Action<bool, Exception> callback,
            ProductSaleModel ticketSale)
        {
            bool result = false;
            try
            {
                result = await new ProductSaleDAO().UpdateAsync(dbConnectionAsync, ticketSale);
            }
            catch (Exception exception)
            {
                callback(result, exception);
                return;
            }
            callback(result, null);
        }
    }
}
