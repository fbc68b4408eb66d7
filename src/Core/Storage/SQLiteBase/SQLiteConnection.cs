using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace VELSARA.Core.Storage.SQLiteBase
{
	/// <summary>
	/// The app's thin SQLite layer: a connection to one database file. The SQL is run by Microsoft.Data.Sqlite
	/// (its bundled native SQLite).
	/// </summary>
	public class SQLiteConnection
	{
		readonly SqliteConnection connection;

		public SQLiteConnection(string databasePath)
		{
			// No pooling, so that Close really closes the file.
			var builder = new SqliteConnectionStringBuilder { DataSource = databasePath, Pooling = false };
			connection = new SqliteConnection(builder.ToString());
			connection.Open();
		}

		/// <summary>
		/// Runs a statement; args are bound in order to its parameters ?1, ?2, ... Returns the rows changed.
		/// </summary>
		public int Execute(string query, params object[] args)
		{
			using (var command = CreateCommand(query, args))
			{
				return command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Runs a query; each row becomes a T whose properties are set from the columns of the same name.
		/// </summary>
		public List<T> Query<T>(string query, params object[] args) where T : new()
		{
			var rows = new List<T>();
			using (var command = CreateCommand(query, args))
			using (var reader = command.ExecuteReader())
			{
				while (reader.Read())
				{
					var row = new T();
					for (int i = 0; i < reader.FieldCount; i++)
					{
						var property = typeof(T).GetProperty(reader.GetName(i));
						if (property != null && !reader.IsDBNull(i))
						{
							var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
							property.SetValue(row, Convert.ChangeType(reader.GetValue(i), type));
						}
					}
					rows.Add(row);
				}
			}
			return rows;
		}

		SqliteCommand CreateCommand(string query, object[] args)
		{
			var command = connection.CreateCommand();
			command.CommandText = query;
			for (int i = 0; i < args.Length; i++)
				command.Parameters.AddWithValue("?" + (i + 1), args[i] ?? DBNull.Value);
			return command;
		}

		public virtual void BeginTransaction()
		{
			Execute("begin transaction");
		}

		public virtual void Commit()
		{
		}

		public virtual void Rollback()
		{
		}

		public virtual void RunInTransaction(Action action)
		{
		}

		public virtual void Close()
		{
			connection.Close();
		}

		public class ColumnInfo
		{
			public ColumnInfo(string name)
			{
				Name = name;
			}

			public string Name
			{
				get;
				private set;
			}
		}
	}
}
