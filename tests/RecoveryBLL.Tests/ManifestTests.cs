/*
 * Checks the two backup manifest forms the recovery code reads and writes: the binary
 * Manifest.mbdb and the SQLite Manifest.db. Helpers build mbdb bytes by hand, using
 * length-prefixed strings and big-endian numbers, so whole files can be compared byte for byte.
 * The tests cover a lossless read-write round trip and the update after a database file changes.
 * They also cover a missing or foreign manifest, and insert, read-back and size/digest update
 * through Manifest.db.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using RecoveryBLL.RecoveryData;
using SqliteDAO.DeviceData;
using ToolsBag.BackupTools;
using ToolsBag.Plist;
using Xunit;

namespace RecoveryBLL.Tests
{
    public class ManifestTests
    {
        /// <summary>
        /// Reaches RecoveryDeviceBase's manifest update as a device class does.
        /// </summary>
        private class DeviceClass : RecoveryDeviceBase
        {
            /// <summary>
            /// Both abstract members are stubbed, since only Update is used, to reach the protected
            /// manifest update.
            /// </summary>
            public override bool MergeInsertDataToDataBase() { return false; }
            public override bool InsertDeletedDataToDataBase() { return false; }
            public void Update(string backup, string key) { UpdateTargetBackupItemMBDBFile(backup, key); }
        }

        /// <summary>
        /// Encodes the text as UTF-8 and defers to the byte form, so a null string stays null and
        /// becomes the FF FF marker.
        /// </summary>
        private static IEnumerable<byte> Str(string text)
        {
            return Str(text == null ? null : Encoding.UTF8.GetBytes(text));
        }

        private static IEnumerable<byte> Str(byte[] value)
        {
            // A null value becomes FF FF. Otherwise a two-byte big-endian length comes first, so
            // "HomeDomain" gives 00 0A followed by its 10 bytes. A length above 65535 would be cut
            // to its low 16 bits.
            return value == null ? new byte[] { 0xFF, 0xFF } : new[] { (byte)(value.Length >> 8), (byte)value.Length }.Concat(value);
        }

        /// <summary>
        /// Builds one record in this order: domain, path, link target, hash and encryption key as
        /// strings. Then come a two-byte mode, an eight-byte inode, five four-byte values, an
        /// eight-byte length and a single byte 3. Last are a property count and the property
        /// strings. properties holds name/value pairs, so the count byte is properties.Length / 2.
        /// </summary>
        private static IEnumerable<byte> Record(string domain, string path, string link, byte[] hash, byte[] encryptionKey, ushort mode, long length, params string[] properties)
        {
            var bytes = Str(domain).Concat(Str(path)).Concat(Str(link)).Concat(Str(hash)).Concat(Str(encryptionKey)).ToList();
            bytes.AddRange(new[] { (byte)(mode >> 8), (byte)mode });
            // BitConverter yields host byte order; reversing makes the numbers big-endian on a
            // little-endian host.
            bytes.AddRange(BitConverter.GetBytes(1234567L).Reverse());
            // These five values are the same in every record, so only the fields a test passes in
            // can differ between expected and actual bytes.
            foreach (int value in new[] { 501, 501, 1500000000, 1500000001, 1500000002 })
            {
                bytes.AddRange(BitConverter.GetBytes(value).Reverse());
            }
            bytes.AddRange(BitConverter.GetBytes(length).Reverse());
            bytes.Add(3);
            bytes.Add((byte)(properties.Length / 2));
            foreach (string property in properties)
            {
                bytes.AddRange(Str(property));
            }
            return bytes;
        }

        private static string Key(string domainAndPath)
        {
            // Lower-case hex SHA-1 of "domain-path", the name a backup file is stored under; tests
            // compare it with the keys the code computes.
            return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(domainAndPath))).ToLower();
        }

        [Fact]
        public void Mbdb_UpdateRewritesTheChangedFileAndKeepsTheOldManifest()
        {
            using var folder = new TestFolder();
            string backup = Path.Combine(folder.Root, "backup");
            string dbKey = Key("HomeDomain-Library/CallHistoryDB/CallHistory.storedata");
            // Writes the new database content under its key, which also creates the backup folder
            // the manifest is then written into.
            folder.File("backup/" + dbKey, "new database content");
            // The header bytes come first. Then there is a folder record with no hash, and the
            // database record with a zeroed 20-byte hash, length 5 and one property pair. Last is
            // a link record with a target and a three-byte key.
            byte[] manifest = new byte[] { (byte)'m', (byte)'b', (byte)'d', (byte)'b', 5, 0 }
                .Concat(Record("HomeDomain", "Library/CallHistoryDB", null, null, null, 0x41ED, 0))
                .Concat(Record("HomeDomain", "Library/CallHistoryDB/CallHistory.storedata", null, new byte[20], null, 0x81A4, 5, "com.apple.assetsd.UUID", "abc"))
                .Concat(Record("MediaDomain", "Library/link", "../target", null, new byte[] { 9, 8, 7 }, 0xA1ED, 0))
                .ToArray();
            File.WriteAllBytes(Path.Combine(backup, "Manifest.mbdb"), manifest);

            List<MBFileRecord> records = mbdb.ReadMBDB(backup);
            Assert.Equal(new[] { "Library/CallHistoryDB", "Library/CallHistoryDB/CallHistory.storedata", "Library/link" }, records.Select(r => r.Path));
            Assert.Equal(dbKey, records[1].key);
            // Writing the unchanged records to a new file must reproduce the input exactly, so
            // neither reader nor writer drops a field.
            Assert.True(mbdb.WriteMBDB(records, Path.Combine(backup, "Manifest.mbdb"), Path.Combine(folder.Root, "same.mbdb")));
            Assert.Equal(manifest, File.ReadAllBytes(Path.Combine(folder.Root, "same.mbdb")));

            // The update must save the old manifest as Manifest-Copy.mbdb and recompute the entry
            // of the file named by dbKey.
            new DeviceClass().Update(backup, dbKey);

            Assert.Equal(manifest, File.ReadAllBytes(Path.Combine(backup, "Manifest-Copy.mbdb")));
            byte[] newHash = SHA1.HashData(Encoding.UTF8.GetBytes("new database content"));
            // Only the database record changes. Its hash becomes the SHA-1 of the content and its
            // length becomes 20, the byte count of "new database content". The folder record, the
            // property pair and the link record stay byte for byte.
            byte[] expected = new byte[] { (byte)'m', (byte)'b', (byte)'d', (byte)'b', 5, 0 }
                .Concat(Record("HomeDomain", "Library/CallHistoryDB", null, null, null, 0x41ED, 0))
                .Concat(Record("HomeDomain", "Library/CallHistoryDB/CallHistory.storedata", null, newHash, null, 0x81A4, 20, "com.apple.assetsd.UUID", "abc"))
                .Concat(Record("MediaDomain", "Library/link", "../target", null, new byte[] { 9, 8, 7 }, 0xA1ED, 0))
                .ToArray();
            Assert.Equal(expected, File.ReadAllBytes(Path.Combine(backup, "Manifest.mbdb")));
        }

        [Fact]
        public void Mbdb_MissingOrForeignManifestReadsAsNullAndIsLeftAlone()
        {
            using var folder = new TestFolder();
            string backup = Path.Combine(folder.Root, "backup");
            Directory.CreateDirectory(backup);
            // With no manifest at all, both the mbdb reader and the Manifest.db reader return
            // null.
            Assert.Null(mbdb.ReadMBDB(backup));
            Assert.Null(new NoteDataDAL().CreateManifestMBDBObject(backup, "HomeDomain"));

            folder.File("backup/Manifest.mbdb", "bplist00 is not an mbdb file");
            // A file that lacks the mbdb header reads as null. The update neither rewrites it nor
            // leaves a Manifest-Copy beside it, so the folder still holds only that one file.
            new DeviceClass().Update(backup, "anykey");

            Assert.Null(mbdb.ReadMBDB(backup));
            Assert.Equal(new[] { "Manifest.mbdb" }, Directory.GetFiles(backup).Select(Path.GetFileName));
        }

        [Fact]
        public void ManifestDb_InsertReadBackAndUpdateTheSize()
        {
            using var folder = new TestFolder();
            string backup = Path.Combine(folder.Root, "backup");
            Directory.CreateDirectory(backup);
            // Creates only the Files table with the columns the DAL uses; the using block closes
            // this connection before the DAL opens its own.
            using (var connection = new SQLiteConnection("Data Source=" + Path.Combine(backup, "Manifest.db")))
            {
                connection.Open();
                new SQLiteCommand("CREATE TABLE Files (fileID TEXT PRIMARY KEY, domain TEXT, relativePath TEXT, flags INTEGER, file BLOB)", connection).ExecuteNonQuery();
            }
            var dal = new NoteDataDAL();
            string key = dal.CreateManifestFileKey("HomeDomain-Library/Voicemail/voicemail.db");
            Assert.Equal(Key("HomeDomain-Library/Voicemail/voicemail.db"), key);
            // Two HomeDomain records and one MediaDomain record let the read-back's domain filter
            // be checked.
            var records = new List<MBFileRecord>
            {
                new MBFileRecord { Domain = "HomeDomain", Path = "Library/Voicemail/voicemail.db", key = key, Mode = 0x81A4, FileLength = 10, inode = 77, UserId = 501, GroupId = 501, DataHash = new string('a', 40) },
                new MBFileRecord { Domain = "HomeDomain", Path = "Library/Voicemail", key = dal.CreateManifestFileKey("HomeDomain-Library/Voicemail"), Mode = 0x41ED },
                new MBFileRecord { Domain = "MediaDomain", Path = "Media/x", key = "k3", Mode = 0x81A4 },
            };

            dal.InsertManifestDB(backup, records);
            List<MBFileRecord> home = dal.CreateManifestMBDBObject(backup, "HomeDomain");

            // Only the two HomeDomain paths come back, and they are sorted here so no read order
            // is relied on.
            Assert.Equal(new[] { "Library/Voicemail", "Library/Voicemail/voicemail.db" }, home.Select(r => r.Path).OrderBy(p => p));
            MBFileRecord db = home.Single(r => r.key == key);
            Assert.Equal((10L, 0x81A4, 77L, new string('a', 40)), (db.FileLength, db.Mode, db.inode, db.DataHash));

            // Sets one entry's size and digest; the digest reads back as lower-case hex, so bytes
            // 01 02 03 become "010203".
            dal.UpdateManifestDB(backup, key, 4096, new byte[] { 1, 2, 3 });

            MBFileRecord changed = dal.CreateManifestMBDBObject(backup, "HomeDomain").Single(r => r.key == key);
            Assert.Equal((4096L, "010203"), (changed.FileLength, changed.DataHash));
            // The stored file blob must be a keyed-archive plist whose $top root refers to object
            // 1.
            var root = (Dictionary<string, object>)PListReadWrite.readPlist(dal.FormatPlistToXMLData(changed.fileByte));
            Assert.Equal("NSKeyedArchiver", root["$archiver"]);
            Assert.Equal(1L, ((Dictionary<string, object>)((Dictionary<string, object>)root["$top"])["root"])["CF$UID"]);
        }
    }
}
