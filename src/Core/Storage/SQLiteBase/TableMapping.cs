using System;
using System.Linq;
using System.Reflection;

namespace VELSARA.Core.Storage.SQLiteBase
{
	/// <summary>
	/// A model type's table: named after the type, one column for each public property that can be read and set.
	/// </summary>
	public class TableMapping
	{
		public TableMapping(Type type)
		{
			TableName = type.Name;
			Columns = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
				.Where(p => p.CanRead && p.CanWrite)
				.Select(p => new Column(p))
				.ToArray();
			ColumnNames = Columns.Select(c => c.Name).ToArray();
		}

		public string TableName
		{
			get;
			private set;
		}

		public Column[] Columns
		{
			get;
			private set;
		}

		public string[] ColumnNames
		{
			get;
			private set;
		}

		public class Column
		{
			readonly PropertyInfo property;

			public Column(PropertyInfo property)
			{
				this.property = property;
			}

			public string Name
			{
				get { return property.Name; }
			}

			public object GetValue(object obj)
			{
				return property.GetValue(obj);
			}
		}
	}
}
