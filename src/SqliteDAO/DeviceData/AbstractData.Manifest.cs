/*
 * Reads and writes Manifest.db, the file index at the root of a backup. CreateManifestMBDBObject
 * turns one domain's Files rows into MBFileRecord objects and fills each from its keyed-archive
 * plist. InsertManifestDB writes records back as rows, building a plist for any record that has
 * none. UpdateManifestDB rewrites one row's plist after its file has been replaced. Plists are
 * handled as Dictionary/List trees through PListReadWrite. A reference is a dictionary whose
 * "CF$UID" is an index into "$objects", and MBFileOf finds the MBFile entry by its "Mode" key.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Text;
using ToolsBag.BackupTools;
using ToolsBag.Plist;
using ToolsBag.SysLog;

namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// Manifest.db, the index of a backup from iOS 10: table Files(fileID, domain, relativePath,
    /// flags, file), where file is the NSKeyedArchiver plist of an MBFile.
    /// </summary>
    public abstract partial class AbstractData
    {
        protected static SQLiteConnection OpenDatabase(string dbFilePath)
        {
            // FailIfMissing makes opening a missing file throw instead of creating an empty
            // database.
            SQLiteConnection connection = new SQLiteConnection("Data Source=" + dbFilePath + ";Version=3;FailIfMissing=True;");
            // The connection is returned already open, and the caller owns and disposes it.
            connection.Open();
            return connection;
        }

        private static SQLiteConnection OpenManifest(string backupPath)
        {
            // Manifest.db sits directly in the backup folder, not in a two-character sub-folder as
            // the hashed files do.
            return OpenDatabase(Path.Combine(backupPath, "Manifest.db"));
        }

        /// <summary>
        /// The lower-case hex SHA-1 of "Domain-RelativePath", the file's key in the backup.
        /// </summary>
        public string CreateManifestFileKey(string domainAndPath)
        {
            // The text is hashed as UTF-8 bytes, giving a 40-character hex SHA-1 of, for example,
            // "HomeDomain-Library/Safari/Bookmarks.db"; it is used both as the row's fileID and as
            // the backed-up file's name.
            return mbdb.Sha1Hex(Encoding.UTF8.GetBytes(domainAndPath));
        }

        /// <summary>
        /// The records of one domain in the backup's Manifest.db, with the values of their plists;
        /// null on failure.
        /// </summary>
        public List<MBFileRecord> CreateManifestMBDBObject(string backupPath, string domainName)
        {
            // Any failure, such as a missing database or a plist that doesn't parse, is logged and
            // gives null, so callers must tell null apart from an empty list of a domain with no
            // rows.
            try
            {
                List<MBFileRecord> records = new List<MBFileRecord>();
                using (SQLiteConnection connection = OpenManifest(backupPath))
                using (SQLiteCommand command = new SQLiteCommand("SELECT fileID, domain, relativePath, file FROM Files WHERE domain = @domain", connection))
                {
                    command.Parameters.AddWithValue("@domain", domainName);
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            MBFileRecord record = new MBFileRecord();
                            record.key = reader.GetString(0);
                            record.Domain = reader.GetString(1);
                            record.Path = reader.GetString(2);
                            // The file column may be NULL; the record then keeps a null plist, and
                            // ReadFilePlist leaves its values unset.
                            record.fileByte = reader.IsDBNull(3) ? null : (byte[])reader.GetValue(3);
                            // A plist that throws while being read aborts the whole read through
                            // the catch below.
                            ReadFilePlist(record);
                            records.Add(record);
                        }
                    }
                }
                return records;
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("read Manifest.db failed: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Adds (or replaces) a row for each record; a record without its plist gets one made
        /// from its values.
        /// </summary>
        public void InsertManifestDB(string backupPath, List<MBFileRecord> records)
        {
            // Unlike the read and the update, failures here are not caught and reach the caller;
            // an exception before Commit leaves the transaction uncommitted, so no rows of the
            // batch are kept.
            using (SQLiteConnection connection = OpenManifest(backupPath))
            using (SQLiteTransaction transaction = connection.BeginTransaction())
            {
                foreach (MBFileRecord record in records)
                {
                    // With INSERT OR REPLACE, a row that conflicts with an existing one on a
                    // unique key replaces it instead of failing the batch.
                    using (SQLiteCommand command = new SQLiteCommand("INSERT OR REPLACE INTO Files (fileID, domain, relativePath, flags, file) VALUES (@fileID, @domain, @relativePath, @flags, @file)", connection, transaction))
                    {
                        command.Parameters.AddWithValue("@fileID", record.key);
                        command.Parameters.AddWithValue("@domain", record.Domain);
                        command.Parameters.AddWithValue("@relativePath", record.Path);
                        // The file-type bits of the mode decide the flag, for example mode 0x41ED
                        // masks to 0x4000 (a directory) and gives 2, while 0x81A4 masks to 0x8000
                        // and gives 1.
                        command.Parameters.AddWithValue("@flags", (record.Mode & 0xF000) == 0x4000 ? 2 : 1);
                        // A built plist is made with fileExists true, so it carries the record's
                        // size and, when the record has a hash, its digest.
                        command.Parameters.AddWithValue("@file", record.fileByte ?? CreateNoteManifestFileBytes(record, true));
                        command.ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Writes the new size, and the new digest where the plist has one, into the row of the
        /// file dbKeyName.
        /// </summary>
        public void UpdateManifestDB(string backupPath, string dbKeyName, long fileLength, byte[] fileHash)
        {
            // Errors are logged and swallowed, so the caller cannot tell whether the row was
            // changed.
            try
            {
                using (SQLiteConnection connection = OpenManifest(backupPath))
                {
                    byte[] file;
                    using (SQLiteCommand select = new SQLiteCommand("SELECT file FROM Files WHERE fileID = @fileID", connection))
                    {
                        select.Parameters.AddWithValue("@fileID", dbKeyName);
                        // ExecuteScalar gives null when no row matches and DBNull when the column
                        // is NULL; the cast with as turns both into null.
                        file = select.ExecuteScalar() as byte[];
                    }
                    if (file == null)
                    {
                        LogMessager.WriteInfo("no Manifest.db row for " + dbKeyName);
                        return;
                    }
                    Dictionary<string, object> root = (Dictionary<string, object>)PListReadWrite.readPlist(file);
                    List<object> objects = (List<object>)root["$objects"];
                    // The first dictionary in $objects with a "Mode" key is taken as the MBFile.
                    Dictionary<string, object> mbFile = MBFileOf(objects);
                    mbFile["Size"] = fileLength;
                    // The digest is replaced only when the plist already has a Digest reference; a
                    // plist without one gets no digest added.
                    if (mbFile.TryGetValue("Digest", out object digest) && digest is Dictionary<string, object> uid)
                    {
                        // The new hash is written into the slot the reference points at, so the
                        // reference stays valid; for example, Digest {CF$UID: 4} makes objects[4]
                        // the new hash.
                        objects[Convert.ToInt32(uid["CF$UID"])] = fileHash;
                    }
                    using (SQLiteCommand update = new SQLiteCommand("UPDATE Files SET file = @file WHERE fileID = @fileID", connection))
                    {
                        // The whole edited tree is written back as a binary plist in place of the
                        // old blob.
                        update.Parameters.AddWithValue("@file", WriteBinaryManifestPlist(root));
                        update.Parameters.AddWithValue("@fileID", dbKeyName);
                        update.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("update Manifest.db failed: " + ex.Message);
            }
        }

        /// <summary>
        /// The MBFile plist of a record; Size and Digest only when its file is there.
        /// </summary>
        public byte[] CreateNoteManifestFileBytes(MBFileRecord record, bool fileExists)
        {
            // The UIDs 2 and 3 are indexes into the objects list built below, where the path sits
            // at index 2 and the class description at index 3, so the two must be kept in the same
            // order.
            Dictionary<string, object> mbFile = new Dictionary<string, object>
            {
                { "$class", Uid(3) },
                { "RelativePath", Uid(2) },
                { "Size", fileExists ? record.FileLength : 0L },
                { "Mode", (long)record.Mode },
                { "InodeNumber", record.inode },
                { "UserID", (long)record.UserId },
                { "GroupID", (long)record.GroupId },
                { "LastModified", (long)record.aTimeSpan },
                { "Birth", (long)record.bTimeSpan },
                { "LastStatusChange", (long)record.cTimeSpan },
                { "ProtectionClass", (long)record.flag },
                { "Flags", 0L },
            };
            // Index 0 is the "$null" placeholder, index 1 is the MBFile that $top's root Uid(1)
            // points at, index 2 is the path and index 3 is the class description.
            List<object> objects = new List<object>
            {
                "$null",
                mbFile,
                record.Path,
                new Dictionary<string, object> { { "$classname", "MBFile" }, { "$classes", new List<object> { "MBFile", "NSObject" } } },
            };
            // A record with no file, or with an empty hash, gets no Digest entry at all.
            if (fileExists && !string.IsNullOrEmpty(record.DataHash))
            {
                // The reference is taken before the Add, so it points at the slot the hash is
                // about to fill; with the four fixed entries that is index 4.
                mbFile["Digest"] = Uid(objects.Count);
                // Convert.FromHexString throws on a string of odd length or with non-hex
                // characters.
                objects.Add(Convert.FromHexString(record.DataHash));
            }
            Dictionary<string, object> root = new Dictionary<string, object>
            {
                { "$version", 100000L },
                { "$archiver", "NSKeyedArchiver" },
                { "$top", new Dictionary<string, object> { { "root", Uid(1) } } },
                { "$objects", objects },
            };
            return WriteBinaryManifestPlist(root);
        }

        public byte[] FormatPlistToXMLData(byte[] fileByte)
        {
            // A null input gives null; otherwise the plist is parsed and written out again as XML.
            return fileByte == null ? null : PListReadWrite.writeXmlPlist(PListReadWrite.readPlist(fileByte));
        }

        public byte[] WriteBinaryManifestPlist(object plistObject)
        {
            return PListReadWrite.writeBinaryPlist(plistObject);
        }

        private static Dictionary<string, object> Uid(int index)
        {
            // A keyed-archive reference is stored as a dictionary holding the index as a long.
            return new Dictionary<string, object> { { "CF$UID", (long)index } };
        }

        private static Dictionary<string, object> MBFileOf(List<object> objects)
        {
            // List.Find gives null when no dictionary has a "Mode" key.
            return (Dictionary<string, object>)objects.Find(o => o is Dictionary<string, object> d && d.ContainsKey("Mode"));
        }

        /// <summary>
        /// Takes the record's values from its plist.
        /// </summary>
        private static void ReadFilePlist(MBFileRecord record)
        {
            // A record without a plist keeps the values it already has.
            if (record.fileByte == null)
            {
                return;
            }
            List<object> objects = (List<object>)((Dictionary<string, object>)PListReadWrite.readPlist(record.fileByte))["$objects"];
            Dictionary<string, object> mbFile = MBFileOf(objects);
            // A key missing from the MBFile reads as 0.
            Func<string, long> value = name => mbFile.TryGetValue(name, out object v) ? Convert.ToInt64(v) : 0;
            record.FileLength = value("Size");
            record.Mode = (int)value("Mode");
            record.inode = value("InodeNumber");
            record.UserId = (int)value("UserID");
            record.GroupId = (int)value("GroupID");
            record.aTimeSpan = (int)value("LastModified");
            record.bTimeSpan = (int)value("Birth");
            record.cTimeSpan = (int)value("LastStatusChange");
            record.flag = (byte)value("ProtectionClass");
            if (mbFile.TryGetValue("Digest", out object digest) && digest is Dictionary<string, object> uid)
            {
                // The digest bytes become lower-case hex, for example bytes 0xAB 0x01 give "ab01".
                record.DataHash = Convert.ToHexString((byte[])objects[Convert.ToInt32(uid["CF$UID"])]).ToLower();
            }
        }
    }
}
