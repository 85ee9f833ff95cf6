/*
 * Base for the device formats that write recovered data back into a backup; subclasses implement
 * the merge and deleted-only inserts. UpdateCurrentBackupDatabase copies the data layer's working
 * database over the backup's copy and refreshes the size and hash kept for it. It does this
 * through the manifest database when isOverTenVersion is set, and otherwise by rewriting
 * Manifest.mbdb. WriteNewBackupItemMbdbFiles keeps the old manifest aside under a copy name while
 * the new one is moved into place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ToolsBag.BackupTools;
using ToolsBag.Tool;
using System.Security.Cryptography;
using ToolsBag.SysLog;
using System.Data.SQLite;
using SqliteDAO.DeviceData;

namespace RecoveryBLL.RecoveryData
{
    public abstract class RecoveryDeviceBase
    {
        /// <summary>
        /// merge insert data to database
        /// </summary>
        public abstract bool MergeInsertDataToDataBase();

        /// <summary>
        /// only insert deleted data to database
        /// </summary>
        public abstract bool InsertDeletedDataToDataBase();

        /// <summary>
        /// get unique path
        /// </summary>
        protected void GetUniquePath(List<string> uniquePathDict, string filePath, bool isNoteAttach = false)
        {
            // Adds the path and, recursing, each parent obtained by cutting at the last slash,
            // skipping parents already in the list. For attachments every level is added: a/b/c
            // adds a/b/c, a/b and a. Otherwise the recursion stops once the last slash sits at
            // index 19 or earlier.
            uniquePathDict.Add(filePath);
            if (filePath.Contains('/'))
            {
                int addIndex = filePath.LastIndexOf('/');
                if (isNoteAttach)
                {
                    filePath = filePath.Substring(0, addIndex);
                    if (!uniquePathDict.Contains(filePath))
                    {
                        GetUniquePath(uniquePathDict, filePath, true);
                    }
                }
                else
                    if (addIndex > 19)
                    {
                        filePath = filePath.Substring(0, addIndex);
                        if (!uniquePathDict.Contains(filePath))
                        {
                            GetUniquePath(uniquePathDict, filePath);
                        }
                    }
            }
        }

        /// <summary>
        /// write the Manifest.mbdb file; false when it could not be written, and then the old
        /// Manifest.mbdb stays.
        /// </summary>
        protected bool WriteNewBackupItemMbdbFiles(List<MBFileRecord> targetMbFileRecords, string targetBackupItemFolder)
        {
            //set mbdbfile path
            string mbdbFile = Path.Combine(targetBackupItemFolder, "Manifest.mbdb");

            // Picks a free name for the new file. While the chosen name exists, it tries
            // Manifest-1.mbdb, Manifest-2.mbdb and so on, deleting each candidate before it is
            // tested, so the first candidate that could be deleted is used.
            int index = 1;
            while (File.Exists(mbdbFile))
            {
                string mbdbName = "Manifest-" + index + ".mbdb";
                mbdbFile = Path.Combine(targetBackupItemFolder, mbdbName);
                Tools.TryDeleteFile(mbdbFile);
                index++;
            }

            string tempMbdbFile = Path.Combine(targetBackupItemFolder, "Manifest.mbdb");
            if (!mbdb.WriteMBDB(targetMbFileRecords, tempMbdbFile, mbdbFile))
            {
                LogMessager.WriteInfo("write mbdb file failed. path:" + mbdbFile);
                return false;
            }

            //remove Manifest-copy.mbdb file
            string mbdbCopyPath = Path.Combine(targetBackupItemFolder, "Manifest-Copy.mbdb");
            // The copy slot is cleared first; the numbered copy names are tried only when
            // Manifest-Copy.mbdb could not be deleted.
            Tools.TryDeleteFile(mbdbCopyPath);
            int copyIndex = 1;

            while (File.Exists(mbdbCopyPath))
            {
                string mbdbCopyName = "Manifest-copy-" + copyIndex + ".mbdb";
                mbdbCopyPath = Path.Combine(targetBackupItemFolder, mbdbCopyName);
                Tools.TryDeleteFile(mbdbCopyPath);
                copyIndex++;
            }

            // The old manifest is renamed to the copy name, then the new file takes the name
            // Manifest.mbdb; if the first move fails, the second is not tried, and if the second
            // fails, the old manifest is put back.
            try
            {
                File.Move(tempMbdbFile, mbdbCopyPath);
                File.Move(mbdbFile, tempMbdbFile);

            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("move MBFile.mbdb failed, stacktrace:" + ex.StackTrace.ToString() + "\r\n message:" + ex.Message);
                if (!File.Exists(tempMbdbFile) && File.Exists(mbdbCopyPath))
                {
                    File.Move(mbdbCopyPath, tempMbdbFile);
                }
                return false;
            }
            return true;
        }


        public void UpdateManifestDBFile(string targetBackupPath, string dbKey,out long sizeLength,out byte[] hashStr)
        {
            // The outputs start as length 0 and an empty hash, and stay so when the file is
            // missing.
            sizeLength = 0;
            hashStr = new byte[0];

            //get db file path
            string dbFilePath = Path.Combine(targetBackupPath, dbKey);
            if (File.Exists(dbFilePath))
            {
                FileInfo fileInfo = new FileInfo(dbFilePath);
                long fileLength = fileInfo.Length;
                sizeLength = fileLength;
                // If opening, reading or hashing throws, the error is swallowed: sizeLength keeps
                // the file length while hashStr stays empty.
                try
                {
                    SHA1CryptoServiceProvider oSHA1Hasher = new SHA1CryptoServiceProvider();
                    FileStream fs = new FileStream(dbFilePath, FileMode.Open, FileAccess.Read);
                    // The whole file is read into memory in one buffer and hashed with SHA-1; the
                    // length is cast to int for the read.
                    Byte[] tmpHash = new Byte[fileLength];
                    BinaryReader br = new BinaryReader(fs);
                    br.Read(tmpHash, 0, (int)fileLength);
                    br.Close();
                    fs.Close();
                    Byte[] arrBytHashValue = oSHA1Hasher.ComputeHash(tmpHash);
                    hashStr = arrBytHashValue;
                }
                catch (Exception)
                {
                }
            }

        }


        /// <summary>
        /// Refreshes the hash of the named database entry in the backup's manifest, then rewrites
        /// the manifest even when that entry is not found; throws when it can't be rewritten.
        /// </summary>
        protected void UpdateTargetBackupItemMBDBFile(string targetBackupPath, string dbKey)
        {
            // Reads the manifest records of the backup; when none come back, nothing is written
            // and no exception is raised.
            List<MBFileRecord> fileList = mbdb.ReadMBDB(targetBackupPath);
            if (fileList != null)
            {
                MBFileRecord mbFile = fileList.Find(p => p.key == dbKey);
                if (mbFile != null)
                {
                    string dbPath = Path.Combine(targetBackupPath, dbKey);
                    // An entry whose database file is absent keeps its old hash in the rewritten
                    // manifest.
                    if (File.Exists(dbPath))
                    {
                        mbFile.DataHash = mbdb.UpdateMBDBContentFileInfo(dbPath, mbFile);
                    }

                }
                if (!WriteNewBackupItemMbdbFiles(fileList, targetBackupPath))
                {
                    throw new IOException("write Manifest.mbdb failed. path:" + targetBackupPath);
                }
            }
        }

        /// <summary>
        /// Copies the data layer's working copy over the current backup's database and writes its
        /// new size and hash into the current backup's manifest; false when either fails.
        /// </summary>
        protected bool UpdateCurrentBackupDatabase(AbstractData dataDal, string currentBackupPath)
        {
            try
            {
                string dbFilePath = AbstractData.BackupFilePath(currentBackupPath, dataDal.dbKeyName, dataDal.isOverTenVersion);
                // The copy happens only when the working database exists and the old backup file
                // could be removed; otherwise the size and hash are still refreshed from whatever
                // file is at that path.
                if (File.Exists(dataDal.dbPath) && Tools.TryDeleteFile(dbFilePath))
                {
                    File.Copy(dataDal.dbPath, dbFilePath);
                }
                // isOverTenVersion picks the record store. When set, the size and hash are
                // computed from the file's folder and written through the data layer's
                // UpdateManifestDB; otherwise Manifest.mbdb is rewritten.
                if (dataDal.isOverTenVersion)
                {
                    long size;
                    byte[] hash;
                    UpdateManifestDBFile(Path.GetDirectoryName(dbFilePath), dataDal.dbKeyName, out size, out hash);
                    dataDal.UpdateManifestDB(currentBackupPath, dataDal.dbKeyName, size, hash);
                }
                else
                {
                    UpdateTargetBackupItemMBDBFile(currentBackupPath, dataDal.dbKeyName);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, including the IOException from a failed manifest rewrite, is logged
                // and turned into false.
                LogMessager.WriteInfo("Update current backup database failed. Message:" + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Opens and closes a SQLite connection on the file when it exists; any error is only
        /// logged, so callers get neither a result nor an exception from it.
        /// </summary>
        protected void CheckDBIsOpen(string dbPath)
        {
            try
            {

                if (File.Exists(dbPath))
                {
                    using (SQLiteConnection sqlite_conn = new SQLiteConnection("Data Source=" + dbPath + ";Version=3;"))
                    {
                        sqlite_conn.Open();
                        if (System.Data.ConnectionState.Open == sqlite_conn.State)
                        {
                            sqlite_conn.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo(ex.ToString());
            }
        }
    }






}
