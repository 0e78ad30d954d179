using SQLite;

namespace Cyriro.Mobile.Components.Data
{
    /// <summary>
    /// Specifies a database transaction.
    /// </summary>
    public class DataStoreTransaction : IDataStoreTransaction
    {
        /// <summary>
        /// Gets or sets the SQLite connection object.
        /// </summary>
        /// <value>
        /// The SQLite connection object.
        /// </value>
        public SQLiteConnection SQLiteConnection { get; set; }

        /// <summary>
        /// Executes the database transaction.
        /// </summary>
        /// <param name="action">The database transaction to execute.</param>
        public void RunInTransaction(System.Action action)
        {
            // SQLiteConnection must be set before this call, or it throws. SQLite-net commits when
            // the action returns and rolls back if it throws, rethrowing the exception.
            SQLiteConnection.RunInTransaction(action);
        }
    }
}
