/*
 * Updates one sale-line row in the local SQLite database and returns true whenever UpdateAsync
 * completes without throwing.
 */
using PrileRel.Model;
using SQLite;
using System.Threading.Tasks;

namespace PrileRel.Service.Local
{
    public class ProductSaleDetailDAO
    {
        public async Task<bool> UpdateAsync(SQLiteAsyncConnection dbConnectionAsync, ProductSaleDetailModel data)
        {
            await dbConnectionAsync.UpdateAsync(data);
            return true;
        }
    }
}
