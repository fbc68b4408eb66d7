/*
 * Nests an enum named Result, which declares no values, inside the static class SQLite3.
 */
namespace VELSARA.Core.Storage.SQLiteBase
{
	public static class SQLite3
	{
		public enum Result
		{
		}
	}
}
