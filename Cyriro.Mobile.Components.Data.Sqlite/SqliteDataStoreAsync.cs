/*
 * Wraps a single sqlite-net SQLiteAsyncConnection and exposes insert, read, update, delete, count,
 * schema, raw-query and schema-version migration calls over it. The connection is built lazily by
 * CreateConnectionAsync through the factory provider and thrown away by CloseConnectionAsync, and
 * both of those run under one static semaphore. Every data method uses the field directly, so
 * CreateConnectionAsync has to run first. Each data method turns an SQLiteException into a
 * DataStoreException without logging it. Any other exception is logged with the connection's null
 * state and rethrown unchanged. Row counts from the library are turned into a bool success, and a
 * shortfall is logged.
 */
using Cyriro.Mobile.Application.Support.Logging;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace Cyriro.Mobile.Components.Data.Sqlite.Connection
{
    public class SqliteDataStoreAsync : IDataStoreAsync
    {
        //Fields
        private SQLiteAsyncConnection _connection;

        /// <summary>
        /// Source of the async factory used by CreateConnectionAsync; SetStoragePath also forwards
        /// to it.
        /// </summary>
        private readonly IConnectionFactoryProvider _connectionFactoryProvider;
        private readonly ILogger _logger;
        /// <summary>
        /// Static with one permit, so it acts as a process-wide lock shared by every instance. Only
        /// CreateConnectionAsync and CloseConnectionAsync take it; the data methods do not wait on
        /// it.
        /// </summary>
        private static readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Opens nothing. Until CreateConnectionAsync runs, _connection is null, so every data
        /// method fails with a NullReferenceException that reaches the generic catch and is logged
        /// as "Connection is null".
        /// </summary>
        public SqliteDataStoreAsync(IConnectionFactoryProvider connectionFactoryProvider, ILogger logger)
        {
            _connectionFactoryProvider = connectionFactoryProvider;
            _logger = logger;
        }

        //Methods
        public void SetStoragePath(string storagePath)
        {
            // The current _connection is left untouched. CreateConnectionAsync only builds a new
            // connection once CloseConnectionAsync has reset the field to null, so a new path can
            // matter only after a close and reopen.
            _connectionFactoryProvider.SetStoragePath(storagePath);
        }

        /// <summary>
        /// sqlite-net runs the action on a synchronous connection inside one transaction. If the
        /// action throws, the transaction is rolled back and the exception comes back out here,
        /// wrapped only when it is an SQLiteException.
        /// </summary>
        public async Task RunInTransactionAsync(Action<SQLiteConnection> action)
        {
            try
            {
                await this._connection.RunInTransactionAsync(action);
            }
            catch (SQLiteException sqliteEx)
            {
                throw new DataStoreException("Exception during transaction", sqliteEx);
            }
            catch (Exception ex)
            {
                // The log records only whether the connection exists. The bare throw rethrows the
                // original exception with its stack trace, so for example a NullReferenceException
                // or an exception thrown by the action reaches the caller unwrapped.
                var connectionStatus = _connection == null ? "Connection is null" : "Connection is not null";
                string logMessage = "Exception during transaction. " + connectionStatus;
                _logger.Error(logMessage);
                throw;
            }
        }

        /// <summary>
        /// Returns true only when the table was newly created. If sqlite-net reports Migrated
        /// instead, meaning an existing table had its columns brought up to date, the call still
        /// succeeds but returns false.
        /// </summary>
        public async Task<bool> CreateTableAsync<T>() where T : class, new()
        {
            try
            {
                var createResult = await this._connection.CreateTableAsync<T>();
                _logger.Info($"CreateTableAsync<{typeof(T).Name}> returned {createResult}");
                return createResult == CreateTableResult.Created;
            }
            catch (SQLiteException sqliteEx)
            {
                throw new DataStoreException($"Exception creating table: {typeof(T)}", sqliteEx);
            }
            catch (Exception ex)
            {
                var connectionStatus = _connection == null ? "Connection is null" : "Connection is not null";
                string logMessage = $"Exception creating table: {typeof(T)}. {connectionStatus}";
                _logger.Error(logMessage);
                throw;
            }
        }

        public async Task<bool> InsertAsync<T>(T item) where T : class, new()
        {
            try
            {
                // sqlite-net returns the number of rows added. For a single item that is 1 on
                // success, so anything not above zero is logged and reported as false, while
                // constraint violations arrive as SQLiteException.
                var insertResult = await this._connection.InsertAsync(item);
                var success = insertResult > 0;
                if (!success)
                {
                    _logger.Error($"InsertAsync<{typeof(T).Name}> returned {insertResult}");
                }

                return success;
            }
            catch (SQLiteException sqliteEx)
            {
                throw new DataStoreException($"Exception creating and inserting into table: {typeof(T)}", sqliteEx);
            }
            catch (Exception ex)
            {
                var connectionStatus = _connection == null ? "Connection is null" : "Connection is not null";
                string logMessage = $"Exception creating and inserting into table: {typeof(T)}. {connectionStatus}";
                _logger.Error(logMessage);
                throw;
            }
        }

        /// <summary>
        /// Succeeds only when every item was inserted. For example, 3 items giving a result of 3
        /// returns true, and a result of 2 logs and returns false. An empty list gives 0 == 0 and
        /// returns true.
        /// </summary>
        public async Task<bool> InsertAllAsync<T>(IList<T> itemList) where T : class, new()
        {
            try
            {
                var insertResult = await this._connection.InsertAllAsync(itemList);
                var success = insertResult == itemList.Count;
                if (!success)
                {
                    _logger.Error($"InsertAllAsync<{typeof(T).Name}> returned {insertResult}");
                }

                return success;
            }
            catch (SQLiteException sqliteEx)
            {
                throw new DataStoreException($"Exception inserting list into table: {typeof(T)}", sqliteEx);
            }
            catch (Exception ex)
            {
                var connectionStatus = _connection == null ? "Connection is null" : "Connection is not null";
                string logMessage = $"Exception inserting list into table: {typeof(T)}. {connectionStatus}";
                _logger.Error(logMessage);
                throw;
            }
        }

        /// <summary>
        /// Runs INSERT OR REPLACE, so an item whose primary key already exists replaces the stored
        /// row rather than failing. Success is any positive row count.
        /// </summary>
        public async Task<bool> InsertOrUpdateAsync<T>(T item) where T : class, new()
        {
            try
            {
                var insertResult = await this._connection.InsertOrReplaceAsync(item);
                var success = insertResult > 0;
                if (!success)
                {
                    _logger.Error($"InsertOrReplaceAsync<{typeof(T).Name}> returned {insertResult}");
                }

                return success;
            }
            catch (SQLiteException sqliteEx)
            {
                throw new DataStoreException($"Exception creating and inserting into table: {typeof(T)}", sqliteEx);
            }
            catch (Exception ex)
            {
                var connectionStatus = _connection == null ? "Connection is null" : "Connection is not null";
                string logMessage = $"Exception creating and inserting into table: {typeof(T)}. {connectionStatus}";
                _logger.Error(logMessage);
                throw;
            }
        }

        /// <summary>
        /// Translates the predicate into SQL and returns the first matching row, or null when
        /// nothing matches; no match is not treated as an error.
        /// </summary>
        public async Task<T> FindAsync<T>(Expression<Func<T, bool>> predicate) where T : class, new()
        {
            try
            {
                return await this._connection.FindAsync<T>(predicate);
            }
            catch (SQLiteException sqliteEx)
            {
                throw new DataStoreException($"Exception finding single record from table: {typeof(T)}", sqliteEx);
            }
            catch (Exception ex)
            {
                var connectionStatus = _connection == null ? "Connection is null" : "Connection is not null";
                string logMessage = $"Exception finding single record from table: {typeof(T)}. {connectionStatus}";
                _logger.Error(logMessage);
                throw;
            }
        }

        /// <summary>
        /// Looks the row up by T's mapped primary key and returns null when no row has that key.
        /// </summary>
        public async Task<T> FindAsync<T>(object primaryKey) where T : class, new()
        {
            try
            {
                return await this._connection.FindAsync<T>(primaryKey);
            }
            catch (SQLiteException sqliteEx)
            {
                throw new DataStoreException($"Exception finding single record from table: {typeof(T)}", sqliteEx);
            }
            catch (Exception ex)
            {
                var connectionStatus = _connection == null ? "Connection is null" : "Connection is not null";
                string logMessage = $"Exception single record from table: {typeof(T)}. {connectionStatus}";
                _logger.Error(logMessage);
                throw;
            }
        }

        /// <summary>
        /// Loads every row of T's table into memory in one list; an empty table gives an empty
        /// list.
        /// </summary>
        public async Task<IList<T>> ReadAsync<T>() where T : class, new()
        {
            try
            {
                return await this._connection.Table<T>().ToListAsync();
            }
            catch (SQLiteException sqliteEx)
            {
                throw new DataStoreException($"Exception reading all from table: {typeof(T)}", sqliteEx);
            }
            catch (Exception ex)
            {
                var connectionStatus = _connection == null ? "Connection is null" : "Connection is not null";
                string logMessage = $"Exception reading all from table: {typeof(T)}. {connectionStatus}";
                _logger.Error(logMessage);
                throw;
            }
        }

        public async Task<IList<T>> ReadAsync<T>(Expression<Func<T, bool>> predicate) where T : class, new()
        {
            try
            {
                // sqlite-net turns the expression into a WHERE clause. An expression it cannot
                // translate fails at run time, and that failure goes through the generic catch
                // rather than becoming a DataStoreException.
                return await this._connection.Table<T>().Where(predicate).ToListAsync();
            }
            catch (SQLiteException sqliteEx)
            {
                throw new DataStoreException($"Exception reading from table: {typeof(T)}", sqliteEx);
            }
            catch (Exception ex)
            {
                var connectionStatus = _connection == null ? "Connection is null" : "Connection is not null";
                string logMessage = $"Exception reading from table: {typeof(T)}. {connectionStatus}";
                _logger.Error(logMessage);
                throw;
            }
        }

        /// <summary>
        /// The row is matched by the item's primary key. If no stored row has that key, the count
        /// is 0, so the call logs and returns false rather than throwing.
        /// </summary>
        public async Task<bool> UpdateAsync<T>(T item) where T : class, new()
        {
            try
            {
                var updateResult = await this._connection.UpdateAsync(item);
                var success = updateResult > 0;
                if (!success)
                {
                    _logger.Error($"UpdateAsync<{typeof(T).Name}> returned {updateResult}");
                }

                return success;
            }
            catch (SQLiteException sqliteEx)
            {
                throw new DataStoreException($"Exception updating table: {typeof(T)}", sqliteEx);
            }
            catch (Exception ex)
            {
                var connectionStatus = _connection == null ? "Connection is null" : "Connection is not null";
                string logMessage = $"Exception updating table: {typeof(T)}. {connectionStatus}";
                _logger.Error(logMessage);
                throw;
            }
        }

        /// <summary>
        /// Compares the updated-row total with the list size. For example, 5 items where one key is
        /// absent give 4, so the call logs and returns false. An empty list gives true.
        /// </summary>
        public async Task<bool> UpdateAllAsync<T>(IList<T> items) where T : class, new()
        {
            try
            {
                var updateResult = await this._connection.UpdateAllAsync(items);
                var success = updateResult == items.Count;
                if (!success)
                {
                    _logger.Error($"UpdateAllAsync<{typeof(T).Name}> returned {updateResult}");
                }

                return success;
            }
            catch (SQLiteException sqliteEx)
            {
                throw new DataStoreException($"Exception updating list in table: {typeof(T)}", sqliteEx);
            }
            catch (Exception ex)
            {
                var connectionStatus = _connection == null ? "Connection is null" : "Connection is not null";
                string logMessage = $"Exception updating list in table: {typeof(T)}. {connectionStatus}";
                _logger.Error(logMessage);
                throw;
            }
        }

        public async Task<bool> DropTableAsync<T>() where T : class, new()
        {
            try
            {
                var dropResult = await this._connection.DropTableAsync<T>();
                // A drop reports no affected rows, so the count is zero or stale and only a negative
                // value is treated as failure.
                var success = dropResult >= 0;
                if (!success)
                {
                    _logger.Error($"DropTableAsync<{typeof(T).Name}> returned {dropResult}");
                }

                return success;
            }
            catch (SQLiteException sqliteEx)
            {
                throw new DataStoreException($"Exception dropping from table: {typeof(T)}", sqliteEx);
            }
            catch (Exception ex)
            {
                var connectionStatus = _connection == null ? "Connection is null" : "Connection is not null";
                string logMessage = $"Exception dropping from table: {typeof(T)}. {connectionStatus}";
                _logger.Error(logMessage);
                throw;
            }
        }

        /// <summary>
        /// Deletes by the item's primary key. An item that is not stored yields 0, which is logged
        /// and returned as false.
        /// </summary>
        public async Task<bool> DeleteAsync<T>(T item) where T : class, new()
        {
            try
            {
                var deleteResult = await this._connection.DeleteAsync(item);
                var success = deleteResult > 0;
                if (!success)
                {
                    _logger.Error($"DeleteAsync<{typeof(T).Name}> returned {deleteResult}");
                }

                return success;
            }
            catch (SQLiteException sqliteEx)
            {
                throw new DataStoreException($"Exception deleting from table: {typeof(T)}", sqliteEx);
            }
            catch (Exception ex)
            {
                var connectionStatus = _connection == null ? "Connection is null" : "Connection is not null";
                string logMessage = $"Exception deleting from table: {typeof(T)}. {connectionStatus}";
                _logger.Error(logMessage);
                throw;
            }
        }

        /// <summary>
        /// Deletes the items one statement at a time, with no enclosing transaction, so an
        /// exception partway through keeps the earlier deletions. A miss does not stop the loop.
        /// For example, with items a, b and c where b is absent, a and c are deleted, one error is
        /// logged and the call returns false. An empty list returns true.
        /// </summary>
        public async Task<bool> DeleteAsync<T>(IList<T> itemList) where T : class, new()
        {
            try
            {
                var success = true;
                foreach (var item in itemList)
                {
                    int deleteResult = await this._connection.DeleteAsync(item);
                    if (deleteResult < 1)
                    {
                        success = false;
                        _logger.Error($"DeleteAsync<{typeof(T).Name}> returned {deleteResult}");
                    }
                }

                return success;
            }
            catch (SQLiteException sqliteEx)
            {
                throw new DataStoreException($"Exception deleting list from table: {typeof(T)}", sqliteEx);
            }
            catch (Exception ex)
            {
                var connectionStatus = _connection == null ? "Connection is null" : "Connection is not null";
                string logMessage = $"Exception deleting list from table: {typeof(T)}. {connectionStatus}";
                _logger.Error(logMessage);
                throw;
            }
        }

        public async Task<bool> AnyAsync<T>() where T : class, new()
        {
            try
            {
                // Counts the whole table with COUNT and compares the total with zero to get a yes
                // or no.
                var count = await this._connection.Table<T>().CountAsync();
                return count > 0;
            }
            catch (SQLiteException sqliteEx)
            {
                throw new DataStoreException($"Exception getting any from table: {typeof(T)}", sqliteEx);
            }
            catch (Exception ex)
            {
                var connectionStatus = _connection == null ? "Connection is null" : "Connection is not null";
                string logMessage = $"Exception getting any from table: {typeof(T)}. {connectionStatus}";
                _logger.Error(logMessage);
                throw;
            }
        }

        public async Task<bool> AnyAsync<T>(Expression<Func<T, bool>> predicate) where T : class, new()
        {
            try
            {
                // Same as the unfiltered overload, except the predicate becomes the WHERE clause
                // of the COUNT query.
                var count = await this._connection.Table<T>().CountAsync(predicate);
                return count > 0;
            }
            catch (SQLiteException sqliteEx)
            {
                throw new DataStoreException($"Exception getting any from table: {typeof(T)}", sqliteEx);
            }
            catch (Exception ex)
            {
                var connectionStatus = _connection == null ? "Connection is null" : "Connection is not null";
                string logMessage = $"Exception getting any from table: {typeof(T)}. {connectionStatus}";
                _logger.Error(logMessage);
                throw;
            }
        }

        /// <summary>
        /// Returns the raw number of rows matching the predicate, 0 when none match.
        /// </summary>
        public async Task<int> CountAsync<T>(Expression<Func<T, bool>> predicate) where T : class, new()
        {
            try
            {
                return await this._connection.Table<T>().CountAsync(predicate);
            }
            catch (SQLiteException sqliteEx)
            {
                throw new DataStoreException($"Exception getting count from table: {typeof(T)}", sqliteEx);
            }
            catch (Exception ex)
            {
                var connectionStatus = _connection == null ? "Connection is null" : "Connection is not null";
                string logMessage = $"Exception getting count from table: {typeof(T)}. {connectionStatus}";
                _logger.Error(logMessage);
                throw;
            }
        }

        /// <summary>
        /// Compares SQLite's user_version header integer with requiredVersion; any difference,
        /// lower or higher, triggers the migration. When the versions already match, the method
        /// returns false, so false covers both "nothing to do" and "migration failed". For example,
        /// with a stored version of 2 and a required version of 3, migration(conn, 2) runs; a true
        /// result commits, user_version is set to 3, and the call returns true.
        /// </summary>
        public async Task<bool> InspectAsync(int requiredVersion, Func<SQLiteConnection, int, bool> migration)
        {
            bool success;
            int currentVersion;
            try
            {
                success = false;
                // A fresh database reports 0 here, which is the value migration receives on first
                // run.
                currentVersion = await this._connection.ExecuteScalarAsync<int>("PRAGMA user_version");
                if (requiredVersion != currentVersion)
                {
                    // The migration runs inside one transaction, so a throw or a false result rolls
                    // every change back and leaves the version unchanged, so the migration runs
                    // again on the next inspection.
                    try
                    {
                        await this._connection.RunInTransactionAsync(connForTransaction =>
                        {
                            success = migration(connForTransaction, currentVersion);
                            if (!success)
                            {
                                // This exception is caught just below and never reaches the
                                // caller; it only makes the transaction helper roll back.
                                throw new SqliteDataStore.MigrationNotCompletedException();
                            }
                        });
                    }
                    catch (SqliteDataStore.MigrationNotCompletedException)
                    {
                        success = false;
                    }

                    if (success)
                    {
                        await this._connection.ExecuteAsync($"PRAGMA user_version={requiredVersion}");
                    }
                }

                return success;
            }
            catch (SQLiteException sqliteEx)
            {
                throw new DataStoreException("Exception during database inspection", sqliteEx);
            }
            catch (Exception ex)
            {
                var connectionStatus = _connection == null ? "Connection is null" : "Connection is not null";
                string logMessage = "Exception during database inspection. " + connectionStatus;
                _logger.Error(logMessage);
                throw;
            }
        }

        /// <summary>
        /// Queries sqlite_master with the name as a bound parameter and reports whether any row
        /// came back. The = comparison on the name column is exact, so the name must match the
        /// stored case.
        /// </summary>
        public async Task<bool> CheckTableExistsAsync(string tableName)
        {
            try
            {
                var result = await this._connection.QueryScalarsAsync<string>("SELECT * FROM sqlite_master WHERE type = 'table' AND name = ?", tableName);
                return result.Any();
            }
            catch (SQLiteException sqliteEx)
            {
                throw new DataStoreException("Exception during database operation", sqliteEx);
            }
            catch (Exception ex)
            {
                var connectionStatus = _connection == null ? "Connection is null" : "Connection is not null";
                string logMessage = "Exception checking if table exists. " + connectionStatus;
                _logger.Error(logMessage);
                throw;
            }
        }

        public async Task<bool> DropTableAsync(string tableName)
        {
            try
            {
                // IF EXISTS means a missing table is not an error, and the result is never
                // negative here, so the method returns true whenever no exception is thrown.
                var result = await this._connection.ExecuteAsync("DROP TABLE IF EXISTS " + QuoteIdentifier(tableName));
                return result >= 0;
            }
            catch (SQLiteException sqliteEx)
            {
                throw new DataStoreException("Exception during database operation", sqliteEx);
            }
            catch (Exception ex)
            {
                var connectionStatus = _connection == null ? "Connection is null" : "Connection is not null";
                string logMessage = "Exception dropping table. " + connectionStatus;
                _logger.Error(logMessage);
                throw;
            }
        }

        /// <summary>
        /// Joins the fragments with AND and reports whether any row matches. For example, ("Items",
        /// "Id = 3", "Name = 'x'") becomes SELECT * FROM "Items" WHERE Id = 3 AND Name = 'x'. Only
        /// the table name is quoted; the fragments go into the SQL exactly as given, so values
        /// inside them need their own quoting. An empty array makes Aggregate throw
        /// InvalidOperationException, which reaches the generic catch.
        /// </summary>
        public async Task<bool> ExecuteSqlAsync(string tableName, params string[] whereArguments)
        {
            try
            {
                var criteria = whereArguments.Aggregate((current, next) => current + " AND " + next);
                var result = await this._connection.QueryScalarsAsync<string>("SELECT * FROM " + QuoteIdentifier(tableName) + " WHERE " + criteria);
                return result.Any();
            }
            catch (SQLiteException sqliteEx)
            {
                throw new DataStoreException("Exception during database operation", sqliteEx);
            }
            catch (Exception ex)
            {
                var connectionStatus = _connection == null ? "Connection is null" : "Connection is not null";
                string logMessage = "Exception executing SQL. " + connectionStatus;
                _logger.Error(logMessage);
                throw;
            }
        }

        /// <summary>
        /// Runs the SQL text as given and maps result columns to T's properties by name.
        /// </summary>
        public async Task<IList<T>> ExecuteQueryAsync<T>(string queryString) where T : class, new()
        {
            try
            {
                return await this._connection.QueryAsync<T>(queryString);
            }
            catch (SQLiteException sqliteEx)
            {
                throw new DataStoreException("Exception during database operation", sqliteEx);
            }
            catch (Exception ex)
            {
                var connectionStatus = _connection == null ? "Connection is null" : "Connection is not null";
                string logMessage = $"Exception executing query: {typeof(T)}. {connectionStatus}";
                _logger.Error(logMessage);
                throw;
            }
        }

        /// <summary>
        /// Calling this again while a connection exists keeps the existing one. Holding the
        /// semaphore stops two concurrent callers from each creating a connection. If the factory
        /// throws, _connection stays null and the exception is logged and rethrown, and the finally
        /// block still releases the semaphore.
        /// </summary>
        public async Task CreateConnectionAsync()
        {
            await _semaphoreSlim.WaitAsync();
            try
            {
                if (_connection is null)
                {
                    _connection = _connectionFactoryProvider.GetAsyncFactory().CreateNativeSqliteConnection();
                    _logger.Info("CreateConnectionAsync: _connection created");
                }
            }
            catch (Exception)
            {
                string logMessage = "Exception creating connection";
                _logger.Error(logMessage);
                throw;
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        /// <summary>
        /// Closes the connection and sets the field to null, so CreateConnectionAsync will build a
        /// new one. If CloseAsync throws, the field keeps the old connection. ResetPool is static
        /// and empties sqlite-net's shared connection pool for the whole process. The forced
        /// collection and wait for finalizers make sure objects still holding native handles are
        /// finalized before the method returns. A second call with no connection does nothing.
        /// </summary>
        public async Task CloseConnectionAsync()
        {
            await _semaphoreSlim.WaitAsync();
            try
            {
                if (!(_connection is null))
                {
                    await _connection.CloseAsync();
                    _connection = null;
                    _logger.Info("CloseConnectionAsync: _connection closed and is now null");
                    SQLiteAsyncConnection.ResetPool();
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }
            catch (Exception)
            {
                string logMessage = "Exception closing connection";
                _logger.Error(logMessage);
                throw;
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        /// <summary>
        /// Wraps the name in double quotes and doubles any quote inside it, treating null as empty.
        /// For example, my"tab becomes "my""tab", which SQLite reads back as the single identifier
        /// my"tab.
        /// </summary>
        private static string QuoteIdentifier(string identifier)
        {
            return "\"" + (identifier ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }
    }
}
