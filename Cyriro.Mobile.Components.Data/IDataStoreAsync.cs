using System;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Threading.Tasks;
using SQLite;

namespace Cyriro.Mobile.Components.Data
{
    /// <summary>
    /// Database asynchronous operation interface.
    /// </summary>
    public interface IDataStoreAsync
    {
        /// <summary>
        /// Executes a transaction.
        /// </summary>
        Task RunInTransactionAsync(Action<SQLiteConnection> action);

        /// <summary>
        /// Creates a table.
        /// </summary>
        /// <typeparam name="T">Table type.</typeparam>
        /// <returns>True if successful.</returns>
        Task<bool> CreateTableAsync<T>() where T : class, new();

        /// <summary>
        /// Inserts an item to the database.
        /// </summary>
        /// <typeparam name="T">Item type.</typeparam>
        /// <param name="item">Object to add.</param>
        /// <returns>True if successful.</returns>
        Task<bool> InsertAsync<T>(T item) where T : class, new();

        /// <summary>
        /// Inserts a list of items to the database.
        /// </summary>
        /// <typeparam name="T">Item type.</typeparam>
        /// <param name="itemList">List of objects.</param>
        /// <returns>True if successful.</returns>
        Task<bool> InsertAllAsync<T>(IList<T> itemList) where T : class, new();

        /// <summary>
        /// Inserts or updates an item in the database.
        /// </summary>
        /// <typeparam name="T">Item type.</typeparam>
        /// <param name="item">Object to add or update.</param>
        /// <returns>True if successful.</returns>
        Task<bool> InsertOrUpdateAsync<T>(T item) where T : class, new();

        /// <summary>
        /// Finds an object matching the criteria.
        /// </summary>
        /// <typeparam name="T">Query value type.</typeparam>
        /// <param name="predicate">Query criteria.</param>
        /// <returns>Found object.</returns>
        Task<T> FindAsync<T>(Expression<Func<T, bool>> predicate) where T : class, new();

        /// <summary>
        /// Finds an object.
        /// </summary>
        /// <typeparam name="T">Query value type.</typeparam>
        /// <param name="primaryKey">Primary key to search.</param>
        /// <returns>Found object.</returns>
        Task<T> FindAsync<T>(object primaryKey) where T : class, new();

        /// <summary>
        /// Returns all the values int the table.
        /// </summary>
        /// <typeparam name="T">Value type.</typeparam>
        /// <returns>List of values.</returns>
        Task<IList<T>> ReadAsync<T>() where T : class, new();

        /// <summary>
        /// Returns all the values matching a query.
        /// </summary>
        /// <typeparam name="T">Value type.</typeparam>
        /// <param name="predicate">Query criteria.</param>
        /// <returns>List of values.</returns>
        Task<IList<T>> ReadAsync<T>(Expression<Func<T, bool>> predicate) where T : class, new();

        /// <summary>
        /// Updates an item in the database.
        /// </summary>
        /// <typeparam name="T">Item type.</typeparam>
        /// <param name="item">Item to update.</param>
        /// <returns>True if successful.</returns>
        Task<bool> UpdateAsync<T>(T item) where T : class, new();

        /// <summary>
        /// Updates a list of items in the database.
        /// </summary>
        /// <typeparam name="T">Item type.</typeparam>
        /// <param name="items">List of items.</param>
        /// <returns>True if successful.</returns>
        Task<bool> UpdateAllAsync<T>(IList<T> items) where T : class, new();

        /// <summary>
        /// Drops the table.
        /// </summary>
        /// <typeparam name="T">Table type.</typeparam>
        /// <returns>True if successful.</returns>
        Task<bool> DropTableAsync<T>() where T : class, new();

        /// <summary>
        /// Deletes an item.
        /// </summary>
        /// <typeparam name="T">Item type.</typeparam>
        /// <param name="item">Item to delete.</param>
        /// <returns>True on success.</returns>
        Task<bool> DeleteAsync<T>(T item) where T : class, new();

        /// <summary>
        /// Deletes a list of items.
        /// </summary>
        /// <typeparam name="T">Item type.</typeparam>
        /// <param name="itemList">List of items to delete.</param>
        /// <returns>True on success.</returns>
        Task<bool> DeleteAsync<T>(IList<T> itemList) where T : class, new();

        /// <summary>
        /// Checks if any values exist in the table.
        /// </summary>
        /// <typeparam name="T">Value table.</typeparam>
        /// <returns>True if any.</returns>
        Task<bool> AnyAsync<T>() where T : class, new();

        /// <summary>
        /// Checks if any values exist in the table based on a criteria.
        /// </summary>
        /// <typeparam name="T">Value type.</typeparam>
        /// <param name="predicate">Query criteria.</param>
        /// <returns>True if any.</returns>
        Task<bool> AnyAsync<T>(Expression<Func<T, bool>> predicate) where T : class, new();

        /// <summary>
        /// Returns the number of items in the table matching a criteria.
        /// </summary>
        /// <typeparam name="T">Value table.</typeparam>
        /// <returns>List count.</returns>
        Task<int> CountAsync<T>(Expression<Func<T, bool>> predicate) where T : class, new();

        /// <summary>
        /// Creates a database connection.
        /// </summary>
        Task CreateConnectionAsync();

        /// <summary>
        /// Closes the database connection.
        /// </summary>
        Task CloseConnectionAsync();

        /// <summary>
        /// Sets the storage path for the database.
        /// </summary>
        /// <param name="storagePath">Path to database.</param>
        void SetStoragePath(string storagePath);

        /// <summary>
        /// Checks if database schema matches a version. If not, executes migration.
        /// </summary>
        /// <param name="requiredVersion">Required version</param>
        /// <param name="migration">Migration action.</param>
        Task<bool> InspectAsync(int requiredVersion, Func<SQLiteConnection, int, bool> migration);

        /// <summary>
        /// Checks if table exists.
        /// </summary>
        /// <param name="tableName">Table name.</param>
        /// <returns>True if exist.</returns>
        Task<bool> CheckTableExistsAsync(string tableName);

        /// <summary>
        /// Drops the table.
        /// </summary>
        /// <param name="tableName">Table name.</param>
        /// <returns>True if successful.</returns>
        Task<bool> DropTableAsync(string tableName);

        /// <summary>
        /// Executes an SQL query. For dynamic column names.
        /// </summary>
        /// <param name="tableName">Table name.</param>
        /// <param name="whereArguments">Query criteria.</param>
        /// <returns>True if successful.</returns>
        Task<bool> ExecuteSqlAsync(string tableName, params string[] whereArguments);

        /// <summary>
        /// Executes an SQL query. For dynamic column names.
        /// </summary>
        /// <param name="queryString">Raw query string.</param>
        /// <typeparam name="T">Item type.</typeparam>
        /// <returns>List of items.</returns>
        Task<IList<T>> ExecuteQueryAsync<T>(string queryString) where T : class, new();
    }
}
