/*
 * Exercises Connection on a fresh database file for each test, in a temporary folder that Dispose
 * deletes. CreateTable over three shapes of Person must migrate columns while keeping rows, and
 * RunInTransaction must either commit, or roll back, rethrow and release its lock.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using VELSARA.Core.Storage;
using Xunit;

namespace VELSARA.Tests
{
	// Three versions of one model type: the table is named after the type, "Person".
	public static class V1 { public class Person { public string Name { get; set; } public long Age { get; set; } } }
	public static class V2 { public class Person { public string Name { get; set; } public long Age { get; set; } public string City { get; set; } } }
	public static class V3 { public class Person { public string Name { get; set; } public string City { get; set; } public string Phone { get; set; } } }

	public class ConnectionTests : IDisposable
	{
		/// <summary>
		/// Created when the instance is built, before the constructor opens the database inside it;
		/// Dispose deletes it recursively.
		/// </summary>
		readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
		readonly Connection db;

		public ConnectionTests()
		{
			db = new Connection(Path.Combine(folder, "app.db"));
		}

		public void Dispose()
		{
			db.Close();
			Directory.Delete(folder, true);
		}

		string[] Names(string sql)
		{
			return db.Query<Connection.TableInfo>(sql).Select(t => t.name).ToArray();
		}

		[Fact]
		public void CreateTableMigratesAddedAndRemovedColumnsKeepingRows()
		{
			db.CreateTable<V1.Person>();
			db.Insert(new V1.Person { Name = "Ann", Age = 30 });
			db.Insert(new V1.Person { Name = "Bo", Age = 40 });

			// City is appended after the existing columns, and the stored ages 30 and 40 are read
			// back unchanged.
			db.CreateTable<V2.Person>();
			Assert.Equal(new[] { "Name", "Age", "City" }, Names("select name from pragma_table_info('Person')"));
			Assert.Equal(new[] { 30L, 40L }, db.Table<V2.Person>().Select(p => p.Age));
			db.Insert(new V2.Person { Name = "Cy", Age = 50, City = "Oslo" });

			// Adds Phone and removes Age in one migration: the table is rebuilt.
			db.CreateTable<V3.Person>();
			Assert.Equal(new[] { "Name", "City", "Phone" }, Names("select name from pragma_table_info('Person')"));
			// sqlite_master must hold nothing but Person, so the rebuild leaves no copy of the old
			// table or any other object behind.
			Assert.Equal(new[] { "Person" }, Names("select name from sqlite_master"));
			var rows = db.Table<V3.Person>();
			Assert.Equal(new[] { "Ann", "Bo", "Cy" }, rows.Select(p => p.Name));
			Assert.Equal("Oslo", rows[2].City);
			db.Insert(new V3.Person { Name = "Di", Phone = "112" });
			Assert.Equal("112", db.Table<V3.Person>()[3].Phone);
		}

		[Fact]
		public void RunInTransactionCommits()
		{
			db.CreateTable<V1.Person>();
			db.RunInTransaction(() =>
			{
				db.Insert(new V1.Person { Name = "Ann" });
				db.Insert(new V1.Person { Name = "Bo" });
			});
			// A second connection sees both rows, so the body's inserts were committed to the file
			// and were not only visible inside db.
			var other = new Connection(Path.Combine(folder, "app.db"));
			Assert.Equal(2, other.Table<V1.Person>().Count);
			other.Close();
		}

		[Fact]
		public async Task RunInTransactionRollsBackRethrowsAndReleasesTheLock()
		{
			db.CreateTable<V1.Person>();
			var thrown = new InvalidOperationException("failed");
			var caught = Assert.Throws<InvalidOperationException>(() => db.RunInTransaction(() =>
			{
				db.Insert(new V1.Person { Name = "Ann" });
				throw thrown;
			}));
			Assert.Same(thrown, caught);
			Assert.Empty(db.Table<V1.Person>());

			// If the failed transaction still held its lock, this call would block; racing it
			// against ten seconds turns a hang into a failed assertion.
			var next = Task.Run(() => db.RunInTransaction(() => db.Insert(new V1.Person { Name = "Bo" })));
			Assert.Same(next, await Task.WhenAny(next, Task.Delay(TimeSpan.FromSeconds(10))));
			Assert.Equal("Bo", db.Table<V1.Person>().Single().Name);
		}
	}
}
