using Xunit;

namespace WorkfloPlus.Tests.Doubles
{
    /// <summary>
    /// Tests whose stores close a connection: SqliteDataStoreAsync.CloseConnectionAsync resets sqlite-net's
    /// pool of every open async connection, so they run apart from each other and from all other tests.
    /// </summary>
    [CollectionDefinition("SQLite", DisableParallelization = true)]
    public class SqliteCollection { }
}
