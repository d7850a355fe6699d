/*
 * Exercises the local side of the data service against the SQLite file named by
 * AppSettings.DB_FILE. It covers recording sales, reading them back by history, cashin and pending
 * state, refunds, voids, sync bookkeeping, printers and categories. Each test builds rows through
 * helpers inherited from DataServiceTest (Sell, NewSale, History, Pending, Wait), then checks them
 * through the service or straight through the DAOs. Callback-style service methods run through
 * Wait, whose Item1 holds the result and Item2 the error. Several tests change AppSettings values
 * such as CASHIN_ID and STATION_ID to steer which rows the service picks.
 */
using Newtonsoft.Json.Linq;
using PrileRel.Model;
using PrileRel.Service.Local;
using PrileRel.Utils;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace PrileRel.Tests
{
    public class LocalSalesTests : DataServiceTest
    {
        [Fact]
        public void SaleIsRecordedWithItsKeyAndUniqueCodeNumbers()
        {
            // Three lines are sold in one sale. The saved sale must get a positive local key, and
            // every detail must point back to it through ProductSaleID.
            var sale = Sell(5m, 5m, 7.5m);

            Assert.True(sale.LocalKey > 0);
            Assert.All(sale.Details, d => Assert.Equal(sale.LocalKey, d.ProductSaleID));
            Assert.All(sale.Details, d => Assert.True(d.CodeNumber > 0));
            // Each line's Name must equal its code number as text, and every line must carry
            // StationID 3.
            Assert.All(sale.Details, d => Assert.Equal(d.CodeNumber.ToString(), d.Name));
            Assert.All(sale.Details, d => Assert.Equal(3, d.StationID));
            // A distinct count of 3 proves that no two lines of the sale got the same code number.
            Assert.Equal(3, sale.Details.Select(d => d.CodeNumber).Distinct().Count());
            // The cashin query must return the same detail keys in the same order, so the details
            // were stored under this sale.
            Assert.Equal(service.GetLocalSalesByEmployeeAndCashin().Single().Details.Select(d => d.LocalKey), sale.Details.Select(d => d.LocalKey));
        }

        [Fact]
        public async Task SalesAreFoundWithNoFilterGiven()
        {
            var sale = Sell(5m);
            var db = new SQLiteAsyncConnection(AppSettings.DB_FILE);
            var dao = new PrileRel.Services.Local.ProductSaleDAO();

            // Empty strings for every filter must not narrow the result. The one sale made above
            // comes back from all three DAO queries, async and synchronous.
            Assert.Equal(sale.LocalKey, Assert.Single(await dao.GetAsyncLocalSalesBy(db, "", "", "", "")).LocalKey);
            Assert.Single(await dao.GetAsyncLocalSalesAll(db, "", ""));
            Assert.Single(dao.GetLocalSalesByEmployeeAndCashin(new SQLiteConnection(AppSettings.DB_FILE), "", ""));
        }

        [Fact]
        public void SynchronousInsertsKeepTheRowAndGiveItsKey()
        {
            var db = new SQLiteConnection(AppSettings.DB_FILE);
            // One sale already exists, so the next synchronous Insert must return 2. A row count
            // would be 1, so 2 shows that Insert gives back the new row's key.
            Sell(5m);

            int saleKey = new PrileRel.Services.Local.ProductSaleDAO().Insert(db, NewSale("cash", 2m));
            Assert.Equal(2, saleKey);
            Assert.Equal(2, db.Table<ProductSaleModel>().Count());
            // The first category insert is expected to return key 1, and the row must read back
            // with its name.
            Assert.Equal(1, new CategoryDAO().Insert(db, new CategoryModel { RemoteKey = 1, Name = "Tickets" }));
            Assert.Equal("Tickets", db.Table<CategoryModel>().Single().Name);
        }

        [Fact]
        public void HistoryFindsTodaysSalesByDateAndOneById()
        {
            var first = Sell(5m);
            var second = Sell(2m, 3m);

            // Both sales made today match the date filter. The id filter finds the second sale
            // alone, and its TotalAmount of 5 is 2 + 3.
            Assert.Equal(2, History(date: Today).Count);
            var byId = Assert.Single(History(id: second.TransactionID));
            Assert.Equal(second.LocalKey, byId.LocalKey);
            Assert.Equal(5m, byId.TotalAmount);
            // A date two days back matches neither sale.
            Assert.Empty(History(date: DateTime.Now.AddDays(-2).ToShortDateString()));

            // all=true lists the whole cashin, or the last one when not cashed in
            Assert.Equal(2, History(all: true).Count);
            // Moving the current cashin id into LAST_CASHIN_ID and setting CASHIN_ID to "0" stands
            // for a closed cashin. all=true must then fall back to the last cashin and still list
            // both sales.
            AppSettings.LAST_CASHIN_ID = AppSettings.CASHIN_ID;
            AppSettings.CASHIN_ID = "0";
            Assert.Equal(2, History(all: true).Count);
        }

        [Fact]
        public void RefundOfALineRaisesTheChangeAndHidesTheLine()
        {
            var sale = Sell(4m, 6m);
            // The 6 line of the 4 + 6 sale is picked for the refund.
            var line = History(id: sale.TransactionID).Single().Details.Single(d => d.Price == 6m);

            // Refunding in Standalone mode must finish without an error in Item2.
            var refunded = Wait<JObject>(callback => service.RefundAsync(callback, Mode.Standalone, line));
            Assert.Null(refunded.Item2);

            var shown = History(id: sale.TransactionID).Single();
            // The expected 7 is written as 1 + 6: the refunded price is added onto a change of 1.
            Assert.Equal(1m + 6m, shown.ChangeAmount);
            // History hides the refunded line and shows only the 4 line. The cashin query still
            // returns the 6 line, flagged Refunded.
            Assert.Equal(4m, Assert.Single(shown.Details).Price);
            Assert.Contains(service.GetLocalSalesByEmployeeAndCashin().Single().Details, d => d.Refunded && d.Price == 6m);
        }

        [Fact]
        public void VoidedSaleLeavesHistoryAndRefundedSaleHasEveryLineRefunded()
        {
            var voided = Sell(1m);
            var refunded = Sell(2m, 3m);

            // The sale voided with false must turn inactive. The sale voided with true must keep
            // its row with every line marked Refunded. Neither may show in today's history.
            Assert.Null(Wait<JObject>(callback => service.VoidAsync(callback, Mode.Standalone, voided, false)).Item2);
            Assert.Null(Wait<JObject>(callback => service.VoidAsync(callback, Mode.Standalone, refunded, true)).Item2);

            Assert.Empty(History(date: Today));
            var all = service.GetLocalSalesByEmployeeAndCashin().ToList();
            Assert.False(all.Single(s => s.LocalKey == voided.LocalKey).IsActive);
            Assert.All(all.Single(s => s.LocalKey == refunded.LocalKey).Details, d => Assert.True(d.Refunded));
        }

        [Fact]
        public void SyncedSaleStopsBeingPending()
        {
            var sale = Sell(5m, 6m);

            // One sale with both of its lines is pending before any remote keys are set.
            var pending = Assert.Single(Pending());
            Assert.Equal(2, pending.Details.Count);

            pending.RemoteKey = 100;
            pending.SyncedAt = DateTime.Now;
            foreach (var d in pending.Details)
            {
                // Each detail gets a distinct remote key, 200 plus its local key, while the sale
                // gets 100.
                d.RemoteKey = 200 + d.LocalKey;
                d.SyncedAt = DateTime.Now;
            }
            // Storing the remote keys and sync times must take the sale off the pending list. Its
            // RemoteKey of 100 is then read back through the cashin query.
            var updated = Wait<bool>(callback => service.UpdaeLocalDBSaleAsync(callback, pending));
            Assert.Null(updated.Item2);
            Assert.True(updated.Item1);

            Assert.Empty(Pending());
            Assert.Equal(100, service.GetLocalSalesByEmployeeAndCashin().Single().RemoteKey);
        }

        [Fact]
        public void CashoutAmountComesFromTheCashinsSales()
        {
            Sell(5m);
            Sell(2m, 3m);
            // The 9 sale is made under cashin 12, and CASHIN_ID is then set back to 11. The query
            // must return only the two earlier sales with their three lines.
            AppSettings.CASHIN_ID = "12";
            Sell(9m);
            AppSettings.CASHIN_ID = "11";

            var sales = service.GetLocalSalesByEmployeeAndCashin().ToList();

            Assert.Equal(2, sales.Count);
            Assert.Equal(3, sales.Sum(s => s.Details.Count));
            // Cash taken in minus change given must equal 5 + 2 + 3 = 10. The 9 sale from the
            // other cashin is left out.
            Assert.Equal(10m, sales.Sum(s => s.CashRendered) - sales.Sum(s => s.ChangeAmount));
        }

        [Fact]
        public async Task PrintersAreListedAndKeepAChangedPrinterName()
        {
            var db = new SQLiteAsyncConnection(AppSettings.DB_FILE);
            // The printers are inserted Front then Bar, and the service must list them in that
            // order.
            await new PrinterDAO().InsertAsync(db, new PrinterModel { RemoteKey = 1, Name = "Front", IsDefaultPrinter = true });
            await new PrinterDAO().InsertAsync(db, new PrinterModel { RemoteKey = 2, Name = "Bar" });

            var printers = Wait<IEnumerable<PrinterModel>>(callback => service.GetPrintersAsync(callback)).Item1.ToList();
            Assert.Equal(new[] { "Front", "Bar" }, printers.Select(p => p.Name));

            // Only PrinterName is changed, on Bar. Saving the whole list must keep that value when
            // the list is read again.
            printers[1].PrinterName = "Kitchen Thermal";
            var saved = Wait<bool>(callback => service.UpdatePrintersAsync(callback, printers));
            Assert.True(saved.Item1);

            var again = Wait<IEnumerable<PrinterModel>>(callback => service.GetPrintersAsync(callback)).Item1;
            Assert.Equal("Kitchen Thermal", again.Single(p => p.Name == "Bar").PrinterName);
        }

        [Fact]
        public async Task CategoriesAreReadFromTheDatabase()
        {
            var db = new SQLiteAsyncConnection(AppSettings.DB_FILE);
            // InsertAsync must return a positive value. Both reads must return the two categories,
            // and GetCategoriesAsync must keep insert order.
            Assert.True(await new CategoryDAO().InsertAsync(db, new CategoryModel { RemoteKey = 1, Name = "Tickets" }) > 0);
            await new CategoryDAO().InsertAsync(db, new CategoryModel { RemoteKey = 2, Name = "Drinks" });

            var categories = Wait<IEnumerable<CategoryModel>>(callback => service.GetCategoriesAsync(callback));
            Assert.Equal(new[] { "Tickets", "Drinks" }, categories.Item1.Select(c => c.Name));
            var withProducts = Wait<IEnumerable<CategoryModel>>(callback => service.GetCategoriesAndProductsAsync(callback));
            Assert.Equal(2, withProducts.Item1.Count());
        }

        [Fact]
        public void SaleWithABadStationIdFailsAndKeepsNothing()
        {
            var sale = NewSale("cash", 5m);
            // A station id that is not a number must make the offline transaction give a null
            // result and a FormatException, with no pending sale left behind.
            AppSettings.STATION_ID = "front desk";

            var sold = Wait<ProductSaleModel>(callback => service.DoLocalTransaction(callback, Mode.Offline, sale));

            Assert.Null(sold.Item1);
            Assert.IsType<FormatException>(sold.Item2);
            Assert.Empty(Pending());
        }
    }
}
