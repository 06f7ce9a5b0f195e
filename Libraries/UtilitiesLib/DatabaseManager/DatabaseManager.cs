using System;
using System.IO;
using System.Reflection;
using Microsoft.Data.Sqlite;

namespace UtilitiesLib.DatabaseManager
{
    /// <summary>
    /// The program's local SQLite database, kept in the user's local application-data folder.
    /// </summary>
    public static class DatabaseManager
    {
        /// <summary>
        /// Full path of the database file; null until SetupDefaultDatabase has run.
        /// </summary>
        public static string DatabasePath { get; private set; }

        /// <summary>
        /// Creates, or opens if it exists, the database "&lt;databaseName&gt;.db" in
        /// LocalApplicationData/&lt;assembly name&gt;, and makes it the one DatabaseObject uses.
        /// </summary>
        public static void SetupDefaultDatabase(string databaseName, Assembly assembly)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), assembly.GetName().Name);
            Directory.CreateDirectory(folder);
            DatabasePath = Path.Combine(folder, databaseName + ".db");
            using (Open())
            {
            }
        }

        internal static SqliteConnection Open()
        {
            if (DatabasePath == null)
            {
                throw new InvalidOperationException("The database has not been set up: call SetupDefaultDatabase first.");
            }
            var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = DatabasePath }.ToString());
            connection.Open();
            return connection;
        }
    }
}
