/*
 * Gives each data-service test a fresh local database in its own temporary folder and turns the
 * service's callback methods into blocking calls. The constructor sets the station, employee and
 * cash-in ids, then builds a DataService and initializes its database. The helpers then sell, list
 * history and list pending sales through it, each asserting that no exception came back. Because
 * AppSettings is static and shared, test parallelization is switched off for the whole assembly.
 */
using PrileRel;
using PrileRel.Model;
using PrileRel.Service;
using PrileRel.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrileRel.Tests
{
    // Each test gets its own database, set up as the client does after a login.
    public abstract class DataServiceTest
    {
        protected readonly DataService service;

        protected DataServiceTest()
        {
            // A new GUID per test keeps each database apart, since DB_FILE is derived from this
            // folder.
            AppSettings.APP_DATA_FOLDER = Path.Combine(Path.GetTempPath(), "PrileRel.Tests", Guid.NewGuid().ToString("N"));
            AppSettings.STATION_ID = "3";
            AppSettings.EMPLOYEE_ID = "7";
            AppSettings.CASHIN_ID = "11";
            AppSettings.LAST_CASHIN_ID = "0";
            service = new DataService();
            var init = Wait<string>(callback => service.InitializeLocalDatabaseAsync(callback));
            Assert.Null(init.Item2);
        }

        /// <summary>
        /// Only the first callback counts, since TrySetResult ignores any later one.
        /// RunContinuationsAsynchronously keeps the waiting test from resuming inline on the
        /// service's thread. After 30 seconds without a callback, the test fails instead of
        /// hanging.
        /// </summary>
        protected static (T, Exception) Wait<T>(Action<Action<T, Exception>> call)
        {
            var done = new TaskCompletionSource<(T, Exception)>(TaskCreationOptions.RunContinuationsAsynchronously);
            call((result, err) => done.TrySetResult((result, err)));
            Assert.True(done.Task.Wait(TimeSpan.FromSeconds(30)), "the callback was never called");
            return done.Task.Result;
        }

        // a sale as MainViewModel builds it from the cart
        protected static ProductSaleModel NewSale(string method, params decimal[] prices)
        {
            // One timestamp is shared by the sale and all its lines, cut to int as the models
            // store it.
            long now = DateTime.UtcNow.ConvertToUnixTimestamp();
            var sale = new ProductSaleModel
            {
                Details = prices.Select((price, i) => new ProductSaleDetailModel
                {
                    ProductID = i + 1,
                    EmployeeID = Convert.ToInt32(AppSettings.EMPLOYEE_ID),
                    Price = price,
                    DateAdded = (int)now
                }).ToList(),
                Date = (int)now,
                TransactionType = "onsite",
                CashinID = Convert.ToInt32(AppSettings.CASHIN_ID),
                EmployeeID = Convert.ToInt32(AppSettings.EMPLOYEE_ID),
                StationID = Convert.ToInt32(AppSettings.STATION_ID),
                TransactionID = Guid.NewGuid().ToString("N"),
            };
            sale.Name = sale.TransactionID;
            // Credit pays the exact total; any other method pays one over the total in cash with 1
            // back, e.g. prices 2 and 3 give CashRendered 6 and ChangeAmount 1.
            if (method == "credit")
            {
                sale.CreditRendered = prices.Sum();
            }
            else
            {
                sale.CashRendered = prices.Sum() + 1;
                sale.ChangeAmount = 1;
            }
            return sale;
        }

        protected ProductSaleModel Sell(params decimal[] prices)
        {
            var sold = Wait<ProductSaleModel>(callback => service.DoLocalTransaction(callback, Mode.Offline, NewSale("cash", prices)));
            Assert.Null(sold.Item2);
            return sold.Item1;
        }

        protected List<ProductSaleModel> History(string id = "", string date = "", bool all = false)
        {
            var shown = Wait<ProductSaleRootObject>(callback => service.ShowTransactionsAsync(callback, Mode.Standalone, id, date, all));
            Assert.Null(shown.Item2);
            Assert.Equal("ok", shown.Item1.status);
            return shown.Item1.data;
        }

        protected List<ProductSaleModel> Pending()
        {
            var pending = Wait<IEnumerable<ProductSaleModel>>(callback => service.GetLocalDBSalesAsync(callback));
            Assert.Null(pending.Item2);
            return pending.Item1.ToList();
        }

        /// <summary>
        /// Current-culture short date, the form History passes as its date filter.
        /// </summary>
        protected static string Today
        {
            get { return DateTime.Now.ToShortDateString(); }
        }
    }
}
