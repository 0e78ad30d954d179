using System;
using SQLite;

namespace Cyriro.Mobile.Components.Data
{
    /// <summary>
    /// Database transaction interface.
    /// </summary>
    public interface IDataStoreTransaction
    {
        /// <summary>
        /// Gets the SQLite connection object.
        /// </summary>
        /// <value>
        /// The SQLite connection object.
        /// </value>
        SQLiteConnection SQLiteConnection { get; }

        /// <summary>
        /// Executes the database transaction.
        /// </summary>
        /// <param name="action">The database transaction to execute.</param>
        void RunInTransaction(Action action);
    }
}
