/*
 * Reads and writes PrinterModel rows of the local SQLite database through a connection supplied on
 * each call, awaiting sqlite-net's async API.
 */
using PrileRel.Model;
using SQLite;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PrileRel.Service.Local
{
    public class PrinterDAO
    {
        public async Task<IEnumerable<PrinterModel>> GetAsync(SQLiteAsyncConnection dbConnectionAsync)
        {
            return await dbConnectionAsync.Table<PrinterModel>().ToListAsync();
        }

        public async Task<int> InsertAsync(SQLiteAsyncConnection dbConnectionAsync, PrinterModel data)
        {
            await dbConnectionAsync.InsertAsync(data);
            // last_insert_rowid is per database connection, so this gives this insert's key only
            // if no other insert runs between the two awaits.
            return await dbConnectionAsync.ExecuteScalarAsync<int>("select last_insert_rowid()");
        }

        public async Task<bool> UpdateAsync(SQLiteAsyncConnection dbConnectionAsync, PrinterModel data)
        {
            await dbConnectionAsync.UpdateAsync(data);
            // True whatever UpdateAsync reports; only an exception from it reaches the caller as
            // failure.
            return true;
        }
    }
}
