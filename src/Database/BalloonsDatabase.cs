/*
 * Wraps one async SQLite connection that holds the Message table, with generic insert, update and
 * clear operations and several Message queries. The constructor blocks until the table exists, so
 * queries can run as soon as an instance is built. ClearAllTable calls ClearTable and catches its
 * failures, logging them through the ICommon service taken from DependencyService.
 */
using System;
using System.Threading.Tasks;
using SQLite;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Balloons.Database
{
    public class BalloonsDatabase
    {
        private readonly SQLiteAsyncConnection _database;
        private ICommon _common = DependencyService.Get<ICommon>();
        public BalloonsDatabase(string dbPath)
        {
            _database = new SQLiteAsyncConnection(dbPath);
            // Wait blocks the constructor until the table is created; creating a table that
            // already exists keeps its rows.
            _database.CreateTableAsync<Message>().Wait();
        }

        public void InitializeExternal()
        {
            CreateTables();
        }

        /// <summary>
        /// InitializeExternal does not await this, so that call returns before the table creation
        /// finishes.
        /// </summary>
        private async void CreateTables()
        {
            await _database.CreateTableAsync<Message>();
        }

        public Task<List<Message>> GetMessageAsync()
        {
            return _database.Table<Message>().ToListAsync();
        }

        public async Task<int> Insert<T>(T record)
        {
            return await _database.InsertAsync(record);
        }

        public async Task<int> InsertAll<T>(List<T> records)
        {
            return await _database.InsertAllAsync(records);
        }

        public async Task<int> InsertOrReplace<T>(T item) where T : class
        {
            return await _database.InsertOrReplaceAsync(item);
        }

        public async Task<int> UpdateItem<T>(T item) where T : class
        {
            return await _database.UpdateAsync(item);
        }

        /// <summary>
        /// Returns false instead of throwing when the delete fails, after logging the exception
        /// message.
        /// </summary>
        public async Task<bool> ClearAllTable()
        {
            try
            {
                await ClearTable("Message");
                return true;
            }
            catch (Exception ex)
            {
                _common.Log(ex.Message);
                return false;
            }
        }

        public async Task<int> ClearTable(string name)
        {
            // Brackets quote the table name and a doubled ']' escapes one inside it, e.g. a]b
            // gives DELETE FROM [a]]b]; a null name yields [].
            return await _database.ExecuteAsync("DELETE FROM [" + name?.Replace("]", "]]") + "]");
        }

        public async Task<List<Message>> GetMessageForSync()
        {
            // Picks unsent rows (sent == 0), newest created first, capped at 250 per call.
            return await _database.Table<Message>().Where(x => x.sent == 0).OrderByDescending(t => t.created).Take(250).ToListAsync();
        }

        public async Task<Message> GetMessageByIdAsync(long messgeId)
        {
            // Gives null when no row has that ID.
            return await _database.Table<Message>().Where(x => x.ID == messgeId).FirstOrDefaultAsync();
        }
    }
}
