/*
 * Exercises three SQLite data stores against a fresh database in a temporary folder per test. The
 * synchronous and asynchronous stores map the Row class to a table and work through insert, find,
 * update and delete. The collections store runs raw SQL scripts and table-name queries. Failures
 * must surface as DataStoreException or be rolled back, and the "SQLite" collection keeps these
 * tests from running side by side.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Cyriro.Mobile.Components.Data;
using Cyriro.Mobile.Components.Data.Sqlite.Connection;
using SQLite;
using WorkfloPlus.Tests.Doubles;
using Xunit;

namespace WorkfloPlus.Tests.Support
{
    [Collection("SQLite")]
    public class DataStoreTests
    {
        /// <summary>
        /// The mapped table; the Guid primary key lets Find, Update and Delete locate a row by Id.
        /// </summary>
        public class Row
        {
            [PrimaryKey]
            public Guid Id { get; set; }
            public string Name { get; set; }
            public int Count { get; set; }
        }

        [Fact]
        public void SqliteDataStore_inserts_queries_updates_and_deletes()
        {
            using var folder = new TempFolder();
            var store = new SqliteDataStore(new TestConnectionFactoryProvider(folder.Path), new TestLogger());
            // The connection must be open before CreateTable or any other call on this store.
            store.CreateConnection();
            Assert.True(store.CreateTable<Row>());
            var a = new Row { Id = Guid.NewGuid(), Name = "a", Count = 1 };
            var b = new Row { Id = Guid.NewGuid(), Name = "b", Count = 2 };
            Assert.True(store.Insert<Row>(new[] { a, b }.ToList()));

            // Find with a predicate returns the matching row; Count == 2 picks b.
            Assert.Equal("b", store.Find<Row>(x => x.Count == 2).Name);
            a.Name = "renamed";
            Assert.True(store.Update(a));
            // Finding by primary key re-reads the row from the database, so the new name shows
            // Update wrote it.
            Assert.Equal("renamed", store.Find<Row>(a.Id).Name);
            Assert.True(store.Delete(b));
            // After b is deleted, only a remains.
            Assert.Single(store.Read<Row>());
            // The table takes the class name, so "Row" is what the existence check looks for.
            Assert.True(store.CheckTableExists(nameof(Row)));
            // SQL errors come back wrapped as DataStoreException, not as the underlying SQLite
            // exception.
            Assert.Throws<DataStoreException>(() => store.ExecuteQuery<Row>("SELECT * FROM Missing"));
            store.CloseConnection();
        }

        [Fact]
        public async Task SqliteDataStoreAsync_rolls_back_a_failed_transaction()
        {
            using var folder = new TempFolder();
            var store = new SqliteDataStoreAsync(new TestConnectionFactoryProvider(folder.Path), new TestLogger());
            await store.CreateConnectionAsync();
            await store.CreateTableAsync<Row>();
            var kept = new Row { Id = Guid.NewGuid(), Name = "kept" };
            Assert.True(await store.InsertAsync(kept));
            Assert.True(await store.CheckTableExistsAsync(nameof(Row)));

            // The insert runs inside the transaction and the exception follows it, so the "lost"
            // row must be rolled back. ThrowsAnyAsync accepts whatever exception type the store
            // rethrows.
            await Assert.ThrowsAnyAsync<Exception>(() => store.RunInTransactionAsync(connection =>
            {
                connection.Insert(new Row { Id = Guid.NewGuid(), Name = "lost" });
                throw new InvalidOperationException("fails inside the transaction");
            }));

            var rows = await store.ReadAsync<Row>();
            // Only the row inserted outside the transaction survives.
            Assert.Equal(new[] { "kept" }, rows.Select(r => r.Name));
            Assert.Equal(1, await store.CountAsync<Row>(r => r.Name == "kept"));
            Assert.True(await store.DeleteAsync(kept));
            // Deleting the last row leaves the table empty.
            Assert.False(await store.AnyAsync<Row>());
            await store.CloseConnectionAsync();
        }

        [Fact]
        public async Task CollectionsDataStore_runs_sql_and_queries_rows_on_Mono_Data_Sqlite()
        {
            using var folder = new TempFolder();
            var store = new CollectionsDataStore(new TestConnectionFactoryProvider(folder.Path), new TestLogger());
            // Several statements in one script run as a single transaction, and the call returns
            // true when all of them succeed.
            Assert.True(await store.RunInTransactionAsync(
                "CREATE TABLE Parts (Code TEXT, Site TEXT); INSERT INTO Parts VALUES ('P1', 'North'); INSERT INTO Parts VALUES ('P2', 'South');"));

            Assert.True(await store.CheckTableExistsAsync("Parts"));
            // The count and query calls take a table name, not SQL: two rows were inserted, so
            // both see 2.
            Assert.Equal(2, await store.ExecuteDynamicQueryCountAsync("Parts"));
            var rows = await store.ExecuteDynamicQueryAsync("Parts");
            Assert.Equal(2, rows.Count);
            // A statement that fails inside the script surfaces as DataStoreException.
            await Assert.ThrowsAsync<DataStoreException>(() => store.RunInTransactionAsync("INSERT INTO Nowhere VALUES (1)"));
            Assert.True(await store.DropTableAsync("Parts"));
            Assert.False(await store.CheckTableExistsAsync("Parts"));
        }
    }
}
