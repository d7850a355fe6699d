/*
 * Stores and reads category rows through sqlite-net connections. GetAsync loads the whole
 * CategoryModel table into a list. Insert and InsertAsync add one category and hand back the rowid
 * SQLite gave it, which DataService uses when it caches categories fetched from the API.
 */
using PrileRel.Interface;
using PrileRel.Model;
using SQLite;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PrileRel.Service.Local
{
    public class CategoryDAO : IDAO<CategoryModel>
    {
        public bool Delete(SQLiteConnection dbConnection, int id)
        {
            return true;
        }

        public async Task<bool> DeleteAsync(SQLiteAsyncConnection dbConnectionAsync, int id)
        {
            return true;
        }

        public IEnumerable<CategoryModel> Get(SQLiteConnection dbConnection)
        {
            return new List<CategoryModel>();
        }

        public async Task<IEnumerable<CategoryModel>> GetAsync(SQLiteAsyncConnection dbConnectionAsync)
        {
            return await dbConnectionAsync.Table<CategoryModel>().ToListAsync();
        }


        public int Insert(SQLiteConnection dbConnection, CategoryModel data)
        {
            dbConnection.Insert(data);
            // last_insert_rowid() is tracked per connection, so it must run on the same connection
            // directly after the insert. If the insert throws, this line is never reached and the
            // exception goes to the caller.
            return dbConnection.ExecuteScalar<int>("select last_insert_rowid()");
        }

        public async Task<int> InsertAsync(SQLiteAsyncConnection dbConnectionAsync, CategoryModel data)
        {
            await dbConnectionAsync.InsertAsync(data);
            // The rowid is read on the same async connection just after the insert. Any other
            // insert made on that connection in between would change the value returned here.
            return await dbConnectionAsync.ExecuteScalarAsync<int>("select last_insert_rowid()");
        }

        public bool Update(SQLiteConnection dbConnection, CategoryModel data)
        {
            return true;
        }

        public async Task<bool> UpdateAsync(SQLiteAsyncConnection dbConnectionAsync, CategoryModel data)
        {
            return true;
        }
    }
}
