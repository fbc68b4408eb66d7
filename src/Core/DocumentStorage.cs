/*
 * Keeps scene-of-accident positions in a SQLite file under the data container. Each call opens its
 * own connection through Run, which creates the folder and table first.
 */
using System;
using System.IO;
using VELSARA.Core.Storage;

namespace VELSARA.Core
{
	/// <summary>
	/// The app's documents in its SQLite database (VELSARA.db3 in the data container): the stored
	/// scene-of-accident positions.
	/// </summary>
	public class DocumentStorage
	{
		public static string DatabasePath
		{
			get { return Path.Combine(global::Configuration.Configuration.GetSetting(ConfigurationSettings.SettingsKeyFilePathToLocalDataContainer), "VELSARA.db3"); }
		}

		public void StoreSceneOfAccident(ClosedPositioModel pos)
		{
			Run(db => db.Insert(pos));
		}

		public void DeleteScenesOfAccident()
		{
			// Empties the table but keeps it.
			Run(db => db.Execute("delete from ClosedPositioModel"));
		}

		static void Run(Action<Connection> action)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(DatabasePath));
			var db = new Connection(DatabasePath);
			try
			{
				// Runs before every action, so the first store on a new database has its table.
				db.CreateTable<ClosedPositioModel>();
				action(db);
			}
			finally
			{
				// Closed in finally, so a failing action still releases the file.
				db.Close();
			}
		}
	}

	/// <summary>
	/// A stored scene-of-accident position.
	/// </summary>
	public class ClosedPositioModel
	{
		public int sessionId { get; set; }
		public string userName { get; set; }
		public bool isSent { get; set; }
		public bool isNew { get; set; }
		public double latitude { get; set; }
		public double longitude { get; set; }
		public string locationName { get; set; }
		public string timestamp { get; set; }
		public int userId { get; set; }
	}
}
