/*
 * Typed reads, writes and deletes for one row type over a shared async SQLite connection; each
 * call starts a new table query.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SQLite;

namespace ArcGIS.Samples.Storage.Repository
{
    /// <summary>
    /// Table access for one row type over a shared connection; rows are deleted by primary key.
    /// </summary>
    public class GenericRepository<T> where T : new()
    {
        private readonly SQLiteAsyncConnection _db;

        public GenericRepository(SQLiteAsyncConnection db)
        {
            _db = db;
        }

        public AsyncTableQuery<T> Table => _db.Table<T>();

        public Task<List<T>> GetAllAsync() => _db.Table<T>().ToListAsync();

        public Task<List<T>> GetWhereAsync(Expression<Func<T, bool>> predicate) => _db.Table<T>().Where(predicate).ToListAsync();

        public async Task<bool> AnyAsync(Expression<Func<T, bool>> predicate)
        {
            // Fetches at most one matching row rather than loading them all; any match counts as
            // found.
            return await _db.Table<T>().Where(predicate).FirstOrDefaultAsync() != null;
        }

        public Task<int> InsertAsync(T entity) => _db.InsertAsync(entity);

        public Task<int> InsertAllAsync(IEnumerable<T> entities) => _db.InsertAllAsync(entities);

        public Task<int> UpdateAsync(T entity) => _db.UpdateAsync(entity);

        public Task<int> UpdateAllAsync(IEnumerable<T> entities) => _db.UpdateAllAsync(entities);

        public Task<int> DeleteAsync(int id) => _db.DeleteAsync<T>(id);

        public async Task<int> DeleteAllAsync(IEnumerable<int> ids)
        {
            int count = 0;
            // All deletes share one transaction, so an exception part way rolls back the earlier
            // ones; count sums the rows each delete removed, e.g. ids 3 and 9 where only 3 exists
            // give 1.
            await _db.RunInTransactionAsync(connection =>
            {
                foreach (int id in ids)
                {
                    count += connection.Delete<T>(id);
                }
            });
            return count;
        }
    }
}
