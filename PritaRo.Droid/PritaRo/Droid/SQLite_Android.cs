/*
 * Opens the app's SQLite database file in the personal folder, creating it if absent, and returns
 * a new connection on each call. FullMutex serialises use of that connection across threads. The
 * caller owns each connection and must dispose it.
 */
using System;
using System.IO;

using SQLite;

[assembly: Xamarin.Forms.Dependency(typeof(PritaRo.Droid.SQLite_Android))]

namespace PritaRo.Droid
{
	public class SQLite_Android : ISQLite
	{
		public SQLite_Android()
		{
		}
		public SQLiteConnection GetConnection()
		{
			var sqliteFilename = "SQLite_db.db3";
			string documentsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal); // Documents folder
			string path = Path.Combine(documentsPath, sqliteFilename);

			var conn = new SQLite.SQLiteConnection(path, SQLite.SQLiteOpenFlags.ReadWrite | SQLite.SQLiteOpenFlags.Create | SQLite.SQLiteOpenFlags.FullMutex);



			// Return the database connection
			return conn;
		}

	}
}
