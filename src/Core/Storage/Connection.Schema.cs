using VELSARA.Core.Storage.SQLiteBase;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace VELSARA.Core.Storage
{
	public partial class Connection
	{
		// Held by the thread whose transaction runs (BeginTransaction until Commit or Rollback).
		readonly ReaderWriterLockSlim @lock = new ReaderWriterLockSlim();

		public Connection(string databasePath) : base(databasePath)
		{
		}

		/// <summary>
		/// Creates the table for the model type when it is missing; else brings it in line with the type.
		/// </summary>
		public void CreateTable<T>()
		{
			var map = new TableMapping(typeof(T));
			if (GetTableInfo(map.TableName).Any())
				MigrateTable(map);
			else
				CreateTable(map.TableName, map.Columns.Select(c => new ColumnInfo(c.Name)));
		}

		public int Insert(object obj)
		{
			var map = new TableMapping(obj.GetType());
			var places = map.Columns.Select((c, i) => "?" + (i + 1));
			return Execute(String.Format("insert into {0} ({1}) values ({2})", Quote(map.TableName), Names(map.ColumnNames), String.Join(", ", places)),
				map.Columns.Select(c => c.GetValue(obj)).ToArray());
		}

		public List<T> Table<T>() where T : new()
		{
			return Query<T>("select * from " + Quote(new TableMapping(typeof(T)).TableName));
		}

		List<TableInfo> GetTableInfo(string tableName)
		{
			return Query<TableInfo>("select * from pragma_table_info(?1)", tableName);
		}

		void Migrate(TableMapping map, TableMapping.Column column)
		{
			Execute(String.Format("alter table {0} add column {1}", Quote(map.TableName), Quote(column.Name)));
		}

		void CreateTable(string tableName, IEnumerable<ColumnInfo> columns)
		{
			Execute(String.Format("create table {0} ({1})", Quote(tableName), Names(columns.Select(c => c.Name))));
		}

		/// <summary>
		/// Copies the named columns that the mapping has from the table into its rebuild "&lt;table&gt;_v2" (MigrateTable).
		/// </summary>
		void MigrateRows(string tableName, string[] mappedColumns, List<string> columnNames)
		{
			var source = tableName.Substring(0, tableName.Length - "_v2".Length);
			var names = Names(columnNames.Where(mappedColumns.Contains));
			Execute(String.Format("insert into {0} ({1}) select {1} from {2}", Quote(tableName), names, Quote(source)));
		}

		void DropTable(string tableName)
		{
			Execute("drop table " + Quote(tableName));
		}

		void RenameTable(string from, string to)
		{
			Execute(String.Format("alter table {0} rename to {1}", Quote(from), Quote(to)));
		}

		void Executing(string command)
		{
			if (command == "close")
				base.Close();
			else
				Execute(command);
		}

		static string Names(IEnumerable<string> names)
		{
			return String.Join(", ", names.Select(Quote));
		}

		static string Quote(string name)
		{
			return "\"" + name.Replace("\"", "\"\"") + "\"";
		}
	}
}
