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
            var sqlQuery = "select last_insert_rowid()";
            var id = dbConnection.ExecuteScalar<int>(sqlQuery);
            return id;
        }

        public async Task<int> InsertAsync(SQLiteAsyncConnection dbConnectionAsync, CategoryModel data)
        {
            await dbConnectionAsync.InsertAsync(data);
            var sqlQuery = "select last_insert_rowid()";
            var id = await dbConnectionAsync.ExecuteScalarAsync<int>(sqlQuery);
            return id;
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
