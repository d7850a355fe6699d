/*
 * Declares the data-access contract for one row type of the local SQLite database. Each operation
 * comes in a blocking form on SQLiteConnection and an awaitable form on SQLiteAsyncConnection. The
 * connection is passed in on every call rather than held.
 */
using SQLite;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PrileRel.Interface
{
    public interface IDAO<T>
    {
        bool Delete(SQLiteConnection dbConnection, int id);

        Task<bool> DeleteAsync(SQLiteAsyncConnection dbConnectionAsync, int id);

        IEnumerable<T> Get(SQLiteConnection dbConnection);

        Task<IEnumerable<T>> GetAsync(SQLiteAsyncConnection dbConnectionAsync);

        int Insert(SQLiteConnection dbConnection, T data);

        Task<int> InsertAsync(SQLiteAsyncConnection dbConnectionAsync, T data);

        bool Update(SQLiteConnection dbConnection, T data);

        Task<bool> UpdateAsync(SQLiteAsyncConnection dbConnectionAsync, T data);
    }
}
