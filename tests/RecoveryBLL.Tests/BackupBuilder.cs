/*
 * Lays out a fake phone backup on disk for the recovery tests. The constructor creates the folder.
 * File, Index and Database add records to an in-memory list, and Build writes that list as the
 * manifest in the format chosen by the overTen flag. FilePath and Index derive a file's key in the
 * same way, from domain + "-" + relativePath, so a written file and its manifest record agree.
 * SetVersions sets a process-wide singleton, so it must run before the recovery under test reads
 * those versions; Rows reads a database back for assertions.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using SqliteDAO.DeviceData;
using ToolsBag.BackupTools;
using ToolsBag.Tool;

namespace RecoveryBLL.Tests
{
    /// <summary>
    /// Builds a phone backup folder: files under their keys, indexed in Manifest.mbdb (below iOS 10)
    /// or Manifest.db (from iOS 10).
    /// </summary>
    public sealed class BackupBuilder
    {
        /// <summary>
        /// Root of this backup: the test folder's root joined with the name given to the
        /// constructor.
        /// </summary>
        public string Path { get; }
        /// <summary>
        /// Selects both the manifest format that Build writes and the file layout that
        /// BackupFilePath is asked for.
        /// </summary>
        private readonly bool _overTen;
        /// <summary>
        /// Filled by Index (and so by File and Database) and written only by Build; records added
        /// after Build are not written.
        /// </summary>
        private readonly List<MBFileRecord> _records = new List<MBFileRecord>();
        /// <summary>
        /// Shared by every builder; used to create manifest keys and to fill Manifest.db.
        /// </summary>
        private static readonly NoteDataDAL Keys = new NoteDataDAL();

        public BackupBuilder(TestFolder folder, string name, bool overTen)
        {
            Path = System.IO.Path.Combine(folder.Root, name);
            _overTen = overTen;
            Directory.CreateDirectory(Path);
        }

        /// <summary>
        /// Writes into the shared InfoHelpSingle instance, so the values stay for the rest of the
        /// process until the next call; each test sets both versions before building. Only the
        /// major version is given, and the minor version is 0.
        /// </summary>
        public static void SetVersions(int source, int current)
        {
            InfoHelpSingle info = InfoHelpSingle.CreateInstence();
            info.BackupiOSVersion = new System.Version(source, 0);
            info.IOSVersion = new System.Version(current, 0);
            info.IsiCloud9Backup = false;
        }

        /// <summary>
        /// For example, domain "HomeDomain" and path "Library/SMS/sms.db" give the key of
        /// "HomeDomain-Library/SMS/sms.db"; tests read the merged database back from this same
        /// path.
        /// </summary>
        public string FilePath(string domain, string relativePath)
        {
            return AbstractData.BackupFilePath(Path, Keys.CreateManifestFileKey(domain + "-" + relativePath), _overTen);
        }

        /// <summary>
        /// Adds a file with the given bytes and indexes it.
        /// </summary>
        public BackupBuilder File(string domain, string relativePath, byte[] content)
        {
            string path = FilePath(domain, relativePath);
            // The computed path may lie in a subdirectory that does not exist yet.
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            System.IO.File.WriteAllBytes(path, content);
            return Index(domain, relativePath, 0x81A4, content.Length, Digest(content));
        }

        /// <summary>
        /// A file's digest as a manifest holds it: its SHA-1 in lower-case hex.
        /// </summary>
        public static string Digest(byte[] content)
        {
            // ToHexString gives upper-case hex, so the result is lowered.
            return System.Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(content)).ToLower();
        }

        /// <summary>
        /// Indexes without writing any file; length and hash default to 0 and null. Returns the
        /// builder so calls can be chained.
        /// </summary>
        public BackupBuilder Index(string domain, string relativePath, int mode, long length = 0, string hash = null)
        {
            _records.Add(new MBFileRecord { Domain = domain, Path = relativePath, key = Keys.CreateManifestFileKey(domain + "-" + relativePath), Mode = mode, FileLength = length, DataHash = hash, UserId = 501, GroupId = 501 });
            return this;
        }

        /// <summary>
        /// Adds a database made by the given statements and indexes it.
        /// </summary>
        public BackupBuilder Database(string domain, string relativePath, params string[] statements)
        {
            // The database is made in a temporary file and then copied in through File, so it
            // lands under its key and is indexed with its real length and digest. Statements run
            // in the given order, so the CREATE statements must come before the INSERTs.
            string temp = System.IO.Path.GetTempFileName();
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + temp))
            {
                connection.Open();
                foreach (string sql in statements)
                {
                    new SQLiteCommand(sql, connection).ExecuteNonQuery();
                }
            }
            // Pooled connections can keep the temp file open; clearing the pools lets the file be
            // read and deleted.
            SQLiteConnection.ClearAllPools();
            File(domain, relativePath, System.IO.File.ReadAllBytes(temp));
            System.IO.File.Delete(temp);
            return this;
        }

        /// <summary>
        /// Writes the manifest of the files added.
        /// </summary>
        public string Build()
        {
            // InsertManifestDB needs the Files table to exist, so the table is created in its own
            // connection first.
            if (_overTen)
            {
                using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + System.IO.Path.Combine(Path, "Manifest.db")))
                {
                    connection.Open();
                    new SQLiteCommand("CREATE TABLE Files (fileID TEXT PRIMARY KEY, domain TEXT, relativePath TEXT, flags INTEGER, file BLOB)", connection).ExecuteNonQuery();
                }
                Keys.InsertManifestDB(Path, _records);
            }
            else
            {
                // Below iOS 10 the records go to a Manifest.mbdb file instead of a database.
                mbdb.WriteMBDB(_records, "", System.IO.Path.Combine(Path, "Manifest.mbdb"));
            }
            return Path;
        }

        public static List<object[]> Rows(string databasePath, string sql)
        {
            List<object[]> rows = new List<object[]>();
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + databasePath))
            {
                connection.Open();
                using (SQLiteDataReader reader = new SQLiteCommand(sql, connection).ExecuteReader())
                {
                    while (reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                }
            }
            // Releases the pooled handle so the test folder can delete the database file later.
            SQLiteConnection.ClearAllPools();
            return rows;
        }
    }
}
