using System;
using System.Linq.Expressions;
using System.Collections.Generic;
using SQLite;

namespace Cyriro.Mobile.Components.Data
{
    /// <summary>
    /// Database synchronous operation interface.
    /// </summary>
    public interface IDataStore
    {
        /// <summary>
        /// Creates a table.
        /// </summary>
        /// <typeparam name="T">Table type.</typeparam>
        /// <param name="transaction">Transaction used.</param>
        /// <returns>True if successful.</returns>
        bool CreateTable<T>(IDataStoreTransaction transaction = null) where T : class, new();

        /// <summary>
        /// Inserts an item to the database.
        /// </summary>
        /// <typeparam name="T">Item type.</typeparam>
        /// <param name="item">Object to add.</param>
        /// <param name="transaction">Transaction used.</param>
        /// <returns>True if successful.</returns>
        bool Insert<T>(T item, IDataStoreTransaction transaction = null) where T : class, new();

        /// <summary>
        /// Inserts a list of items to the database.
        /// </summary>
        /// <typeparam name="T">Item type.</typeparam>
        /// <param name="itemList">List of objects.</param>
        /// <param name="transaction">Transaction used.</param>
        /// <returns>True if successful.</returns>
        bool Insert<T>(IList<T> itemList, IDataStoreTransaction transaction = null) where T : class, new();

        /// <summary>
        /// Inserts or updates an item in the database.
        /// </summary>
        /// <typeparam name="T">Item type.</typeparam>
        /// <param name="item">Object to add or update.</param>
        /// <param name="transaction">Transaction used.</param>
        /// <returns>True if successful.</returns>
        bool InsertOrUpdate<T>(T item, IDataStoreTransaction transaction = null) where T : class, new();

        /// <summary>
        /// Finds an object matching the criteria.
        /// </summary>
        /// <typeparam name="T">Query value type.</typeparam>
        /// <param name="predicate">Query criteria.</param>
        /// <param name="transaction">Transaction used.</param>
        /// <returns>Found object.</returns>
        T Find<T>(Expression<Func<T, bool>> predicate, IDataStoreTransaction transaction = null) where T : class, new();

        /// <summary>
        /// Finds an object.
        /// </summary>
        /// <typeparam name="T">Query value type.</typeparam>
        /// <param name="primaryKey">Primary key to search.</param>
        /// <param name="transaction">Transaction used.</param>
        /// <returns>Found object.</returns>
        T Find<T>(object primaryKey, IDataStoreTransaction transaction = null) where T : class, new();

        /// <summary>
        /// Returns all the values int the table.
        /// </summary>
        /// <typeparam name="T">Value type.</typeparam>
        /// <param name="transaction">Transaction used.</param>
        /// <returns>List of values.</returns>
        IList<T> Read<T>(IDataStoreTransaction transaction = null) where T : class, new();

        /// <summary>
        /// Returns all the values matching a query.
        /// </summary>
        /// <typeparam name="T">Value type.</typeparam>
        /// <param name="predicate">Query criteria.</param>
        /// <param name="transaction">Transaction used.</param>
        /// <returns>List of values.</returns>
        IList<T> Read<T>(Expression<Func<T, bool>> predicate, IDataStoreTransaction transaction = null) where T : class, new();

        /// <summary>
        /// Updates an item in the database.
        /// </summary>
        /// <typeparam name="T">Item type.</typeparam>
        /// <param name="item">Item to update.</param>
        /// <param name="transaction">Transaction used.</param>
        /// <returns>True if successful.</returns>
        bool Update<T>(T item, IDataStoreTransaction transaction = null) where T : class, new();

        /// <summary>
        /// Updates a list of items in the database.
        /// </summary>
        /// <typeparam name="T">Item type.</typeparam>
        /// <param name="items">List of items.</param>
        /// <param name="transaction">Transaction used.</param>
        /// <returns>True if successful.</returns>
        bool UpdateAll<T>(IList<T> items, IDataStoreTransaction transaction = null) where T : class, new();

