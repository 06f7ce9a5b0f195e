/*
 * Stores records of a subclass T in a SQLite table named after T, using reflection over T's public
 * read-write properties as the columns. Every public operation opens its connection through
 * OpenTable, which first creates the table if it is missing, so
 * DatabaseManager.SetupDefaultDatabase must have run before any call. LoadAll reads each row and
 * converts its values back to the property types. Load filters and sorts those records in memory.
 * Save inserts or updates according to Id and writes the row key back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Microsoft.Data.Sqlite;

namespace UtilitiesLib.DatabaseManager
{
    /// <summary>
    /// A record kept in a table of the default database named after T, one column per public
    /// read-write property (string, bool, whole number, double or DateTime, nullable or not).
    /// </summary>
    public abstract class DatabaseObject<T> where T : DatabaseObject<T>, new()
    {
        private static readonly PropertyInfo[] s_Columns = typeof(T).GetProperties()
            .Where(x => x.CanRead && x.CanWrite && x.Name != nameof(Id)).ToArray();

        /// <summary>
        /// Row key; 0 until the record is first saved.
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Every record of the table.
        /// </summary>
        public static List<T> LoadAll()
        {
            var records = new List<T>();
            using (var connection = OpenTable())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = $"SELECT Id, {string.Join(", ", s_Columns.Select(x => $"\"{x.Name}\""))} FROM \"{typeof(T).Name}\"";
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var record = new T { Id = reader.GetInt64(0) };
                        for (int i = 0; i < s_Columns.Length; i++)
                        {
                            // Column 0 of the reader is Id, so property i reads column i + 1.
                            s_Columns[i].SetValue(record, FromColumn(reader.GetValue(i + 1), s_Columns[i].PropertyType));
                        }
                        records.Add(record);
                    }
                }
            }
            return records;
        }

        /// <summary>
        /// At most count records that pass the filter, sorted by the key.
        /// </summary>
        public static List<T> Load<TKey>(Func<T, bool> filter, Func<T, TKey> orderBy, bool descending, int count)
        {
            // Every row is loaded before filtering, sorting and taking count; a count of 0 gives
            // an empty list.
            var passed = LoadAll().Where(filter);
            return (descending ? passed.OrderByDescending(orderBy) : passed.OrderBy(orderBy)).Take(count).ToList();
        }

        /// <summary>
        /// Inserts the record, or updates its row once it has one.
        /// </summary>
        public void Save()
        {
            using (var connection = OpenTable())
            using (var command = connection.CreateCommand())
            {
                var names = s_Columns.Select(x => $"\"{x.Name}\"").ToArray();
                var parameters = s_Columns.Select((x, i) => $"@p{i}").ToArray();
                // Id 0 marks a record never saved. INSERT then selects the new rowid, and UPDATE
                // selects @id, so ExecuteScalar yields the row key either way.
                command.CommandText = Id == 0
                    ? $"INSERT INTO \"{typeof(T).Name}\" ({string.Join(", ", names)}) VALUES ({string.Join(", ", parameters)}); SELECT last_insert_rowid();"
                    : $"UPDATE \"{typeof(T).Name}\" SET {string.Join(", ", names.Select((x, i) => $"{x} = {parameters[i]}"))} WHERE Id = @id; SELECT @id;";
                for (int i = 0; i < s_Columns.Length; i++)
                {
                    command.Parameters.AddWithValue(parameters[i], ToColumn(s_Columns[i].GetValue(this)));
                }
                // Added for INSERT as well, where the text does not use it.
                command.Parameters.AddWithValue("@id", Id);
                Id = (long)command.ExecuteScalar();
            }
        }

        private static SqliteConnection OpenTable()
        {
            var connection = DatabaseManager.Open();
            using (var command = connection.CreateCommand())
            {
                // Columns are declared without a type, so SQLite keeps whatever ToColumn hands it.
                command.CommandText = $"CREATE TABLE IF NOT EXISTS \"{typeof(T).Name}\" (Id INTEGER PRIMARY KEY AUTOINCREMENT{string.Concat(s_Columns.Select(x => $", \"{x.Name}\""))})";
                command.ExecuteNonQuery();
            }
            return connection;
        }

        private static object ToColumn(object value) => value switch
        {
            null => DBNull.Value,
            DateTime time => time.ToString("o", CultureInfo.InvariantCulture),
            _ => value
        };

        private static object FromColumn(object value, System.Type type)
        {
            // A nullable property such as int? is converted to int. A DBNull cell returns null.
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (value is DBNull)
            {
                return null;
            }
            if (type == typeof(DateTime))
            {
                return DateTime.Parse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }
            // Converts SQLite's stored integers to the property's type, for example to int or
            // bool.
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
