/*
 * Wraps one long-lived sqlite-net connection with typed table operations, raw queries and
 * version-based migration. CreateConnection must run before any call that passes no transaction,
 * because every operation otherwise falls back to the shared _connection field; a supplied
 * IDataStoreTransaction lends its own SQLiteConnection instead. Write methods turn the library's
 * row counts into a bool and log the count when it is not the expected one. Every SQLiteException
 * is wrapped in DataStoreException. CloseConnection disposes the connection and clears the field,
 * so a later CreateConnection opens a new one.
 */
using Cyriro.Mobile.Application.Support.Logging;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Cyriro.Mobile.Components.Data.Sqlite.Connection
{
    public class SqliteDataStore : IDataStore
    {
        /// <summary>
        /// Static, so creating and closing connections are serialized across all instances, even
        /// though each instance holds its own _connection.
        /// </summary>
        private static readonly object _connectionCreationLock = new object();

        private SQLiteConnection _connection;
        private readonly IConnectionFactoryProvider _connectionFactoryProvider;
        private readonly ILogger _logger;

        /// <summary>
        /// Thrown only from inside the migration callback in Inspect. This makes RunInTransaction
        /// roll back, and lets Inspect tell a refused migration apart from a SQLite error.
        /// </summary>
        internal sealed class MigrationNotCompletedException : Exception
        {
        }

        public SqliteDataStore(IConnectionFactoryProvider connectionFactoryProvider, ILogger logger)
        {
            _connectionFactoryProvider = connectionFactoryProvider;
            _logger = logger;
        }

        public void SetStoragePath(string storagePath)
        {
            _connectionFactoryProvider.SetStoragePath(storagePath);
        }

        /// <summary>
        /// Returns true only when the table was newly created; when sqlite-net reports an existing
        /// table as migrated, the result is logged and false is returned.
        /// </summary>
        public bool CreateTable<T>(IDataStoreTransaction transaction = null) where T : class, new()
        {
            try
            {
                var result = (transaction?.SQLiteConnection ?? _connection).CreateTable<T>();
                _logger.Info($"CreateTable<{typeof(T).Name}> returned {result}");
                return result == CreateTableResult.Created;
            }
            catch (SQLiteException e)
            {
                throw new DataStoreException($"Exception creating table: {typeof(T)}", e);
            }
        }

        public bool Insert<T>(T item, IDataStoreTransaction transaction = null) where T : class, new()
        {
            try
            {
                // sqlite-net returns the number of inserted rows, so anything below 1 is logged
                // and reported as failure.
                var result = (transaction?.SQLiteConnection ?? _connection).Insert(item);
                var success = result > 0;
                if (!success)
                {
                    _logger.Error($"Insert<{typeof(T).Name}> returned {result}");
                }
                return success;
            }
            catch (SQLiteException e)
            {
                throw new DataStoreException($"Exception creating and inserting into table: {typeof(T)}", e);
            }
        }

        public bool Insert<T>(IList<T> itemList, IDataStoreTransaction transaction = null) where T : class, new()
        {
            try
            {
                var result = (transaction?.SQLiteConnection ?? _connection).InsertAll(itemList);
                // Success requires that the count returned by InsertAll equals the list length. An
                // empty list gives 0 == 0 and counts as success.
                var success = result == itemList.Count;
                if (!success)
                {
                    _logger.Error($"InsertAll<{typeof(T).Name}> returned {result}");
                }
                return success;
            }
            catch (SQLiteException e)
            {
                throw new DataStoreException($"Exception inserting list into table: {typeof(T)}", e);
            }
        }

        /// <summary>
        /// Uses INSERT OR REPLACE semantics: a row with a conflicting key is replaced instead of
        /// raising a constraint error, so this both inserts new items and overwrites existing ones.
        /// </summary>
        public bool InsertOrUpdate<T>(T item, IDataStoreTransaction transaction = null) where T : class, new()
        {
            try
            {
                var result = (transaction?.SQLiteConnection ?? _connection).InsertOrReplace(item);
                var success = result > 0;
                if (!success)
                {
                    _logger.Error($"InsertOrReplace<{typeof(T).Name}> returned {result}");
                }
                return success;
            }
            catch (SQLiteException e)
            {
                throw new DataStoreException($"Exception creating and inserting into table: {typeof(T)}", e);
            }
        }

        public T Find<T>(Expression<Func<T, bool>> predicate, IDataStoreTransaction transaction = null)
            where T : class, new()
        {
            try
            {
                // Returns the first row that matches the predicate, or null when none does, rather
                // than throwing.
                return (transaction?.SQLiteConnection ?? _connection).Find(predicate);
            }
            catch (SQLiteException e)
            {
                throw new DataStoreException($"Exception finding single record from table: {typeof(T)}", e);
            }
        }

        public T Find<T>(object primaryKey, IDataStoreTransaction transaction = null) where T : class, new()
        {
            try
            {
                return (transaction?.SQLiteConnection ?? _connection).Find<T>(primaryKey);
            }
            catch (SQLiteException e)
            {
                throw new DataStoreException($"Exception finding single record from table: {typeof(T)}", e);
            }
        }

        public IList<T> Read<T>(IDataStoreTransaction transaction = null)
            where T : class, new()
        {
            try
            {
                // ToList runs the query at once, so the caller gets a materialized list rather
                // than a lazy query tied to the connection.
                return (transaction?.SQLiteConnection ?? _connection).Table<T>().ToList();
            }
            catch (SQLiteException e)
            {
                throw new DataStoreException($"Exception reading all from table: {typeof(T)}", e);
            }
        }

        public IList<T> Read<T>(Expression<Func<T, bool>> predicate, IDataStoreTransaction transaction = null)
            where T : class, new()
        {
            try
            {
                return (transaction?.SQLiteConnection ?? _connection).Table<T>().Where(predicate).ToList();
            }
            catch (SQLiteException e)
            {
                throw new DataStoreException($"Exception reading from table: {typeof(T)}", e);
            }
        }

        public bool Update<T>(T item, IDataStoreTransaction transaction = null) where T : class, new()
        {
            try
            {
                // Update matches rows by primary key; an item whose key has no row yields 0 and is
                // logged as a failure.
                var result = (transaction?.SQLiteConnection ?? _connection).Update(item);
                var success = result > 0;
                if (!success)
                {
                    _logger.Error($"Update<{typeof(T).Name}> returned {result}");
                }
                return success;
            }
            catch (SQLiteException e)
            {
                throw new DataStoreException($"Exception updating table: {typeof(T)}", e);
            }
        }

        public bool UpdateAll<T>(IList<T> items, IDataStoreTransaction transaction = null) where T : class, new()
        {
            try
            {
                var result = (transaction?.SQLiteConnection ?? _connection).UpdateAll(items);
                // As with the list Insert, success means every item was updated; a single missing
                // row makes the count short and the method returns false.
                var success = result == items.Count;
                if (!success)
                {
                    _logger.Error($"UpdateAll<{typeof(T).Name}> returned {result}");
                }
                return success;
            }
            catch (SQLiteException e)
            {
                throw new DataStoreException($"Exception updating table: {typeof(T)}", e);
            }
        }

        public bool DropTable<T>(IDataStoreTransaction transaction = null) where T : class, new()
        {
            try
            {
                var result = (transaction?.SQLiteConnection ?? _connection).DropTable<T>();
                // Any non-negative result counts as success, so a zero count still returns true.
                var success = result >= 0;
                if (!success)
                {
                    _logger.Error($"DropTable<{typeof(T).Name}> returned {result}");
                }
                return success;
            }
            catch (SQLiteException e)
            {
                throw new DataStoreException($"Exception dropping from table: {typeof(T)}", e);
            }
        }

        public bool Delete<T>(T item, IDataStoreTransaction transaction = null) where T : class, new()
        {
            try
            {
                var result = (transaction?.SQLiteConnection ?? _connection).Delete(item);
                var success = result > 0;
                if (!success)
                {
                    _logger.Error($"Delete<{typeof(T).Name}> returned {result}");
                }
                return success;
            }
            catch (SQLiteException e)
            {
                throw new DataStoreException($"Exception deleting from table: {typeof(T)}", e);
            }
        }

        public bool Delete<T>(object primaryKey, IDataStoreTransaction transaction = null) where T : class, new()
        {
            try
            {
                var result = (transaction?.SQLiteConnection ?? _connection).Delete<T>(primaryKey);
                var success = result > 0;
                if (!success)
                {
                    _logger.Error($"Delete<{typeof(T).Name}> returned {result}");
                }
                return success;
            }
            catch (SQLiteException e)
            {
                throw new DataStoreException($"Exception deleting from table: {typeof(T)}", e);
            }
        }

        /// <summary>
        /// Deletes items one at a time and keeps going after a failure; without a supplied
        /// transaction, each delete stands on its own. Example: with three items where the second
        /// has no row, the first and third are deleted, the second is logged, and false is
        /// returned.
        /// </summary>
        public bool Delete<T>(IList<T> itemList, IDataStoreTransaction transaction = null) where T : class, new()
        {
            try
            {
                var success = true;

                foreach (T item in itemList)
                {
                    var result = (transaction?.SQLiteConnection ?? _connection).Delete(item);
                    if (result < 1)
                    {
                        success = false;
                        _logger.Error($"Delete<{typeof(T).Name}> returned {result}");
                    }
                }

                return success;
            }
            catch (SQLiteException e)
            {
                throw new DataStoreException($"Exception deleting list from table: {typeof(T)}", e);
            }
        }

        public bool Any<T>(IDataStoreTransaction transaction = null) where T : class, new()
        {
            try
            {
                // Decides emptiness by counting the whole table.
                return (transaction?.SQLiteConnection ?? _connection).Table<T>().Count() > 0;
            }
            catch (SQLiteException e)
            {
                throw new DataStoreException($"Exception getting any from table: {typeof(T)}", e);
            }
        }

        public bool Any<T>(Expression<Func<T, bool>> predicate, IDataStoreTransaction transaction = null)
            where T : class, new()
        {
            try
            {
                return (transaction?.SQLiteConnection ?? _connection).Table<T>().Count(predicate) > 0;
            }
            catch (SQLiteException e)
            {
                throw new DataStoreException($"Exception getting any from table: {typeof(T)}", e);
            }
        }

        public int Count<T>(Expression<Func<T, bool>> predicate, IDataStoreTransaction transaction = null)
            where T : class, new()
        {
            try
            {
                return (transaction?.SQLiteConnection ?? _connection).Table<T>().Count(predicate);
            }
            catch (SQLiteException e)
            {
                throw new DataStoreException($"Exception getting count from table: {typeof(T)}", e);
            }
        }

        public bool Inspect(int requiredVersion, Func<SQLiteConnection, int, bool> migration)
        {
            var success = false;

            try
            {
                var currentVersion = _connection.ExecuteScalar<int>("PRAGMA user_version");
                if (requiredVersion != currentVersion)
                {
                    try
                    {
                        _connection.RunInTransaction(() =>
                        {
                            success = migration(_connection, currentVersion);
                            if (!success)
                            {
                                // Throwing here is what makes RunInTransaction roll back the
                                // partial migration; the catch below turns it back into a false
                                // result.
                                throw new MigrationNotCompletedException();
                            }
                        });
                    }
                    catch (MigrationNotCompletedException)
                    {
                        success = false;
                    }

                    if (success)
                    {
                        // Runs after the transaction has committed, so the version only moves when
                        // the migration work was kept; requiredVersion is an int, so the
                        // interpolated text is a plain number.
                        _connection.Execute($"PRAGMA user_version={requiredVersion}");
                    }
                }
            }
            catch (SQLiteException e)
            {
                throw new DataStoreException("Exception during database inspection", e);
            }

            return success;
        }

        public bool CheckTableExists(string tableName)
        {
            try
            {
                // The table name is bound to the ? parameter rather than spliced into the SQL.
                var result = _connection.QueryScalars<string>("SELECT * FROM sqlite_master WHERE type = 'table' AND name = ?", tableName);
                return result.Any();
            }
            catch (SQLiteException e)
            {
                throw new DataStoreException("Exception during database operation", e);
            }
        }

        public bool DropTable(string tableName)
        {
            try
            {
                var result = _connection.Execute($"DROP TABLE IF EXISTS \"{tableName?.Replace("\"", "\"\"")}\"");
                var success = result >= 0;
                return success;
            }
            catch (SQLiteException e)
            {
                throw new DataStoreException("Exception during database operation", e);
            }
        }

        /// <summary>
        /// Joins the where fragments with AND and reports whether the table has at least one
        /// matching row. Aggregate on an empty array throws InvalidOperationException, which is not
        /// caught here, so at least one fragment is required.
        /// </summary>
        public bool ExecuteSql(string tableName, params string[] whereArguments)
        {
            try
            {
                var whereClause = whereArguments.Aggregate((current, next) => { return $"{current} AND {next}"; });
                var result = _connection.QueryScalars<string>($"SELECT * FROM \"{tableName?.Replace("\"", "\"\"")}\" WHERE " + whereClause);

                return result.Any();
            }
            catch (SQLiteException e)
            {
                throw new DataStoreException("Exception during database operation", e);
            }
        }

        public IList<T> ExecuteQuery<T>(string queryString) where T : class, new()
        {
            try
            {
                // sqlite-net maps the result columns onto T's properties by name.
                return _connection.Query<T>(queryString);
            }
            catch (SQLiteException e)
            {
                throw new DataStoreException("Exception during database operation", e);
            }
        }

        /// <summary>
        /// Creates the shared connection only once; later calls keep the existing one until
        /// CloseConnection clears the field.
        /// </summary>
        public void CreateConnection()
        {
            lock (_connectionCreationLock)
            {
                if (_connection == null)
                {
                    _connection = _connectionFactoryProvider.GetFactory().CreateNativeSqliteConnection();
                }
            }
        }

        public void CloseConnection()
        {
            lock (_connectionCreationLock)
            {
                if (_connection == null)
                {
                    return;
                }

                _connection.Close();
                _connection.Dispose();
                _connection = null;

                // After the connection is released, a full collection followed by waiting for
                // finalizers makes all pending finalizers run before the method returns, including
                // any held by native SQLite objects.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }
    }
}
