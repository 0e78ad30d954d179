/*
 * Declares access to the asynchronous and synchronous connection factories, plus a way to set a
 * storage path.
 */
namespace Cyriro.Mobile.Components.Data.Sqlite.Connection
{
    public interface IConnectionFactoryProvider
    {
        INativeSqliteAsyncConnectionFactory GetAsyncFactory();
        INativeSqliteConnectionFactory GetFactory();
        void SetStoragePath(string storagePath);
    }
}
