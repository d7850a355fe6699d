/*
 * Reads and writes product sale headers and their detail rows in a local SQLite database through
 * sqlite-net, with blocking and async entry points. The filtered query methods load the matching
 * sale headers first, then run one more query per sale to fill its Details by matching
 * product_sale_id to the sale's LocalKey, and drop sales that end up with no details. The
 * detail-loading methods also copy product names onto detail rows from AppSettings.PRODUCTS, so
 * that list should be loaded before they run. The insert methods read the new row id back from the
 * same connection.
 */
using PrileRel.Interface;
using PrileRel.Model;
using PrileRel.Service.Local;
using PrileRel.Utils;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PrileRel.Services.Local
{
    public class ProductSaleDAO : IDAO<ProductSaleModel>
    {
        public bool Delete(SQLiteConnection dbConnection, int id)
        {
            return true;
        }

        /// <summary>
        /// Removes only the sale header whose local_key equals id. Detail rows are left in place,
        /// and the method returns true once the statement completes.
        /// </summary>
        public async Task<bool> DeleteAsync(SQLiteAsyncConnection dbConnectionAsync, int id)
        {
            await dbConnectionAsync.QueryAsync<ProductSaleDetailModel>("delete from product_sales where local_key=" + id);
            return true;
        }

        public IEnumerable<ProductSaleModel> Get(SQLiteConnection dbConnection)
        {
            return new List<ProductSaleModel>();
        }

        public async Task<IEnumerable<ProductSaleModel>> GetAsync(SQLiteAsyncConnection dbConnectionAsync)
        {
            // Returns every sale row unfiltered; detail rows are not loaded here.
            return await dbConnectionAsync.Table<ProductSaleModel>().ToListAsync();
        }


        /// <summary>
        /// Finds sales that still have detail rows with no synced_at. A sale with two unsynced
        /// details is kept, an active sale whose details are all synced is dropped, and an inactive
        /// sale with no details is still kept.
        /// </summary>
        public async Task<IEnumerable<ProductSaleModel>> GetAsyncLocalSales(SQLiteAsyncConnection dbConnectionAsync)
        {
            var details = await dbConnectionAsync.QueryAsync<ProductSaleDetailModel>("select * from product_sale_details where synced_at is null");
            var sales = await dbConnectionAsync.QueryAsync<ProductSaleModel>("select * from product_sales");

            foreach (var ticketSale in sales)
            {
                // Matching happens in memory, so all sale rows and all unsynced details are loaded
                // first.
                ticketSale.Details = details.Where(s => s.ProductSaleID == ticketSale.LocalKey).ToList();
            }

            return sales.Where(s => s.Details.Count() > 0 || s.IsActive == false).ToList();
        }

        /// <summary>
        /// Each non-empty argument adds one condition, and a null or empty argument adds none.
        /// filters and args are appended in step because the ? placeholders bind by position.
        /// </summary>
        public async Task<IEnumerable<ProductSaleModel>> GetAsyncLocalSalesBy(SQLiteAsyncConnection dbConnectionAsync, string txID, string date, string employee_id, string cashinID)
        {
            var filters = new List<string>();
            var args = new List<object>();
            if (!String.IsNullOrEmpty(txID))
            {
                filters.Add("transaction_id=?");
                args.Add(txID);
            }

            if (!String.IsNullOrEmpty(employee_id))
            {
                filters.Add("employee_id=?");
                args.Add(employee_id);
            }

            if (!String.IsNullOrEmpty(cashinID))
            {
                filters.Add("cashin_id=?");
                args.Add(cashinID);
            }

            DateTime date_cast;
            if (!String.IsNullOrEmpty(date))
            {
                // If the date string does not parse, no date condition is added and the query
                // still runs.
                if (DateTime.TryParse(date, out date_cast))
                {
                    var date_from = date_cast;
                    // The window runs from the parsed time to 23:59:59 later. Both bounds are
                    // exclusive, so a sale stamped exactly at the start or the end is left out.
                    var date_to = date_cast.AddHours(23).AddMinutes(59).AddSeconds(59);
                     // The timestamps are written into the text with no placeholder, so args needs
                     // no entry here. Because this condition is added last, it cannot shift the
                     // positions of the bound values.
                     filters.Add("date > " + date_from.ConvertToUnixTimestamp() + " and date < " + date_to.ConvertToUnixTimestamp());
                }
                
            }

            // Every condition is prefixed with " and " because the base query already has a where
            // clause (is_active=1).
            var query = "select * from product_sales where is_active=1" + string.Concat(filters.Select(f => " and " + f));

            var ticketSales = await dbConnectionAsync.QueryAsync<ProductSaleModel>(query, args.ToArray());

            foreach (var item in ticketSales)
            {
                // Refunded details are excluded, so a sale whose details were all refunded ends
                // with none and is removed by the final filter.
                var details = await dbConnectionAsync.QueryAsync<ProductSaleDetailModel>("select * from product_sale_details where refunded=0 and product_sale_id=" + item.LocalKey); 
                item.Details = details;

                foreach (var d in item.Details)
                {
                    // Uses the first product whose RemoteKey equals the detail's ProductID. If no
                    // product matches, ProductName is left as it was.
                    var product = AppSettings.PRODUCTS.Where(s => s.RemoteKey == d.ProductID).FirstOrDefault();
                    if(product != null)
                    {
                        d.ProductName = product.Name;
                    }
                   
                }
            }

            return ticketSales.Where(s => s.Details.Count() > 0).ToList();
        }

        /// <summary>
        /// Unlike GetAsyncLocalSalesBy, this method does not filter on is_active and includes
        /// refunded details. The where keyword is added only when at least one filter exists.
        /// </summary>
        public async Task<IEnumerable<ProductSaleModel>> GetAsyncLocalSalesAll(SQLiteAsyncConnection dbConnectionAsync,string employee_id, string cashinID)
        {
            var filters = new List<string>();
            var args = new List<object>();
            if (!String.IsNullOrEmpty(employee_id))
            {
                filters.Add("employee_id=?");
                args.Add(employee_id);
            }

            if (!String.IsNullOrEmpty(cashinID))
            {
                filters.Add("cashin_id=?");
                args.Add(cashinID);
            }

            var query = "select * from product_sales" + (filters.Count > 0 ? " where " + string.Join(" and ", filters) : "");

            var ticketSales = await dbConnectionAsync.QueryAsync<ProductSaleModel>(query, args.ToArray());

            foreach (var item in ticketSales)
            {
                var details = await dbConnectionAsync.QueryAsync<ProductSaleDetailModel>("select * from product_sale_details where product_sale_id=" + item.LocalKey);
                item.Details = details;

                foreach (var d in item.Details)
                {
                    var product = AppSettings.PRODUCTS.Where(s => s.RemoteKey == d.ProductID).FirstOrDefault();
                    if (product != null)
                    {
                        d.ProductName = product.Name;
                    }

                }
            }

            return ticketSales.Where(s => s.Details.Count() > 0).ToList();
        }

        /// <summary>
        /// Blocking counterpart of GetAsyncLocalSalesAll, with the same filters and detail
        /// handling, on a synchronous connection.
        /// </summary>
        public IEnumerable<ProductSaleModel> GetLocalSalesByEmployeeAndCashin(SQLiteConnection dbConnection, string employee_id, string cashinID)
        {
            var filters = new List<string>();
            var args = new List<object>();
            if (!String.IsNullOrEmpty(employee_id))
            {
                filters.Add("employee_id=?");
                args.Add(employee_id);
            }

            if (!String.IsNullOrEmpty(cashinID))
            {
                filters.Add("cashin_id=?");
                args.Add(cashinID);
            }

            var query = "select * from product_sales" + (filters.Count > 0 ? " where " + string.Join(" and ", filters) : "");

            var ticketSales = dbConnection.Query<ProductSaleModel>(query, args.ToArray());

            foreach (var item in ticketSales)
            {
                var details = dbConnection.Query<ProductSaleDetailModel>("select * from product_sale_details where product_sale_id=" + item.LocalKey);
                item.Details = details;

                foreach (var d in item.Details)
                {
                    var product = AppSettings.PRODUCTS.Where(s => s.RemoteKey == d.ProductID).FirstOrDefault();
                    if (product != null)
                    {
                        d.ProductName = product.Name;
                    }

                }
            }

            return ticketSales.Where(s => s.Details.Count() > 0).ToList();
        }

        public int Insert(SQLiteConnection dbConnection, ProductSaleModel data)
        {

            dbConnection.Insert(data);
            // last_insert_rowid is tracked per connection, so it must be read on this connection
            // right after the insert. Any other insert on it in between would change the value.
            return dbConnection.ExecuteScalar<int>("select last_insert_rowid()");

           

        }

        public async Task<int> InsertAsync(SQLiteAsyncConnection dbConnectionAsync, ProductSaleModel data)
        {
            await dbConnectionAsync.InsertAsync(data);
            // Reads the new id the same way as Insert, straight after the insert is awaited.
            return await dbConnectionAsync.ExecuteScalarAsync<int>("select last_insert_rowid()");
        }

        /// <summary>
        /// Clears IsDeleted on the caller's object, so the saved header always carries false. After
        /// the header, only details with a RemoteKey above zero are updated, and details at zero or
        /// below are skipped.
        /// </summary>
        public bool Update(SQLiteConnection dbConnection, ProductSaleModel data)
        {
            data.IsDeleted = false;
            if (!data.IsDeleted)
            {
                dbConnection.Update(data);

                if (data.Details != null)
                {
                    foreach (var item in data.Details)
                    {
                        if (item.RemoteKey > 0)
                        {
                            dbConnection.Update(item);
                        }
                    }
                }
            }

            return true;

        }

        /// <summary>
        /// Async counterpart of Update. The header and each qualifying detail are awaited one after
        /// another, not run in parallel.
        /// </summary>
        public async Task<bool> UpdateAsync(SQLiteAsyncConnection dbConnectionAsync, ProductSaleModel data)
        {
            data.IsDeleted = false;
            if (!data.IsDeleted)
            {
                await dbConnectionAsync.UpdateAsync(data);

                if (data.Details != null)
                {
                    foreach (var item in data.Details)
                    {
                        if (item.RemoteKey > 0)
                        {
                            await dbConnectionAsync.UpdateAsync(item);
                        }
                    }
                }
            }

            return true;
        }

     
    }
}
