/*
 * Runs the online flows of the data service and of EventAPI end to end, with a new server started
 * and disposed around each test. The Login, Cashin and Sync helpers call the service and copy its
 * answers into AppSettings, so later calls carry the token, employee id and cashin id. Tests check
 * the login and cashin rules, and that cashout closes a cashin once. They also cover pushing
 * pending local sales and refunds, ticket validation, printer merging and category fetching. Some
 * tests stop the server midway to check that the failure reaches the caller.
 */
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;
using PrileRel.Model;
using PrileRel.Service.Remote;
using PrileRel.StubApi;
using PrileRel.Utils;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace PrileRel.Tests
{
    // The online jobs, through DataService and EventAPI against the stub API on a free loopback port.
    public class OnlineTests : DataServiceTest, IAsyncLifetime
    {
        /// <summary>
        /// xUnit makes a new class instance per test, so InitializeAsync gives every test its own
        /// server and state.
        /// </summary>
        private WebApplication api;

        public async Task InitializeAsync()
        {
            // Port 0 lets the OS choose a free port. api.Urls is read only after StartAsync, when
            // the bound address is known, and it becomes BASE_URL for every service call.
            api = PrileRelApi.Create(new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning" });
            await api.StartAsync();
            AppSettings.BASE_URL = api.Urls.First();
        }

        public async Task DisposeAsync()
        {
            await api.DisposeAsync();
        }

        // as MainViewModel's Login handler keeps the answer
        private LoginRootObject Login(string pin = "1234")
        {
            // A transport failure would arrive in Item2, so none is allowed here. A wrong PIN
            // comes back as status "fail" instead.
            var login = Wait<LoginRootObject>(callback => service.LoginAsync(callback, Mode.Online, pin));
            Assert.Null(login.Item2);
            // Settings are overwritten only on success, so a failed login leaves the previous
            // session values in place.
            if (login.Item1.status == "ok")
            {
                AppSettings.EMPLOYEE_TOKEN = login.Item1.token;
                AppSettings.EMPLOYEE_ID = login.Item1.employee.RemoteKey.ToString();
                // When no cashin is open, CASHIN_ID is stored as "0".
                AppSettings.CASHIN_ID = login.Item1.cashin != null ? login.Item1.cashin.RemoteKey.ToString() : "0";
                AppSettings.CASHIN = login.Item1.cashin;
                AppSettings.PRODUCTS = login.Item1.products;
            }
            return login.Item1;
        }

        private CashinRootObject Cashin(decimal amount)
        {
            // The service call must finish without a transport error. A refused cashin still
            // returns an answer, carrying status "fail".
            var cashin = Wait<CashinRootObject>(callback => service.CashinAsync(callback, Mode.Online, amount));
            Assert.Null(cashin.Item2);
            // A refused cashin leaves CASHIN_ID and CASHIN unchanged.
            if (cashin.Item1.status == "ok")
            {
                AppSettings.CASHIN_ID = cashin.Item1.cashin.RemoteKey.ToString();
                AppSettings.CASHIN = cashin.Item1.cashin;
            }
            return cashin.Item1;
        }

        // as MainViewModel's sync timer sends the pending sales and keeps the remote keys
        private async Task<JToken> Sync()
        {
            // This holds the data of the last answer. It stays null when nothing is pending.
            JToken data = null;
            foreach (var item in Pending())
            {
                JObject answer = null;
                // The callback captures the JSON answer. The task's own bool must be true before
                // that answer is read.
                Assert.True(await service.DoTransactionAsyncTask((result, err) => answer = result, Mode.Online, item));
                data = answer["data"];
                item.RemoteKey = Convert.ToInt32(data["product_sale"]["remote_key"].ToString());
                // The answer maps each sent detail's local_key to the remote_key the server gave
                // it. Details missing from that map keep their remote key and sync time unchanged.
                var keys = data["products"].ToDictionary(p => (int)p["local_key"], p => (int)p["remote_key"]);
                foreach (var detail in item.Details.Where(d => keys.ContainsKey(d.LocalKey)))
                {
                    detail.RemoteKey = keys[detail.LocalKey];
                    detail.SyncedAt = DateTime.Now;
                }
                item.SyncedAt = DateTime.Now;
                // Saving the remote keys and sync times is what takes the sale off the pending
                // list for the next Sync.
                Assert.True(Wait<bool>(callback => service.UpdaeLocalDBSaleAsync(callback, item)).Item1);
            }
            return data;
        }

        [Fact]
        public async Task LoginGivesTheEmployeeProductsAndPrintersAndKeepsPrinterNames()
        {
            var login = Login();

            Assert.Equal("ok", login.status);
            Assert.False(string.IsNullOrEmpty(login.token));
            // The employee, client, category and printer values checked here come from the stub
            // API's data.
            Assert.Equal("Ann Baker", login.employee.Name);
            Assert.Equal("Manager", login.employee.Privilege.Name);
            Assert.Null(login.cashin);
            Assert.Equal("Riverside Arena", login.client_name);
            Assert.Equal(new[] { "Tickets", "Drinks" }, login.products.Select(p => p.CategoryName).Distinct());
            Assert.True(login.printers.Single(p => p.Name == "Receipt").IsDefaultPrinter);

            var printers = Wait<IEnumerable<PrinterModel>>(callback => service.GetPrintersAsync(callback)).Item1.ToList();
            Assert.Equal(2, printers.Count);
            // The first printer gets a local PrinterName before the second login, so the test can
            // check that the merge keeps it.
            printers[0].PrinterName = "Star TSP100";
            Assert.True(Wait<bool>(callback => service.UpdatePrintersAsync(callback, printers)).Item1);

            // a printer gone from the API is dropped, one new to this station is added
            var db = new SQLiteAsyncConnection(AppSettings.DB_FILE);
            await db.DeleteAsync(printers[1]);
            await db.InsertAsync(new PrinterModel { RemoteKey = 9, Name = "Old" });
            Login();
            var kept = Wait<IEnumerable<PrinterModel>>(callback => service.GetPrintersAsync(callback)).Item1;
            // The local PrinterName must survive the login both in the table and in
            // AppSettings.PRINTERS. Only remote keys 1 and 2 may remain, with 9 dropped.
            Assert.Equal("Star TSP100", kept.Single(p => p.RemoteKey == printers[0].RemoteKey).PrinterName);
            Assert.Equal("Star TSP100", AppSettings.PRINTERS.Single(p => p.RemoteKey == printers[0].RemoteKey).PrinterName);
            Assert.Equal(new[] { 1, 2 }, kept.Select(p => p.RemoteKey).OrderBy(k => k));
            Assert.Equal(new[] { 1, 2 }, AppSettings.PRINTERS.Select(p => p.RemoteKey).OrderBy(k => k));
        }

        [Fact]
        public async Task LoginFailsWithAnUnknownPinOrNoServer()
        {
            // An unknown PIN still gets an answer, with status "fail" and a message.
            var login = Login("9999");
            Assert.Equal("fail", login.status);
            Assert.Equal("Incorrect PIN", login.message);

            // With the server stopped, the call fails at transport level, so the error arrives in
            // Item2 rather than as a status.
            await api.StopAsync();
            var down = Wait<LoginRootObject>(callback => service.LoginAsync(callback, Mode.Online, "1234"));
            Assert.NotNull(down.Item2);
        }

        [Fact]
        public void CashinOpensOnceOnly()
        {
            Login();

            var first = Cashin(150m);
            Assert.Equal("ok", first.status);
            Assert.Equal(150m, first.cashin.AmountIn);
            Assert.False(string.IsNullOrEmpty(first.cashin.DateIn));

            // A second cashin while one is open is refused. The answer returns the open cashin's
            // key, and a fresh login reports that same cashin.
            var again = Cashin(20m);
            Assert.Equal("fail", again.status);
            Assert.Equal(first.cashin.RemoteKey, again.cashin.RemoteKey);
            Assert.Equal(first.cashin.RemoteKey, Login().cashin.RemoteKey);
        }

        [Fact]
        public async Task SyncSendsPendingSalesAndLaterRefunds()
        {
            Login();
            Cashin(50m);
            Sell(12.5m, 6m);

            var data = await Sync();
            Assert.Equal(2, (int)data["this_cashier"]);
            Assert.Empty(Pending());

            var line = History(date: Today).Single().Details.Single(d => d.Price == 6m);
            // The line has a remote key from the first sync. Refunding it locally makes its sale
            // pending again, holding only that one detail.
            Assert.True(line.RemoteKey > 0);
            Assert.Null(Wait<JObject>(callback => service.RefundAsync(callback, Mode.Standalone, line)).Item2);
            Assert.Single(Assert.Single(Pending()).Details);
            // A credit sale of 20 made in Offline mode also goes pending, so the second Sync sends
            // both sales.
            Assert.Null(Wait<ProductSaleModel>(callback => service.DoLocalTransaction(callback, Mode.Offline, NewSale("credit", 20m))).Item2);

            data = await Sync();
            Assert.Equal(2, (int)data["this_cashier"]);
            Assert.Empty(Pending());
            // The online list for today tells the sales apart by CashRendered. The credit sale has
            // 0 cash, and the cash sale's change is 1 + 6 = 7, matching the local refund rule.
            var online = Wait<ProductSaleRootObject>(callback => service.ShowTransactionsAsync(callback, Mode.Online, "", Today)).Item1.data;
            Assert.Equal(20m, online.Single(s => s.CashRendered == 0m).CreditRendered);
            var sale = online.Single(s => s.CashRendered > 0m);
            Assert.Equal(6m, sale.ChangeAmount - 1m);
            Assert.True(sale.Details.Single(d => d.Price == 6m).Refunded);
            Assert.False(sale.Details.Single(d => d.Price == 12.5m).Refunded);
        }

        [Fact]
        public void CashoutClosesTheCashinOnce()
        {
            Login();
            Cashin(50m);
            // The test sets AmountOut on AppSettings.CASHIN before the cashout, and the 75 must
            // come back as the closed cashin's AmountOut with a DateOut.
            AppSettings.CASHIN.AmountOut = 75m;

            var closed = Wait<CashinRootObject>(callback => service.CashoutAsync(callback, Mode.Online));
            Assert.Equal("ok", closed.Item1.status);
            Assert.Equal(75m, closed.Item1.cashin.AmountOut);
            Assert.False(string.IsNullOrEmpty(closed.Item1.cashin.DateOut));

            // A second cashout is refused, but it still returns the closed cashin with its
            // AmountOut.
            var again = Wait<CashinRootObject>(callback => service.CashoutAsync(callback, Mode.Online));
            Assert.Equal("fail", again.Item1.status);
            Assert.Equal(75m, again.Item1.cashin.AmountOut);

            // An unknown cashin id gets "fail" and no cashin. A later login reports the closed
            // cashin as last_cashin_id.
            AppSettings.CASHIN_ID = "999";
            var unknown = Wait<CashinRootObject>(callback => service.CashoutAsync(callback, Mode.Online));
            Assert.Equal("fail", unknown.Item1.status);
            Assert.Null(unknown.Item1.cashin);
            Assert.Equal(closed.Item1.cashin.RemoteKey, Login().last_cashin_id);
        }

        [Fact]
        public async Task SoldLineValidatesAndUnknownBarcodeDoesNot()
        {
            Login();
            Cashin(10m);
            var sale = Sell(2.75m);
            // The sale is synced first so that its code number can then be validated online, while
            // "12345" must fail.
            await Sync();

            var valid = Wait<JObject>(callback => service.ValidateTicketAsync(callback, Mode.Online, sale.Details[0].CodeNumber.ToString()));
            Assert.Equal("ok", valid.Item1["status"].ToString());
            var invalid = Wait<JObject>(callback => service.ValidateTicketAsync(callback, Mode.Online, "12345"));
            Assert.Equal("fail", invalid.Item1["status"].ToString());
        }

        [Fact]
        public async Task EventApiListsTheProducts()
        {
            Login();

            // EventAPI is expected to list the stub's 4 products. Once the server is stopped, the
            // call must throw.
            var products = (await EventAPI.GetAsync()).ToList();

            Assert.Equal(4, products.Count);
            Assert.Contains(products, p => p.Name == "Soda" && p.Price == 2.75m && p.CategoryName == "Drinks");

            await api.StopAsync();
            await Assert.ThrowsAnyAsync<Exception>(() => EventAPI.GetAsync());
        }

        [Fact]
        public void CategoriesAreFetchedOnceWhenNoneAreKept()
        {
            Login();
            // IsOnline is turned on so the categories are fetched from the API, with their
            // products. GetCategoriesAsync must then return them with remote keys 1 and 2.
            // IsOnline is set back off at the end.
            AppSettings.IsOnline = true;

            var fetched = Wait<IEnumerable<CategoryModel>>(callback => service.GetCategoriesAndProductsAsync(callback));
            Assert.Null(fetched.Item2);
            Assert.Equal(new[] { "Tickets", "Drinks" }, fetched.Item1.Select(c => c.Name));
            Assert.Equal(new[] { "Soda", "Water" }, fetched.Item1.Last().Products.Select(p => p.Name));
            var kept = Wait<IEnumerable<CategoryModel>>(callback => service.GetCategoriesAsync(callback)).Item1;
            Assert.Equal(new[] { 1, 2 }, kept.Select(c => c.RemoteKey));
            AppSettings.IsOnline = false;
        }
    }
}
