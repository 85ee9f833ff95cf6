using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;

namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// A data layer for one kind of data. Its lists are filled by the caller. For a merge into a
    /// backup it is made with the current backup's folder: it finds its database there
    /// (dbKeyName, isOverTenVersion) and works on a copy of it (dbPath), which the device classes
    /// copy back over the backup's file.
    /// </summary>
    public abstract partial class AbstractData
    {
        public int SuccessCount { get; protected set; }
        public int DelSuccessCount { get; protected set; }
        public int RepeatCount { get; protected set; }

        public Version _sourceVersion;
        public bool isOverTenVersion;
        public string dbKeyName;
        public string dbPath;

        /// <summary>
        /// The same database in the source backup, found by GetSourceBackupInfo.
        /// </summary>
        protected string sourceDbPath;

        protected AbstractData()
        {
        }

        protected AbstractData(string currentBackupPath, string domain, string relativePath)
        {
            dbKeyName = CreateManifestFileKey(domain + "-" + relativePath);
            isOverTenVersion = File.Exists(Path.Combine(currentBackupPath, "Manifest.db"));
            string currentDbPath = BackupFilePath(currentBackupPath, dbKeyName, isOverTenVersion);
            if (File.Exists(currentDbPath))
            {
                dbPath = Path.Combine(Path.GetTempPath(), "RecoveryBLL", Guid.NewGuid().ToString("N"), dbKeyName);
                Directory.CreateDirectory(Path.GetDirectoryName(dbPath));
                File.Copy(currentDbPath, dbPath);
            }
        }

        /// <summary>
        /// A file of a backup: flat below iOS 10, in the sub-folder named by its key's first two
        /// characters from iOS 10.
        /// </summary>
        public static string BackupFilePath(string backupPath, string key, bool isOverTenVersion)
        {
            return isOverTenVersion ? Path.Combine(backupPath, key.Substring(0, 2), key) : Path.Combine(backupPath, key);
        }

        /// <summary>
        /// Notes the source's version and finds the same database in the source backup; false when
        /// it is not there. Without a source path (a deleted-only insert) there is nothing to find.
        /// </summary>
        public bool GetSourceBackupInfo(Version backupiOSVersion, string sourceBackupPath)
        {
            _sourceVersion = backupiOSVersion;
            if (string.IsNullOrEmpty(sourceBackupPath))
            {
                return true;
            }
            sourceDbPath = BackupFilePath(sourceBackupPath, dbKeyName, backupiOSVersion.Major >= 10);
            return File.Exists(sourceDbPath);
        }

        /// <summary>
        /// The working copy, with the source database attached as "src" when there is one.
        /// </summary>
        protected SQLiteConnection OpenWorkingCopy()
        {
            SQLiteConnection connection = OpenDatabase(dbPath);
            if (File.Exists(sourceDbPath))
            {
                Execute(connection, "ATTACH DATABASE @p0 AS src", sourceDbPath);
            }
            return connection;
        }

        protected static object Execute(SQLiteConnection connection, string sql, params object[] values)
        {
            using (SQLiteCommand command = new SQLiteCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                }
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// The columns that the table has in both databases.
        /// </summary>
        private static List<string> SharedColumns(SQLiteConnection connection, string table)
        {
            Func<string, List<string>> columns = schema =>
            {
                List<string> names = new List<string>();
                using (SQLiteCommand command = new SQLiteCommand(string.Format("PRAGMA {0}.table_info(\"{1}\")", schema, table), connection))
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        names.Add(reader.GetString(1));
                    }
                }
                return names;
            };
            return columns("main").Intersect(columns("src")).ToList();
        }

        /// <summary>
        /// Copies the rows with the given keys from the source's table into the working copy with
        /// new keys, with every column they have; a row whose identity value the copy already
        /// holds counts as a repeat and is not copied. Gives each copied row's old key → new key.
        /// </summary>
        protected Dictionary<long, long> CopyRows(SQLiteConnection connection, string table, string keyColumn, string identityColumn,
            IEnumerable<long> keys)
        {
            Dictionary<long, long> newKeys = new Dictionary<long, long>();
            foreach (long key in keys)
            {
                object identity = Execute(connection, string.Format("SELECT \"{0}\" FROM src.\"{1}\" WHERE \"{2}\" = @p0", identityColumn, table, keyColumn), key);
                if (identity == null)
                {
                    continue;
                }
                if (identity != DBNull.Value && Convert.ToInt64(Execute(connection, string.Format("SELECT COUNT(*) FROM main.\"{0}\" WHERE \"{1}\" = @p0", table, identityColumn), identity)) > 0)
                {
                    RepeatCount++;
                    continue;
                }
                newKeys[key] = CopyRow(connection, table, keyColumn, key);
                SuccessCount++;
            }
            return newKeys;
        }

        /// <summary>
        /// Copies one row of the source's table into the working copy; gives its new key.
        /// </summary>
        protected long CopyRow(SQLiteConnection connection, string table, string keyColumn, long key)
        {
            string columnList = string.Join(", ", SharedColumns(connection, table).FindAll(c => c != keyColumn).Select(c => "\"" + c + "\""));
            Execute(connection, string.Format("INSERT INTO main.\"{0}\" ({1}) SELECT {1} FROM src.\"{0}\" WHERE \"{2}\" = @p0", table, columnList, keyColumn), key);
            return connection.LastInsertRowId;
        }

        /// <summary>
        /// The key of the working copy's row whose match columns hold the values of the source's
        /// row, which is copied when there is none.
        /// </summary>
        protected long FindOrCopyRow(SQLiteConnection connection, string table, string keyColumn, long sourceKey, params string[] matchColumns)
        {
            object[] values = matchColumns.Select(c => Execute(connection, string.Format("SELECT \"{0}\" FROM src.\"{1}\" WHERE \"{2}\" = @p0", c, table, keyColumn), sourceKey)).ToArray();
            string where = string.Join(" AND ", matchColumns.Select((c, i) => string.Format("\"{0}\" = @p{1}", c, i)));
            object existing = Execute(connection, string.Format("SELECT \"{0}\" FROM main.\"{1}\" WHERE {2}", keyColumn, table, where), values);
            return existing != null ? Convert.ToInt64(existing) : CopyRow(connection, table, keyColumn, sourceKey);
        }

        /// <summary>
        /// Copies the rows of a child table that point at a copied row, pointing them at its new
        /// key; gives each one's old key → new key.
        /// </summary>
        protected Dictionary<long, long> CopyChildRows(SQLiteConnection connection, string table, string keyColumn, string parentColumn, long oldParent, long newParent)
        {
            List<long> sourceKeys = new List<long>();
            using (SQLiteCommand command = new SQLiteCommand(string.Format("SELECT \"{0}\" FROM src.\"{1}\" WHERE \"{2}\" = @p0", keyColumn, table, parentColumn), connection))
            {
                command.Parameters.AddWithValue("@p0", oldParent);
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        sourceKeys.Add(reader.GetInt64(0));
                    }
                }
            }
            Dictionary<long, long> newKeys = new Dictionary<long, long>();
            foreach (long key in sourceKeys)
            {
                long newKey = CopyRow(connection, table, keyColumn, key);
                Execute(connection, string.Format("UPDATE main.\"{0}\" SET \"{1}\" = @p0 WHERE \"{2}\" = @p1", table, parentColumn, keyColumn), newParent, newKey);
                newKeys[key] = newKey;
            }
            return newKeys;
        }

        /// <summary>
        /// Inserts one row of the given column values into the working copy; gives its key.
        /// </summary>
        protected long InsertRow(SQLiteConnection connection, string table, Dictionary<string, object> values)
        {
            string columns = string.Join(", ", values.Keys.Select(c => "\"" + c + "\""));
            string parameters = string.Join(", ", values.Keys.Select((c, i) => "@p" + i));
            Execute(connection, string.Format("INSERT INTO \"{0}\" ({1}) VALUES ({2})", table, columns, parameters), values.Values.ToArray());
            return connection.LastInsertRowId;
        }

        /// <summary>
        /// Copies the rows with the given keys (see CopyRows), and then their child rows, in one
        /// transaction.
        /// </summary>
        protected Dictionary<long, long> InsertRecoverRows(string table, string keyColumn, string identityColumn, IEnumerable<int> keys,
            Action<SQLiteConnection, long, long> copyChildren = null)
        {
            using (SQLiteConnection connection = OpenWorkingCopy())
            using (SQLiteTransaction transaction = connection.BeginTransaction())
            {
                Dictionary<long, long> newKeys = CopyRows(connection, table, keyColumn, identityColumn, keys.Select(k => (long)k));
                foreach (KeyValuePair<long, long> newKey in newKeys)
                {
                    copyChildren?.Invoke(connection, newKey.Key, newKey.Value);
                }
                transaction.Commit();
                return newKeys;
            }
        }

        /// <summary>
        /// Inserts a row for each deleted item, and its child rows, in one transaction.
        /// </summary>
        protected void InsertDeletedRows<T>(string table, List<T> deletedList, Func<T, Dictionary<string, object>> valuesOf,
            Action<SQLiteConnection, T, long> insertChildren = null)
        {
            using (SQLiteConnection connection = OpenDatabase(dbPath))
            using (SQLiteTransaction transaction = connection.BeginTransaction())
            {
                foreach (T item in deletedList)
                {
                    long key = InsertRow(connection, table, valuesOf(item));
                    insertChildren?.Invoke(connection, item, key);
                    DelSuccessCount++;
                }
                transaction.Commit();
            }
        }
    }
}
