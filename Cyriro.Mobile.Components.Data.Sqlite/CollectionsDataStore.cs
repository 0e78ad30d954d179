/*
 * Runs raw SQL against the collections database through Mono.Data.Sqlite, opening a fresh
 * connection for every call. Each public operation awaits CreateConnectionAsync, runs a single
 * command, and closes the connection in its finally block. The shared semaphore is held only while
 * the factory builds and opens a connection. Results come back as dynamic objects built row by
 * row, a row count, or a success flag. A SqliteException is wrapped in DataStoreException; other
 * exceptions are logged with a connection note and rethrown unchanged.
 */
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Models.Dynamic;
using Mono.Data.Sqlite;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Cyriro.Mobile.Components.Data.Sqlite.Connection
{
    public class CollectionsDataStore : ICollectionsDataStore
    {
        /// <summary>
        /// Static, so one gate is shared by every instance. With a count of 1, only one connection
        /// is created and opened at a time, but commands on connections that are already open are
        /// not held by it.
        /// </summary>
        private static readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);

        private readonly IConnectionFactoryProvider _connectionFactoryProvider;
        private readonly ILogger _logger;

        public CollectionsDataStore(IConnectionFactoryProvider connectionFactoryProvider, ILogger logger)
        {
            _connectionFactoryProvider = connectionFactoryProvider;
            _logger = logger;
        }

        /// <summary>
        /// Only forwards the path to the provider; nothing is cached here, and the next
        /// CreateConnectionAsync asks the provider's factory again.
        /// </summary>
        public void SetStoragePath(string storagePath)
        {
            _connectionFactoryProvider.SetStoragePath(storagePath);
        }

        /// <summary>
        /// Runs the whole sql text as one command inside an explicit transaction and commits before
        /// returning; any non-negative affected-row count is reported as success. On failure the
        /// transaction is rolled back before the exception leaves, and the connection is closed in
        /// every case.
        /// </summary>
        public async Task<bool> RunInTransactionAsync(string sql)
        {
            var connection = await CreateConnectionAsync();
            var transaction = connection.BeginTransaction();
            try
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    var result = await command.ExecuteNonQueryAsync();
                    var success = result >= 0;
                    transaction.Commit();
                    return success;
                }
            }
            catch (SqliteException e)
            {
                transaction.Rollback();
                // SQLite errors are wrapped here without logging; only non-SQLite exceptions reach
                // the logger below.
                throw new DataStoreException("Exception during transaction", e);
            }
            catch (Exception)
            {
                transaction.Rollback();
                var connectionStatus = connection == null ? "Connection is null" : "Connection is not null";
                var message = $"Exception during transaction. {connectionStatus}";
                _logger.Error(message);
                throw;
            }
            finally
            {
                connection.Close();
            }
        }

        /// <summary>
        /// Builds SELECT * over the table with the where fragments joined by AND, and turns each
        /// row into an object through DynamicDataModel. Example: table Items with arguments "a = 1"
        /// and "b = 2" gives SELECT * FROM "Items" WHERE a = 1 AND b = 2; with no arguments the
        /// WHERE clause is left out.
        /// </summary>
        public async Task<IList<object>> ExecuteDynamicQueryAsync(string tableName, params string[] whereArguments)
        {
            var connection = await CreateConnectionAsync();
            try
            {
                using (var command = connection.CreateCommand())
                {
                    var results = new List<object>();
                    var whereString = whereArguments.Any()
                                          ? $"WHERE {whereArguments.Aggregate((current, next) => { return $"{current} AND {next}"; })}"
                                          : string.Empty;

                    // The table name is wrapped in double quotes and any quote inside it is
                    // doubled, so a name such as a"b becomes the identifier "a""b".
                    var query = $"SELECT * FROM \"{tableName?.Replace("\"", "\"\"")}\" {whereString}";

                    command.CommandText = query;

                    var reader = command.ExecuteReader();
                    while (await reader.ReadAsync())
                    {
                        var dynamicModel = new DynamicDataModel();
                        for (var i = 0; i < reader.FieldCount; i++)
                        {
                            string name = reader.GetName(i);
                            // Every column value is stored as its string form, so the resulting
                            // objects carry text rather than the column's numeric or blob type.
                            dynamicModel.Add(name, reader[name].ToString());
                        }

                        results.Add(dynamicModel.ConvertToObject());
                    }

                    return results;
                }
            }
            catch (SqliteException e)
            {
                throw new DataStoreException("Exception during database operation", e);
            }
            catch (Exception)
            {
                var connectionStatus = connection == null ? "Connection is null" : "Connection is not null";
                var message = $"Exception executing query on: \"{tableName}\". {connectionStatus}";
                _logger.Error(message);
                throw;
            }
            finally
            {
                connection.Close();
            }
        }

        /// <summary>
        /// Uses the same table quoting and AND-joined filter as ExecuteDynamicQueryAsync, but
        /// returns only the number of matching rows.
        /// </summary>
        public async Task<int> ExecuteDynamicQueryCountAsync(string tableName, params string[] whereArguments)
        {
            var connection = await CreateConnectionAsync();
            try
            {
                using (var command = connection.CreateCommand())
                {
                    var whereString = whereArguments.Any()
                                          ? $"WHERE {whereArguments.Aggregate((current, next) => { return $"{current} AND {next}"; })}"
                                          : string.Empty;

                    var query = $"SELECT COUNT(*) FROM \"{tableName?.Replace("\"", "\"\"")}\" {whereString}";

                    command.CommandText = query;

                    // SQLite returns COUNT(*) as a 64-bit integer. Convert.ToInt32 narrows it and
                    // throws OverflowException above int.MaxValue, which the general catch logs
                    // and rethrows.
                    return Convert.ToInt32(command.ExecuteScalar());
                }
            }
            catch (SqliteException e)
            {
                throw new DataStoreException("Exception during database operation", e);
            }
            catch (Exception)
            {
                var connectionStatus = connection == null ? "Connection is null" : "Connection is not null";
                var message = $"Exception executing query on: \"{tableName}\". {connectionStatus}";
                _logger.Error(message);
                throw;
            }
            finally
            {
                connection.Close();
            }
        }

        /// <summary>
        /// The name is bound as a parameter rather than spliced into the SQL text. ExecuteScalar
        /// yields null when sqlite_master has no matching row, so null means the table is absent.
        /// Only SqliteException is handled here, so other exceptions pass through without being
        /// logged.
        /// </summary>
        public async Task<bool> CheckTableExistsAsync(string tableName)
        {
            var connection = await CreateConnectionAsync();
            try
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT * FROM sqlite_master WHERE type = 'table' AND name = @tableName";
                    command.Parameters.AddWithValue("@tableName", tableName);
                    var result = await command.ExecuteScalarAsync();
                    return result != null;
                }
            }
            catch (SqliteException e)
            {
                throw new DataStoreException("Exception during database operation", e);
            }
            finally
            {
                connection.Close();
            }
        }

        public async Task<bool> DropTableAsync(string tableName)
        {
            var connection = await CreateConnectionAsync();
            try
            {
                using (var command = connection.CreateCommand())
                {
                    // IF EXISTS turns a missing table into a no-op instead of an error, so the
                    // call also reports success when nothing was dropped.
                    command.CommandText = $"DROP TABLE IF EXISTS \"{tableName?.Replace("\"", "\"\"")}\"";
                    var result = await command.ExecuteNonQueryAsync();
                    var success = result >= 0;
                    return success;
                }
            }
            catch (SqliteException e)
            {
                throw new DataStoreException($"Exception dropping from table: {tableName}", e);
            }
            catch (Exception)
            {
                var connectionStatus = connection == null ? "Connection is null" : "Connection is not null";
                var message = $"Exception dropping table. {connectionStatus}";
                _logger.Error(message);
                throw;
            }
            finally
            {
                connection.Close();
            }
        }

        /// <summary>
        /// Returns an already opened connection that the caller owns and must close; every method
        /// in this class does so in its finally block. The semaphore is released in finally, so a
        /// failing factory or Open call does not leave it held.
        /// </summary>
        public async Task<SqliteConnection> CreateConnectionAsync()
        {
            await _semaphoreSlim.WaitAsync();
            try
            {
                var connection = _connectionFactoryProvider.GetAsyncFactory().CreateCollectionsSqliteConnection();
                connection.Open();
                return connection;
            }
            catch (Exception)
            {
                const string message = "Exception creating connection";
                _logger.Error(message);
                throw;
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }
    }
}
