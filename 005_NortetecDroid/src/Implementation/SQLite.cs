/*
 * Opens sqlite-net connections to three separate database files in the app's personal folder: a
 * general one, one for charging stations and one for searches. Each call builds a new connection
 * from scratch, and the caller owns it and closes it. Because each file is separate, tables never
 * mix between them.
 */
using SQLite;
using System;
using System.IO;
using Nortetec.Droid;
using Nortetec.Droid.Implementation;
using Nortetec.Interfaces;
using static SQLite.SQLiteConnectionString;

[assembly: Xamarin.Forms.Dependency(typeof(Nortetec.Droid.Implementation.SQLite))]
namespace Nortetec.Droid.Implementation
{
    public class SQLite : ISQLite
    {
        public SQLiteConnection GetConnection()
        {
            var sqliteFilename = "NORTETEC.db3";
            // On Android, Personal resolves to the app's private files directory, so the file is
            // not visible to other apps.
            string documentsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal); // Documents folder
            var path = Path.Combine(documentsPath, sqliteFilename);
            // The false argument stores DateTime values as strings instead of ticks, and files
            // must keep the same setting.
            return new SQLiteConnection(path, false);
        }

        /// <summary>
        /// Uses the same folder and DateTime setting as GetConnection. Only the file name differs.
        /// </summary>
        public SQLiteConnection GetChargingStationConnection()
        {
            var sqliteFilename = "NORTETEC_CHARGINGSTATIONS.db3";
            string documentsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal); // Documents folder
            var path = Path.Combine(documentsPath, sqliteFilename);
            return new SQLiteConnection(path, false);
        }

        /// <summary>
        /// Also matches GetConnection except for the file name, so this search data stays apart
        /// from the other two databases.
        /// </summary>
        public SQLiteConnection GetSearchDBConnection()
        {
            var sqliteFilename = "NORTETEC_SEARCHDB.db3";
            string documentsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal); // Documents folder
            var path = Path.Combine(documentsPath, sqliteFilename);
            return new SQLiteConnection(path, false);
        }
    }
}