        /// <summary>
        /// Drops the table.
        /// </summary>
        /// <typeparam name="T">Table type.</typeparam>
        /// <param name="transaction">Transaction used.</param>
        /// <returns>True if successful.</returns>
        bool DropTable<T>(IDataStoreTransaction transaction = null) where T : class, new();

        /// <summary>
        /// Deletes an item.
        /// </summary>
        /// <typeparam name="T">Item type.</typeparam>
        /// <param name="item">Item to delete.</param>
        /// <param name="transaction">Transaction used.</param>
        /// <returns>True on success.</returns>
        bool Delete<T>(T item, IDataStoreTransaction transaction = null) where T : class, new();

        /// <summary>
        /// Deletes an item.
        /// </summary>
        /// <typeparam name="T">Item type.</typeparam>
        /// <param name="primaryKey">The primary key of the item to delete.</param>
        /// <param name="transaction">Transaction used.</param>
        /// <returns>True on success.</returns>
        bool Delete<T>(object primaryKey, IDataStoreTransaction transaction = null) where T : class, new();

        /// <summary>
        /// Deletes a list of items.
        /// </summary>
        /// <typeparam name="T">Item type.</typeparam>
        /// <param name="itemList">List of items to delete.</param>
        /// <param name="transaction">Transaction used.</param>
        /// <returns>True on success.</returns>
        bool Delete<T>(IList<T> itemList, IDataStoreTransaction transaction = null) where T : class, new();

        /// <summary>
        /// Checks if any values exist in the table.
        /// </summary>
        /// <typeparam name="T">Value table.</typeparam>
        /// <param name="transaction">Transaction used.</param>
        /// <returns>True if any.</returns>
        bool Any<T>(IDataStoreTransaction transaction = null) where T : class, new();

        /// <summary>
        /// Checks if any values exist in the table based on a criteria.
        /// </summary>
        /// <typeparam name="T">Value type.</typeparam>
        /// <param name="predicate">Query criteria.</param>
        /// <param name="transaction">Transaction used.</param>
        /// <returns>True if any.</returns>
        bool Any<T>(Expression<Func<T, bool>> predicate, IDataStoreTransaction transaction = null) where T : class, new();

        /// <summary>
        /// Returns the number of items in the table matching a criteria.
        /// </summary>
        /// <typeparam name="T">Value table.</typeparam>
        /// <param name="transaction">Transaction used.</param>
        /// <returns>List count.</returns>
        int Count<T>(Expression<Func<T, bool>> predicate, IDataStoreTransaction transaction = null) where T : class, new();

        /// <summary>
        /// Creates a database connection.
        /// </summary>
        void CreateConnection();

        /// <summary>
        /// Closes the database connection.
        /// </summary>
        void CloseConnection();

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
        bool Inspect(int requiredVersion, Func<SQLiteConnection, int, bool> migration);

        /// <summary>
        /// Checks if table exists.
        /// </summary>
        /// <param name="tableName">Table name.</param>
        /// <returns>True if exist.</returns>
        bool CheckTableExists(string tableName);

        /// <summary>
        /// Drops the table.
        /// </summary>
        /// <param name="tableName">Table name.</param>
        /// <returns>True if successful.</returns>
        bool DropTable(string tableName);

        /// <summary>
        /// Executes an SQL query. For dynamic column names.
        /// </summary>
        /// <param name="tableName">Table name.</param>
        /// <param name="whereArguments">Query criteria.</param>
        /// <returns>True if successful.</returns>
        bool ExecuteSql(string tableName, params string[] whereArguments);

        /// <summary>
        /// Executes an SQL query. For dynamic column names.
        /// </summary>
        /// <param name="queryString">Raw query string.</param>
        /// <typeparam name="T">Item type.</typeparam>
        /// <returns>List of items.</returns>
        IList<T> ExecuteQuery<T>(string queryString) where T : class, new();
    }
}
