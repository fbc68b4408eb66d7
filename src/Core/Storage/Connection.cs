/*
 * Keeps a SQLite table in step with its column mapping and guards transactions with a write lock.
 * MigrateTable adds, one at a time, the mapped columns the table lacks. When the table holds
 * columns the mapping lacks, it builds a _v2 table from the kept columns, moves the rows across,
 * drops the old table, vacuums and renames the copy into place. BeginTransaction takes the write
 * lock before the database transaction starts, and Commit, Rollback and Close release it when
 * IsWriteLockHeld reports it held.
 */
using VELSARA.Core.Database;
using VELSARA.Core.Storage.SQLiteBase;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

namespace VELSARA.Core.Storage
{
	public class SQLiteException : System.Exception
	{
		public SQLite3.Result Result
		{
			get;
			private set;
		}
	}

	public partial class Connection : SQLiteConnection
	{
		public IntPtr Handle
		{
			get;
			private set;
		}

		public TimeSpan BusyTimeout
		{
			set
			{
			}
		}

		/// <summary>
		/// Example: a table with a,b,c and a mapping with a,b,d gives addCols d and removeCols c,
		/// so d is added first and then c goes in the rebuild.
		/// </summary>
		void MigrateTable(TableMapping map)
		{
			var currentCols = GetTableInfo(map.TableName);

			var existingCols = currentCols.Select(cc => cc.name);
			var useCols = map.Columns.Select(m => m.Name);
			var addCols = useCols.Except(existingCols);
			// removeCols enumerates the list fetched before the adds, so a column added by Migrate
			// never appears in it.
			var removeCols = existingCols.Except(useCols);

			if (addCols.Any())
			{
				foreach (var name in addCols)
				{
					var column = map.Columns.First(m => m.Name == name);
					Migrate(map, column);
				}
			}
			if (removeCols.Any())
			{
				// col idx map
				var currCols = map.Columns.ToList();
				// Pairs each column of the table as it is after the adds with the mapped column of the
				// same name, dropping those with no match. For table a,b,c and mapping a,b, the pairs are a and b.
				currentCols = GetTableInfo(map.TableName);
				var tupleMap = currentCols.Select(c => Tuple.Create(c, currCols.FirstOrDefault(co => co.Name == c.name))).Where(tm => tm.Item2 != null);

				// v2 - only tied to this table
				var tempName =String.Format("{0}_v2", map.TableName);

				// create and migrate
				CreateTable(tempName, tupleMap.Select(tm => new ColumnInfo(tm.Item2.Name)));

				var srcNames = tupleMap.Select(m => m.Item1.name);
				var targetNames = tupleMap.Select(m => m.Item2.Name);
				if (targetNames.Count() > 0)
				{
					List<string> columnNames;
					// The pairs were matched by name, so the join keeps srcNames as they are. The
					// rebuild runs only when at least one column survives.
					columnNames = srcNames.Join( targetNames,x=>x,y=>y, (x,y) => x).ToList() ;

					if (columnNames.Count > 0) {
						MigrateRows (tempName, map.ColumnNames, columnNames);
						// MigrateRows runs before the old table is dropped, and the drop frees the
						// name that RenameTable then gives to the _v2 table.
						DropTable (map.TableName);
						Execute ("vacuum");
						RenameTable (tempName, map.TableName);
						
					}
				}
			}
		}

		#region Begin Transactions
		public override void BeginTransaction()
		{
			@lock.EnterWriteLock();
			base.BeginTransaction ();
		    
		    }
		#endregion

		#region Rollback Transactions
		public override void Rollback()
		{
			this.Executing("rollback");

			try
			{
				if (@lock.IsWriteLockHeld)
					@lock.ExitWriteLock();
			}
			catch (SynchronizationLockException)
			{

			}
		}
		#endregion

		#region Commit Transactions
		public override void Commit()
		{
			this.Executing("commit");
			try
			{
				if (@lock.IsWriteLockHeld)
					@lock.ExitWriteLock();
			}
			catch (SynchronizationLockException)
			{
			}

		}
		#endregion

		#region Run in Transaction
		/// <summary>
		/// BeginTransaction is paired with Commit, or with Rollback when the action or the commit
		/// throws, and the exception is then passed on.
		/// </summary>
		public override void RunInTransaction(Action action)
		{
			try
			{
				this.BeginTransaction();
				action();
				this.Commit();
			}
			catch (Exception ex)
			{
				this.Rollback();

				throw ex;
			}						
		}
		#endregion


		#region Close Database Connection
		public override void Close()
		{

			try
			{
				if (@lock.IsWriteLockHeld)
					@lock.ExitWriteLock();
			}
			catch (SynchronizationLockException)
			{
			}
			this.Executing("close");
		}
		#endregion

		public class TableInfo
		{
			public int cid
			{
				get;
				set;
			}

			public string name
			{
				get;
				set;
			}

			public string type
			{
				get;
				set;
			}

			public int notnull
			{
				get;
				set;
			}

			public string dflt_value
			{
				get;
				set;
			}

			public int pk
			{
				get;
				set;
			}
		}
	}
}
